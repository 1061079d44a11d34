// Stand-in for the ERP's warehouses and bins (see Manager.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse;

namespace JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse
{
    public class PhysicalWarehouseCollection : List<PhysicalWarehouse>
    {
        public LogicalWarehouse FindLogicalWarehouse(string IN_LogicalID)
        {
            var found = this.SelectMany(t => t.LogicalWarehouseCollection).FirstOrDefault(t => t.IN_LogicalID == IN_LogicalID);
            if (found == null)
                throw new Exception("Logical warehouse " + IN_LogicalID + " not found.");
            return found;
        }
    }

    public class PhysicalWarehouse
    {
        public string Description { get; set; }
        public List<LogicalWarehouse> LogicalWarehouseCollection { get; set; } = new List<LogicalWarehouse>();
    }

    public class LogicalWarehouse
    {
        public string IN_LogicalID { get; set; }
        public string Description { get; set; }
    }
}

namespace JiwaFinancials.Jiwa.JiwaApplication.Entities
{
    public class BinLocation
    {
        public string Description { get; set; }

        /// <summary>
        /// The bin must be one of the logical warehouse's BinLocations in the company file.
        /// </summary>
        public void ReadRecordFromDescription(LogicalWarehouse LogicalWarehouse, string Description)
        {
            var bins = Manager.Instance.Table("PhysicalWarehouses").SelectMany(t => t["LogicalWarehouseCollection"])
                .First(t => (string)t["IN_LogicalID"] == LogicalWarehouse.IN_LogicalID)["BinLocations"];
            if (!bins.Values<string>().Contains(Description))
                throw new Exception("Bin location " + Description + " not found in " + LogicalWarehouse.Description + ".");
            this.Description = Description;
        }
    }

    public class Creditor
    {
        public string CreditorID { get; set; }
    }
}
