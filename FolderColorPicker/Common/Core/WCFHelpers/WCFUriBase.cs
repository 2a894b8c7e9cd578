using System;

namespace Common.Core.WCFHelpers
{
    /// <summary>
    /// The parts of a service address on this machine:
    /// net.tcp://127.0.0.1:Port/Domain/BaseUriStaticPart/UserName/ServiceAddr/Suffix.
    /// </summary>
    public class WCFUriBase
    {
        public virtual string Domain { get; set; }

        public virtual string BaseUriStaticPart { get; set; }

        public string UserName { get; set; }

        public string ServiceAddr { get; set; }

        public string Suffix { get; set; }

        /// <summary>
        /// The TCP port the service listens on.
        /// </summary>
        public int Port { get; set; }

        public Uri Uri
        {
            get { return new Uri(string.Format("net.tcp://127.0.0.1:{0}/{1}/{2}/{3}/{4}/{5}", Port, Domain, BaseUriStaticPart, UserName, ServiceAddr, Suffix)); }
        }

        public override string ToString()
        {
            return Uri.ToString();
        }
    }
}
