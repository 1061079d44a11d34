/*
 * Runs one Jiwa manager session. Set Server, Database, UserName and Password, then call Start to
 * log on. ProcessRequest records each request and hands its lines to the processor for its type,
 * and Stop logs off. Started is set only after a successful logon, so Stop calls LogOff only when
 * Start worked.
 */
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaODBC.database;
using JiwaTransactionProcessor.DrateVex;
using JiwaTransactionProcessor.Config;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace JiwaTransactionProcessor
{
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
                App = Manager.Instance; 
                log.InfoFormat("Logging into Jiwa Server:{0} Database:{1} User:{2} ", Server, Database, UserName);
                App.Logon(Server, Database, AuthenticationModes.USER_AUTHENTICATION, UserName, Password);
                Started = true;
            }
            catch (Exception ex)
            {
                log.Error("Could not start JIWA.\n Error:", ex);
                // The caller receives a new Exception that carries only the message text. The full
                // exception, with its stack, goes to the log on the line above.
                throw new Exception("Could not start JIWA.\n Error:" + ex.Message);
            };
        }

        /// <summary>
        /// Logs the request's lines to AppSettings.TransactionDataFile, then hands them to the
        /// processor named by the request type. An unknown type throws, so the caller gets the
        /// message.
        /// </summary>
        internal void ProcessRequest(string request, string company, string user, string order, IList<LineTransaction> lines)
        {
            // The header line and one ToString line per item are appended before the processor is
            // chosen. So an unknown type, or a processing failure, is still recorded in the file.
            var data = string.Format("{0} REQUEST: {1} Order: {2} User: {3}", DateTime.Now, request, order, user) + Environment.NewLine;
            foreach (var line in lines)
                data += line.ToString() + Environment.NewLine;
            File.AppendAllText(AppSettings.TransactionDataFile, data);

            IRequestProcessor processor;
            switch (request)
            {
                case "Dispatch": processor = new DispatchProcessor(); break;
                case "PutAway": processor = new PutAwayProcessor(); break;
                case "Receive": processor = new ReceiveProcessor(); break;
                case "StockAdjust": processor = new StockAdjustProcessor(); break;
                case "StockTake": processor = new StockTakeProcessor(); break;
                case "Transfer": processor = new TransferProcessor(); break;
                default: throw new Exception("Unknown request type: " + request);
            }
            // The processor needs the logged-on manager before Process, since BaseProcessor's
            // lookups read it.
            processor.Initialise(App);
            processor.Process(company, user, order, lines);
        }

        internal void Stop()
        {
            this.log.Info("Stopping Jiwa. ");
            // Without a successful Start there is no session to end, so Stop only logs and resets
            // the flag.
            if (Started)
            {
                App.LogOff();
            }
            Started = false;
        }
    }
}
