// Stand-in for the ERP's stock takes (see Manager.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;
using JiwaFinancials.Jiwa.JiwaApplication.Entities;
using JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse;
using Newtonsoft.Json.Linq;

namespace JiwaFinancials.Jiwa.JiwaStockTake
{
    /// <summary>
    /// A stock take in the company's StockTakes table, counting the stock of one logical warehouse.
    /// </summary>
    public class StockTake : Document
    {
        public enum StockTakeStatuses
        {
            Entered,
            Activated
        }

        public StockTake() : base("StockTakes")
        {
        }

        public string StockTakeNumber { get; set; }
        public StockTakeStatuses Status { get; set; }
        public LogicalWarehouse LogicalWarehouseResidingIn { get; set; }
        public List<StockTakeLine> StockTakeLines { get; set; } = new List<StockTakeLine>();

        /// <summary>
        /// Adds a line for each item in the ranges that is not on the stock take yet, with a detail
        /// for each of its lots in the ranged bins of the stock take's warehouse. An item with no
        /// such lot is added only when IncludeItemsWithoutStock is set. The stand-in does not use
        /// MaxItems.
        /// </summary>
        public void FindStock(string FromPartNo, string ToPartNo, string FromBin, string ToBin,
                              string FromCategory1, string ToCategory1, string FromCategory2, string ToCategory2,
                              string FromClassification, string ToClassification, bool IncludeItemsWithoutStock, int MaxItems)
        {
            var items = Manager.Instance.Table("Inventory").Where(t =>
                InRange(t["PartNo"], FromPartNo, ToPartNo) &&
                InRange(t["Category1"]["Description"], FromCategory1, ToCategory1) &&
                InRange(t["Category2"]["Description"], FromCategory2, ToCategory2) &&
                InRange(t["Classification"]["Description"], FromClassification, ToClassification));
            foreach (var item in items.ToList())
            {
                if (StockTakeLines.Any(t => t.PartNo == (string)item["PartNo"]))
                    continue;
                var line = new StockTakeLine
                {
                    PartNo = (string)item["PartNo"],
                    StandardCost = (decimal)item["StandardCost"],
                    LastCost = (decimal)item["LastCost"]
                };
                var lots = Manager.Instance.Lots((string)item["RecID"], LogicalWarehouseResidingIn)
                    .Where(t => InRange(t["BinLocation"]["Description"], FromBin, ToBin));
                foreach (var lot in lots)
                {
                    line.LineDetails.Add(new LineDetail
                    {
                        BinLocation = lot["BinLocation"].ToObject<BinLocation>(),
                        SerialNumber = (string)lot["SerialNo"],
                        ExpiryDate = (DateTime)lot["ExpiryDate"],
                        QtySOH = (decimal)lot["QuantityLeft"],
                        UnitCost = (decimal)lot["LCostIn"]
                    });
                }
                if (line.LineDetails.Count > 0 || IncludeItemsWithoutStock)
                    StockTakeLines.Add(line);
            }
        }

        private static bool InRange(JToken value, string from, string to)
        {
            return StringComparer.OrdinalIgnoreCase.Compare((string)value, from) >= 0 &&
                   StringComparer.OrdinalIgnoreCase.Compare((string)value, to) <= 0;
        }
    }

    public class StockTakeLine
    {
        public string PartNo { get; set; }
        public bool ChangeFlag { get; set; }
        public bool UseStandardCost { get; set; }
        public decimal StandardCost { get; set; }
        public decimal LastCost { get; set; }
        public List<LineDetail> LineDetails { get; set; } = new List<LineDetail>();
    }

    /// <summary>
    /// One lot of a stock take line: what the system holds and what the count adds or removes.
    /// </summary>
    public class LineDetail
    {
        public BinLocation BinLocation { get; set; } = new BinLocation();
        public string SerialNumber { get; set; }
        public DateTime ExpiryDate { get; set; }
        public decimal QtySOH { get; set; }
        public decimal QtyToAdd { get; set; }
        public decimal QtyToDelete { get; set; }
        public decimal UnitCost { get; set; }
    }
}
