using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The stand-in's Manager is one per process, so tests log on one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JiwaTransactionProcessor.Tests
{
    /// <summary>
    /// A copy of the stand-in's demo company, logged on through JiwaTP, and the service that the
    /// program builds on its dispatch.
    /// </summary>
    internal class DemoCompany
    {
        public readonly string FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        public readonly JiwaTP Jiwa;
        public readonly JiwaTransactionService Service;

        public DemoCompany(Action<JObject> change = null)
        {
            var demo = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(DemoCompany).Assembly.Location), "JiwaDemo.json")));
            change?.Invoke(demo);
            File.WriteAllText(FileName, demo.ToString());
            Jiwa = new JiwaTP { Server = "localhost", Database = FileName, UserName = "Admin", Password = "password" };
            Jiwa.Start();
            Service = new JiwaTransactionService(Jiwa.ProcessRequest);
        }

        public string Request(string type, string order, params object[] lines)
        {
            return Service.ProcessRequest(type, "Demo", "Admin", order, JsonConvert.SerializeObject(lines));
        }

        public JObject Saved
        {
            get { return JObject.Parse(File.ReadAllText(FileName)); }
        }

        public static object Line(string item, string location, double qty, string destination = null, string lineSysId = null, string batch = null, DateTime? expiry = null)
        {
            return new { ItemCode = item, Location = location, DestinationLocation = destination, BaseQty = qty, LineSysId = lineSysId, BatchNo = batch, ExpiryDate = expiry };
        }
    }
}
