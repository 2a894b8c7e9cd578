using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using Xunit;

namespace Tests.ColorConversion
{
    public class AnalyticsTests
    {
        [Fact]
        public void TrackerPostsEventsToTheEndpoint()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/collect/");
            listener.Start();
            try
            {
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.Close();
                    return body;
                });

                Tracker.EndpointUrl = "http://127.0.0.1:" + port + "/collect/";
                var tracker = new Tracker(new GeneralMeasurements("UA-0-1", "1", "SOFTWARE\\Tests\\None"));
                tracker.AddMeasurement(new EventMeasurement("Folder%20Colorizer%202", "UI", "Interaction%20with%20app", "Preset%20color%3A%20%23ff1abc9c", "1.0.0.0"));
                Assert.True(tracker.Track());

                Assert.True(received.Wait(10000));
                Assert.StartsWith("v=1&tid=UA-0-1&cid=", received.Result);
                Assert.EndsWith("&t=event&an=Folder%20Colorizer%202&ec=UI&ea=Interaction%20with%20app&el=Preset%20color%3A%20%23ff1abc9c&av=1.0.0.0&ev=0", received.Result);
            }
            finally
            {
                listener.Close();
            }

            // Nothing listens any more: the event is not accepted.
            var refused = new Tracker(new GeneralMeasurements("UA-0-1", "1", "SOFTWARE\\Tests\\None"));
            refused.AddMeasurement(new EventMeasurement("a", "b", "c", "d", "1"));
            Assert.False(refused.Track());
        }
    }
}
