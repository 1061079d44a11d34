// Stand-in for the ERP's inventory items and their stock on hand (see Manager.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;
using JiwaFinancials.Jiwa.JiwaApplication.Entities;
using JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse;
using Newtonsoft.Json;

namespace JiwaFinancials.Jiwa.JiwaInventory
{
    /// <summary>
    /// An item of the company's Inventory table.
    /// </summary>
    public class Inventory : Document
    {
        public Inventory() : base("Inventory")
        {
            SOHCollection = new SOHCollection(this);
        }

        [JsonIgnore]
        public string InventoryID { get { return RecID; } }
        public string PartNo { get; set; }
        public bool UseSerialNo { get; set; }
        public bool UseExpiryDate { get; set; }
        public Category Category1 { get; set; }
        public Category Category2 { get; set; }
        public Category Classification { get; set; }

        [JsonIgnore]
        public SOHCollection SOHCollection { get; }
    }

    public class Category
    {
        public string Description { get; set; }
    }

    public class SOHCollection : List<SOH>
    {
        private readonly Inventory inventory;

        internal SOHCollection(Inventory inventory)
        {
            this.inventory = inventory;
        }

        /// <summary>
        /// Loads the item's lots from the SOH table, in LogicalWarehouse when one is given and in
        /// all warehouses when it is null. The stand-in always reads afresh, whatever Refresh says.
        /// </summary>
        public void Read(bool Refresh, LogicalWarehouse LogicalWarehouse)
        {
            Clear();
            AddRange(Manager.Instance.Lots(inventory.InventoryID, LogicalWarehouse).Select(t => t.ToObject<SOH>(Manager.Serializer)));
        }
    }

    /// <summary>
    /// One lot of stock: what is left of it in a bin of a logical warehouse.
    /// </summary>
    public class SOH
    {
        public string RecID { get; set; }
        public LogicalWarehouse LogicalWarehouse { get; set; }
        public BinLocation BinLocation { get; set; }
        public string SerialNo { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime DateIn { get; set; }
        public decimal QuantityLeft { get; set; }
        public decimal LCostIn { get; set; }
    }
}

namespace JiwaFinancials.Jiwa.JiwaApplication.Entities.Inventory
{
    /// <summary>
    /// The item a document line is about. A PartNo set by hand, such as "External", needs no record.
    /// </summary>
    public class Inventory
    {
        public string InventoryID { get; set; }
        public string PartNo { get; set; }
        public decimal LCost { get; set; }
        public bool LCostSpecified { get; set; }

        public void ReadRecord(string InventoryID)
        {
            Read(Manager.Instance.Row("Inventory", "RecID", InventoryID, "Inventory item"));
        }

        public void ReadRecordFromPartNo(string PartNo)
        {
            Read(Manager.Instance.Row("Inventory", "PartNo", PartNo, "Inventory item"));
        }

        private void Read(Newtonsoft.Json.Linq.JToken row)
        {
            InventoryID = (string)row["RecID"];
            PartNo = (string)row["PartNo"];
            LCost = (decimal)row["LastCost"];
        }
    }
}
