/*
 * Checks the SOAP hosting around the processor. The main window and ServiceManager each expose
 * IJiwaTransaction over BasicHttpBinding, and replies come back as plain strings. Requests are
 * written to the transaction data and log files. Malformed input and a failed logon are reported
 * as errors. The class is in the "WCF host" collection, which xUnit does not run in parallel with
 * other tests of that collection; this matters because the hosts bind to HTTP addresses.
 */
using System;
using System.IO;
using System.ServiceModel;
using JiwaTransactionProcessor.Config;
using JiwaTransactionProcessor.Service;
using Xunit;

namespace JiwaTransactionProcessor.Tests
{
    [Collection("WCF host")]
    public class ServiceTests
    {
        [Fact]
        public void MainWindowLogsOnAndServesUntilClosed()
        {
            // The address is built from the machine name and port 23642; after Show, the form's
            // first control must report it.
            var address = new Uri("http://" + Environment.MachineName + ":23642/JiwaTransactionProcessor").ToString();
            var form = new FormMain();
            form.Show();
            Assert.Equal("Service running at " + address, form.Controls[0].Text);
            var factory = new ChannelFactory<IJiwaTransaction>(new BasicHttpBinding(), address);
            // An unknown request type returns an error string rather than a SOAP fault.
            Assert.Equal("Unknown request type: Bogus", factory.CreateChannel().ProcessRequest("Bogus", "Demo", "Admin", "B1", "[]"));
            factory.Abort();
            form.Close();
            // Once the form is closed nothing listens at the address, so a new call cannot
            // connect.
            Assert.Throws<EndpointNotFoundException>(() => new ChannelFactory<IJiwaTransaction>(new BasicHttpBinding(), address)
                .CreateChannel().ProcessRequest("Bogus", "Demo", "Admin", "B1", "[]"));
        }

        [Fact]
        public void SoapClientGetsEmptyReplyOrTheErrorMessage()
        {
            var company = new DemoCompany();
            var order = Guid.NewGuid().ToString();
            // ServiceManager is given the processing method as a delegate and hosts it at its own
            // URI.
            var service = new ServiceManager(company.Jiwa.ProcessRequest);
            service.Start();
            try
            {
                var factory = new ChannelFactory<IJiwaTransaction>(new BasicHttpBinding(), service.URI);
                var client = factory.CreateChannel();
                // Using a fresh GUID as the order number lets the checks below find this run's
                // entries in the shared data and log files.
                Assert.Equal("", client.ProcessRequest("PutAway", "Demo", "Admin", order,
                    "[{\"ItemCode\":\"1001\",\"Location\":\"Stores/Main:A2\",\"DestinationLocation\":\"Stores/Main:B2\",\"BaseQty\":3}]"));
                Assert.Equal("Unknown request type: Bogus", client.ProcessRequest("Bogus", "Demo", "Admin", "P1", "[]"));
                factory.Close();
            }
            finally
            {
                // Stops the host and the session even when an assertion fails, so later tests can
                // bind again.
                service.Stop();
                company.Jiwa.Stop();
            }
            // The data file holds the request header and one dump per line; "created" prints
            // default(DateTime) because the JSON gives no creation time.
            Assert.Contains("REQUEST: PutAway Order: " + order + " User: Admin" + Environment.NewLine +
                "id: 0,item: 1001,location: Stores/Main:A2,dst.loc.: Stores/Main:B2,qty: 3,created: " + default(DateTime) + Environment.NewLine,
                File.ReadAllText(AppSettings.TransactionDataFile));
            Assert.Contains("REQUEST: PutAway Order: " + order, File.ReadAllText(AppSettings.LogFileName));
        }

        [Fact]
        public void BadJsonIsReportedAndReachesNoProcessor()
        {
            var company = new DemoCompany();
            // The JSON is cut off mid-object, so the reply must carry an error and no transfer may
            // be saved.
            var reply = company.Service.ProcessRequest("Transfer", "Demo", "Admin", "T1", "[{\"ItemCode\":");
            Assert.NotEqual("", reply);
            Assert.Empty(company.Saved["StockTransfers"]);
        }

        [Fact]
        public void FailedLogonIsReportedAndLeavesTheSessionStopped()
        {
            var jiwa = new JiwaTP { Server = "localhost", Database = "NoSuchCompany", UserName = "Admin", Password = "password" };
            // A logon to a missing company database surfaces as a plain Exception whose message
            // wraps the underlying error, and Started stays false.
            var err = Assert.Throws<Exception>(() => jiwa.Start());
            Assert.Equal("Could not start JIWA.\n Error:Company database NoSuchCompany was not found on server localhost.", err.Message);
            Assert.False(jiwa.Started);
        }
    }
}
