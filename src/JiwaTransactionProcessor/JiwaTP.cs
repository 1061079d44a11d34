using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaODBC.database;
using JiwaTransactionProcessor.DrateVex;
using JiwaTransactionProcessor.Config;
using log4net;
using System;

namespace JiwaTransactionProcessor
{
    /// <summary>
    /// Owns the ERP session for the processor. Start must succeed before App is usable for posting,
    /// and Stop only logs off after a successful Start.
    /// </summary>
    public class JiwaTP
    {
        ILog log;

        public JiwaFinancials.Jiwa.JiwaApplication.Manager App { get; set; }

        internal string Server { get; set; }
        internal string Database { get; set; }
        internal string UserName { get; set; }
        internal string Password { get; set; }

        internal bool Started { get; private set; }
        public JiwaTP()
        {
            App = Manager.Instance;
            log = Config.Logger.GetLogger(this);
            Started = false;
        }

        internal void Start()
        {
            try
            {
                // The manager instance is fetched again on each Start rather than reused from the
                // constructor.
                App = Manager.Instance; 
                log.InfoFormat("Logging into Jiwa Server:{0} Database:{1} User:{2} ", Server, Database, UserName);
                // Started is set only after Logon returns. A failed logon therefore leaves Stop as
                // a no-op apart from its log line.
                App.Logon(Server, Database, AuthenticationModes.USER_AUTHENTICATION, UserName, Password);
                Started = true;
            }
            catch (Exception ex)
            {
                log.Error("Could not start JIWA.\n Error:", ex);
                // The original exception is logged in full here. Only its message travels on to
                // the caller.
                throw new Exception("Could not start JIWA.\n Error:" + ex.Message);
            };
        }

        internal void Stop()
        {
            this.log.Info("Stopping Jiwa. ");
            if (Started)
            {
                App.LogOff();
            }
            // Cleared unconditionally, so calling Stop twice never logs off twice.
            Started = false;
        }
    }
}
