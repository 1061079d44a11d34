/*
 * Hosts the WCF endpoint that receives transaction requests. Start wraps the ProcessRequest
 * delegate given to the constructor in one JiwaTransactionService instance, exposes it over basic
 * HTTP with metadata on HTTP GET, and records the address in URI. Started tracks whether a host is
 * open: calling Start on a running manager stops it first, and Stop does nothing unless Started is
 * true.
 */
using System;
using log4net;
using System.ServiceModel;
using System.ServiceModel.Description;
using JiwaTransactionProcessor.Config;

namespace JiwaTransactionProcessor.Service
{
    public class ServiceManager
    {
        public string URI { get; private set; }
        private ServiceHost _serviceHost;
        private ILog log;
        public bool Started { get; private set; }
        /// <summary>
        /// Passed unchanged to each service instance that Start creates; this class never calls it.
        /// </summary>
        JiwaTransactionService.ProcessRequestDelagte ProcessRequest;
        public ServiceManager(JiwaTransactionService.ProcessRequestDelagte ProcessRequest)
        {
            this.ProcessRequest = ProcessRequest;

            log = Logger.GetLogger(this);

            Started = false;
        }

        public void Start()
        {
            try
            {
                // Closing the old host first frees the fixed port before a new host opens on it.
                if (Started) Stop();

                log.Info("Starting service...");

                var s = new JiwaTransactionService(ProcessRequest);
 
                // The address is built from the machine name, fixed port 23642 and the path
                // JiwaTransactionProcessor over plain HTTP.
                Uri baseAddress = new Uri(
                    "http://" + Environment.MachineName + ":23642/JiwaTransactionProcessor");

                // Set before Open, so URI keeps the address even if opening fails.
                URI = baseAddress.ToString();

                _serviceHost = new ServiceHost(s, baseAddress);

                var smb = new System.ServiceModel.Description.ServiceMetadataBehavior();

                var binding = new BasicHttpBinding();
                // Limits are raised for large batches: messages and string content up to 4,000,000
                // bytes, arrays up to 50,000,000, and ten-minute send and receive timeouts.
                binding.MaxReceivedMessageSize = 4000000;
                binding.ReaderQuotas.MaxStringContentLength = 4000000;
                binding.ReaderQuotas.MaxArrayLength = 50000000;
                binding.ReceiveTimeout = new TimeSpan(0, 10, 0);
                binding.SendTimeout = new TimeSpan(0, 10, 0);
                smb.HttpGetEnabled = true;
    
                try
                {
                    SetPolicyVersion(smb);
                }
                catch (MissingMethodException)
                {
                    // Mono's MetadataExporter has no PolicyVersion setter.
                }
                _serviceHost.Description.Behaviors.Add(smb);
                _serviceHost.AddServiceEndpoint(typeof(IJiwaTransaction), binding, baseAddress);
                _serviceHost.Open();

                log.Info("Service started: " + baseAddress.ToString());

                // Started becomes true only after Open succeeds, so any earlier failure leaves it
                // false.
                Started = true;
            }
            catch (Exception ex)
            {
                log.Error("Could not initialise service.", ex);

                if (_serviceHost != null) _serviceHost.Abort();

                // The full exception goes to the log, but the rethrown one carries only its
                // message.
                throw new Exception("Could not initialise service. Error\n" + ex.Message);
            }
        }

        // Kept apart so that a runtime without the setter fails only here, inside Start's try.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetPolicyVersion(ServiceMetadataBehavior smb)
        {
            smb.MetadataExporter.PolicyVersion = System.ServiceModel.Description.PolicyVersion.Policy15;
        }

        public void Stop()
        {
            if (Started)
            {
                log.Info("Stopping service...");

                _serviceHost.Close();

                Started = false;
            }
        }
    }
}
