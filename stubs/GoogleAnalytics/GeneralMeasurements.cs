// Stand-in for the Google Analytics Measurement Protocol library: the parameters sent with every
// measurement (protocol version, tracking id, client id).
using System;
using Microsoft.Win32;

namespace GoogleAnalytics.MeasurementProtocol
{
    public class GeneralMeasurements
    {
        /// <summary>
        /// The client id is the value "ClientId" under the HKLM key when it is there, else a new
        /// one for this run.
        /// </summary>
        public GeneralMeasurements(string trackingId, string protocolVersion, string registryKeyPath)
        {
            string clientId = null;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(registryKeyPath))
                    clientId = key == null ? null : key.GetValue("ClientId") as string;
            }
            catch (Exception)
            {
            }

            Parameters = string.Format("v={0}&tid={1}&cid={2}", protocolVersion, trackingId, clientId ?? Guid.NewGuid().ToString());
        }

        public string Parameters { get; private set; }
    }
}
