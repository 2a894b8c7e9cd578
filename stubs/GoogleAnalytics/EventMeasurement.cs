// Stand-in for the Google Analytics Measurement Protocol library: an event hit. Callers escape
// the values that need it, so they are sent as given.
namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    public interface IMeasurement
    {
        /// <summary>
        /// The hit's own form fields.
        /// </summary>
        string Parameters { get; }
    }

    public class EventMeasurement : IMeasurement
    {
        public EventMeasurement(string applicationName, string category, string action, string label, string applicationVersion, uint value = 0)
        {
            Parameters = string.Format("t=event&an={0}&ec={1}&ea={2}&el={3}&av={4}&ev={5}", applicationName, category, action, label, applicationVersion, value);
        }

        public string Parameters { get; private set; }
    }
}
