/*
 * Exposes one service operation that logs a request, deserializes its JSON line list and passes
 * everything to a delegate supplied at construction. It returns an empty string on success or the
 * exception message on failure. One service instance handles all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using JiwaTransactionProcessor.DrateVex;
using Newtonsoft.Json;

namespace JiwaTransactionProcessor
{
    [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.Single,
    AddressFilterMode = AddressFilterMode.Any)]
    public class JiwaTransactionService : IJiwaTransaction
    {
        ProcessRequestDelagte requestDelegate;
        log4net.ILog log;
        public JiwaTransactionService(ProcessRequestDelagte requestDelegate)
        {
            this.requestDelegate = requestDelegate;
            log = Config.Logger.GetLogger(this);
        }

        public delegate void ProcessRequestDelagte(string request, string company,string user,string order, IList<LineTransaction> lines);
        /// <summary>
        /// No exception reaches the client: any failure in deserialization or in the delegate is
        /// logged and its message returned, so callers must treat a non-empty result as failure.
        /// </summary>
        public string ProcessRequest(string request, string company, string user, string order, string linesJson)
        {
            // Millisecond tick count, used only for the elapsed time in the success log.
            var timer = Environment.TickCount;
            log.InfoFormat("REQUEST: {0} Order: {1} User: {2}", request,order, user);
            try
            {
                var lines = JsonConvert.DeserializeObject<IList<LineTransaction>>(linesJson);
                if(requestDelegate != null)    
                    requestDelegate(request, company, user, order, lines);
                else throw new Exception("Internal error: request delegate not found!");
            }
            catch (Exception err)
            {
                log.Error("Error processing request", err);
                return err.Message;
            }
            log.InfoFormat("SUCCESS: Request completed in {0} ms.", Environment.TickCount - timer);
            return "";
        }
    }
}
