// Stand-in for the ERP's sales orders (see Manager.cs).
using System;
using System.Collections.Generic;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;
using JiwaFinancials.Jiwa.JiwaApplication.Entities;
using Newtonsoft.Json;

namespace JiwaFinancials.Jiwa.JiwaSales.SalesOrder
{
    /// <summary>
    /// An order in the company's SalesOrders table. Its last history is the current one.
    /// </summary>
    public class SalesOrder : Document
    {
        public enum SalesOrderHistoryStatuses
        {
            Entered,
            PickCreated,
            PickPrinted,
            InvoiceCreated,
            Processed,
            Closed
        }

        public SalesOrder() : base("SalesOrders")
        {
        }

        public string InvoiceNo { get; set; }
        public List<SalesOrderHistory> SalesOrderHistorys { get; set; } = new List<SalesOrderHistory>();
        public List<SalesOrderLine> SalesOrderLines { get; set; } = new List<SalesOrderLine>();

        [JsonIgnore]
        public int CurrentHistoryNo { get { return SalesOrderHistorys.Count - 1; } }
    }

    public class SalesOrderHistory
    {
        public SalesOrder.SalesOrderHistoryStatuses Status { get; set; }
    }

    public class SalesOrderLine
    {
        public int ItemNo { get; set; }
        public string PartNo { get; set; }
        public string LastSnapInvoiceLineID { get; set; }
        public decimal QuantityOrdered { get; set; }
        public decimal QuantityDelivered { get; set; }
        public decimal QuantityBackOrdered { get; set; }
        public bool Picked { get; set; }
        public List<LineDetail> LineDetails { get; set; } = new List<LineDetail>();

        /// <summary>
        /// Sets the delivered quantity; what is ordered and not delivered is back-ordered, unless
        /// KeepBackOrdered leaves the back-order as it was.
        /// </summary>
        public void ReAdjustDelivered(decimal NewQuantityDelivered, bool KeepBackOrdered)
        {
            QuantityDelivered = NewQuantityDelivered;
            if (!KeepBackOrdered)
                QuantityBackOrdered = Math.Max(0, QuantityOrdered - NewQuantityDelivered);
        }
    }

    /// <summary>
    /// The stock a line draws from one lot.
    /// </summary>
    public class LineDetail
    {
        public bool InsertFlag { get; set; }
        public int ItemNo { get; set; }
        public string SOHID { get; set; }
        public string IN_LogicalID { get; set; }
        public BinLocation BinLocation { get; set; }
        public string SerialNo { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime DateIn { get; set; }
        public decimal Quantity { get; set; }
        public decimal Cost { get; set; }
    }
}
