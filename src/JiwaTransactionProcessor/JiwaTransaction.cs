/*
 * Declares the WCF contract whose single operation takes the request type, company, user, order
 * and lines as JSON text and returns a string, plus an internal processor contract.
 */
using DrateVex.Model.Interface;
using JiwaFinancials.Jiwa.JiwaApplication;
using System;
using System.ServiceModel;
using JiwaTransactionProcessor.DrateVex;
using System.Collections.Generic;

namespace JiwaTransactionProcessor
{
    [ServiceContract]
    public interface IJiwaTransaction
    {
        [OperationContract]
        string ProcessRequest(string type, string company, string user, string order, string linesJson);
    }

    internal interface IRequestProcessor
    {
        void Initialise(Manager app);
        void Process(String company, String user, String reference, IList<LineTransaction> lines);
    }
}
