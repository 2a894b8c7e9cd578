using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Common.Core.Logging;
using Common.Core.WCFHelpers;

namespace Common.WinInterop.SingleInstance
{
    public enum SingleInstanceImplementation
    {
        Wcf
    }

    [ServiceContract]
    public interface ISingleInstanceService
    {
        [OperationContract]
        void ArgumentsArrived(string[] args);
    }

    /// <summary>
    /// Runs one instance of a program per user: a later start hands its arguments over WCF to the
    /// running instance and ends. The running instance's process id and port are kept in a file
    /// named after ProgramId in the temporary folder.
    /// </summary>
    public abstract class SingleInstanceProgramBase
    {
        /// <summary>
        /// Bounds the semaphore wait and the open and send timeouts of the hand-over.
        /// </summary>
        private const int HandOverTimeoutSeconds = 10;

        public SingleInstanceImplementation ImplementationUsed { get; set; }

        /// <summary>
        /// The logger behind Logger.Log.
        /// </summary>
        public ILogger CurrentLogger
        {
            get { return Logger.Current; }
            set { Logger.Current = value; }
        }

        public abstract string ProgramId { get; set; }

        public abstract string OtherProcessesExecutionLockingSemaphoreName { get; set; }

        /// <summary>
        /// An argument that makes this process the first instance whatever else runs; null for
        /// none.
        /// </summary>
        public virtual string ForceFirstInstanceCommandLineArgument
        {
            get { return null; }
        }

        public abstract int RunFirstInstance(List<string> argsList);

        public abstract int RunSecondInstance(List<string> argsList);

        public abstract WCFUriBase GetSingleInstanceWcfUri(int processId);

        /// <summary>
        /// Called in the first instance, on a service thread, with a later instance's arguments.
        /// </summary>
        public virtual void OnExternalArgumentsArrived(string[] args)
        {
        }

        /// <summary>
        /// Called for an exception that nothing caught.
        /// </summary>
        public virtual bool OnUnhandledException(Exception ex)
        {
            return false;
        }

        protected int GetStandardSuccessExitCode()
        {
            return 0;
        }

        private string InstanceFilePath
        {
            get { return Path.Combine(Path.GetTempPath(), ProgramId + ".instance"); }
        }

        public int Run(string[] args)
        {
            // Registered first, so failures during the hand-over reach OnUnhandledException too.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => OnUnhandledException(e.ExceptionObject as Exception);

            var argsList = new List<string>(args);
            // Matches a whole argument exactly, not a prefix.
            var forceFirstInstance = ForceFirstInstanceCommandLineArgument != null && argsList.Contains(ForceFirstInstanceCommandLineArgument);
            ServiceHost host;
            // The semaphore keeps two starts from both finding no instance and both becoming first.
            using (var semaphore = new Semaphore(1, 1, OtherProcessesExecutionLockingSemaphoreName))
            {
                // If the wait times out, the start goes on without the lock and does not release
                // it.
                var locked = semaphore.WaitOne(TimeSpan.FromSeconds(HandOverTimeoutSeconds));
                try
                {
                    // A forced first instance skips the hand-over and later overwrites the
                    // instance file.
                    if (!forceFirstInstance && TryHandOver(args))
                        return RunSecondInstance(argsList);

                    // The host is opened and the file written while the lock is held. A start
                    // waiting on the semaphore therefore finds the file only once the service
                    // listens.
                    host = OpenHost();
                }
                finally
                {
                    if (locked)
                        semaphore.Release();
                }
            }

            try
            {
                return RunFirstInstance(argsList);
            }
            finally
            {
                if (host != null)
                {
                    // Abort does not wait for calls in progress. The file is deleted only when a
                    // host exists, since only then did this process write it.
                    host.Abort();
                    TryDeleteInstanceFile();
                }
            }
        }

        private bool TryHandOver(string[] args)
        {
            try
            {
                if (!File.Exists(InstanceFilePath))
                    return false;

                // The file holds "processId port", for example "4242 51234". A stale or malformed
                // file makes this fail, which is logged, and the start becomes the first instance.
                var parts = File.ReadAllText(InstanceFilePath).Split(' ');
                var uri = GetSingleInstanceWcfUri(int.Parse(parts[0]));
                uri.Port = int.Parse(parts[1]);
                var factory = new ChannelFactory<ISingleInstanceService>(CreateBinding(), new EndpointAddress(uri.Uri));
                try
                {
                    // Returns once the running instance has accepted the call within the send
                    // timeout.
                    factory.CreateChannel().ArgumentsArrived(args);
                    factory.Close();
                }
                catch
                {
                    factory.Abort();
                    // Rethrown so the outer catch logs it and reports no hand-over.
                    throw;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("No running instance took the arguments: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Listens for later instances on a free port; null when the service cannot start, and the
        /// program then runs alone.
        /// </summary>
        private ServiceHost OpenHost()
        {
            try
            {
                // The process id ends up in the address through GetSingleInstanceWcfUri.
                var processId = Process.GetCurrentProcess().Id;
                var uri = GetSingleInstanceWcfUri(processId);
                // The port is released before the host binds it. If another program takes it in
                // between, Open fails and the program runs alone.
                uri.Port = GetFreePort();
                var host = new ServiceHost(new SingleInstanceService(this));
                host.AddServiceEndpoint(typeof(ISingleInstanceService), CreateBinding(), uri.Uri);
                host.Open();
                // Written only after Open, so the file never names a port nobody listens on.
                File.WriteAllText(InstanceFilePath, processId + " " + uri.Port);
                return host;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Single instance service not started: {0}", ex.Message));
                return null;
            }
        }

        private void TryDeleteInstanceFile()
        {
            try
            {
                // Deletes the file only while it still names this process, since a forced first
                // instance may have replaced it.
                if (File.ReadAllText(InstanceFilePath).Split(' ')[0] == Process.GetCurrentProcess().Id.ToString())
                    File.Delete(InstanceFilePath);
            }
            catch
            {
            }
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static NetTcpBinding CreateBinding()
        {
            var timeout = TimeSpan.FromSeconds(HandOverTimeoutSeconds);
            // No transport security. Exact host-name matching binds the endpoint to the address
            // exactly as given.
            return new NetTcpBinding(SecurityMode.None) { OpenTimeout = timeout, SendTimeout = timeout, HostNameComparisonMode = HostNameComparisonMode.Exact };
        }

        /// <summary>
        /// One service object is shared by all calls, and calls may run in parallel.
        /// OnExternalArgumentsArrived must therefore cope with concurrent calls.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private sealed class SingleInstanceService : ISingleInstanceService
        {
            private readonly SingleInstanceProgramBase program;

            public SingleInstanceService(SingleInstanceProgramBase program)
            {
                this.program = program;
            }

            public void ArgumentsArrived(string[] args)
            {
                program.OnExternalArgumentsArrived(args);
            }
        }
    }
}
