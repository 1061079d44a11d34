// Stand-in for the ERP's business-logic API (JiwaFinancials.Jiwa.*), which can't be had here.
// It keeps one company in a JSON file and offers only the members that the processor calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;
using JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse;
using JiwaFinancials.Jiwa.JiwaODBC.database;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace JiwaFinancials.Jiwa.JiwaODBC.database
{
    public enum AuthenticationModes
    {
        USER_AUTHENTICATION
    }
}

namespace JiwaFinancials.Jiwa.JiwaApplication
{
    public interface IJiwaNavigable
    {
        /// <summary>
        /// The stand-in reads every record the same way, whatever the mode.
        /// </summary>
        enum ReadModes
        {
            Normal,
            Actual
        }
    }

    /// <summary>
    /// The logged-on session. Logon opens the company file named by the database: a path, or
    /// else &lt;database&gt;.json beside this assembly. Documents write back into that file.
    /// </summary>
    public class Manager
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        });

        private JObject company;
        private string companyFile;

        public static Manager Instance { get; } = new Manager();

        public BusinessLogicFactory BusinessLogicFactory { get; } = new BusinessLogicFactory();
        public PhysicalWarehouseCollection PhysicalWarehouseCollection { get; private set; }
        public LogicalWarehouse CurrentLogicalWarehouse { get; set; }
        public DateTime SysDateTime { get; private set; }

        public void Logon(string ServerName, string DatabaseName, AuthenticationModes AuthenticationMode, string UserName, string Password)
        {
            var file = File.Exists(DatabaseName) ? DatabaseName :
                Path.Combine(Path.GetDirectoryName(typeof(Manager).Assembly.Location), DatabaseName + ".json");
            if (!File.Exists(file))
                throw new Exception("Company database " + DatabaseName + " was not found on server " + ServerName + ".");
            company = JObject.Parse(File.ReadAllText(file));
            companyFile = file;
            PhysicalWarehouseCollection = Table("PhysicalWarehouses").ToObject<PhysicalWarehouseCollection>(Serializer);
            CurrentLogicalWarehouse = PhysicalWarehouseCollection.SelectMany(t => t.LogicalWarehouseCollection).First();
            SysDateTime = DateTime.Now;
        }

        public void LogOff()
        {
            company = null;
            companyFile = null;
            PhysicalWarehouseCollection = null;
            CurrentLogicalWarehouse = null;
        }

        internal JArray Table(string name)
        {
            if (company == null)
                throw new Exception("Not logged on to Jiwa.");
            if (!(company[name] is JArray table))
                company[name] = table = new JArray();
            return table;
        }

        /// <summary>
        /// The first row of the table whose field holds the value; none throws, naming what was
        /// looked for.
        /// </summary>
        internal JToken Row(string table, string field, string value, string what)
        {
            var row = Table(table).FirstOrDefault(t => (string)t[field] == value);
            if (row == null)
                throw new Exception(what + " " + value + " not found.");
            return row;
        }

        /// <summary>
        /// The item's stock lots in the logical warehouse, or in all warehouses when it is null.
        /// </summary>
        internal IEnumerable<JToken> Lots(string inventoryID, LogicalWarehouse logicalWarehouse)
        {
            return Table("SOH").Where(t => (string)t["InventoryID"] == inventoryID &&
                (logicalWarehouse == null || (string)t["LogicalWarehouse"]["IN_LogicalID"] == logicalWarehouse.IN_LogicalID));
        }

        internal void SaveCompany()
        {
            File.WriteAllText(companyFile, company.ToString());
        }
    }
}

namespace JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic
{
    public class BusinessLogicFactory
    {
        public T CreateBusinessLogic<T>(object ClientClassInstance = null) where T : new()
        {
            return new T();
        }
    }

    /// <summary>
    /// A record that lives whole, as JSON, in one table of the company file.
    /// </summary>
    public abstract class Document
    {
        [JsonIgnore]
        private readonly string table;

        protected Document(string table)
        {
            this.table = table;
        }

        public string RecID { get; set; }

        /// <summary>
        /// FieldName is "table.column"; the column names the record's field.
        /// </summary>
        public void Find(IJiwaNavigable.ReadModes ReadMode, string FieldName, string Value, string FilterSQL)
        {
            Load(Manager.Instance.Row(table, FieldName.Substring(FieldName.IndexOf('.') + 1), Value, GetType().Name));
        }

        public void Read(string RecID)
        {
            Load(Manager.Instance.Row(table, "RecID", RecID, GetType().Name));
        }

        public void Save()
        {
            if (RecID == null)
                RecID = Guid.NewGuid().ToString();
            Remove();
            Manager.Instance.Table(table).Add(JObject.FromObject(this, Manager.Serializer));
            Manager.Instance.SaveCompany();
        }

        protected void Remove()
        {
            foreach (var row in Manager.Instance.Table(table).Where(t => (string)t["RecID"] == RecID).ToList())
                row.Remove();
        }

        private void Load(JToken row)
        {
            using (var reader = row.CreateReader())
                Manager.Serializer.Populate(reader, this);
        }
    }
}
