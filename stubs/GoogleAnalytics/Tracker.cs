// Stand-in for the Google Analytics Measurement Protocol library (GoogleAnalytics.MeasurementProtocol),
// which no package registry serves: it posts each queued measurement as a form to the collect endpoint
// that EndpointUrl names.
using System;
using System.Collections.Generic;
using System.Net;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace GoogleAnalytics.MeasurementProtocol
{
    public class Tracker
    {
        /// <summary>
        /// The collect endpoint; point it at a local listener to see what is sent.
        /// </summary>
        public static string EndpointUrl { get; set; } = "https://www.google-analytics.com/collect";

        private readonly GeneralMeasurements general;

        private readonly List<IMeasurement> measurements = new List<IMeasurement>();

        public Tracker(GeneralMeasurements general)
        {
            this.general = general;
        }

        public void AddMeasurement(IMeasurement measurement)
        {
            measurements.Add(measurement);
        }

        /// <summary>
        /// Sends and drops the queued measurements; false when any of them was not accepted.
        /// </summary>
        public bool Track()
        {
            var allSent = true;
            foreach (var measurement in measurements)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        client.UploadString(EndpointUrl, general.Parameters + "&" + measurement.Parameters);
                    }
                }
                catch (Exception)
                {
                    allSent = false;
                }
            }

            measurements.Clear();
            return allSent;
        }
    }
}
