// Stand-in for the ERP's purchase orders and their receivals (see Manager.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;
using JiwaFinancials.Jiwa.JiwaApplication.Entities;
using JiwaFinancials.Jiwa.JiwaApplication.Entities.PurchaseOrder.Workflow;
using Newtonsoft.Json;

namespace JiwaFinancials.Jiwa.JiwaApplication.Entities.PurchaseOrder.Workflow
{
    public enum Status
    {
        stEntered,
        stOrdered,
        stPartReceived,
        stClosed
    }
}

namespace JiwaFinancials.Jiwa.JiwaPurchaseOrders
{
    /// <summary>
    /// An order in the company's PurchaseOrders table; its Lines there are what a receival takes.
    /// </summary>
    public class PurchaseOrder : Document
    {
        public PurchaseOrder() : base("PurchaseOrders")
        {
        }

        [JsonIgnore]
        public string OrderID { get { return RecID; } }
        public string OrderNo { get; set; }
        public Status OrderStatus { get; set; }
        public Creditor Creditor { get; set; }
    }
}

namespace JiwaFinancials.Jiwa.JiwaInvReceival
{
    /// <summary>
    /// A goods receival in the company's Receivals table. Activating it marks it so; the stand-in
    /// moves no stock.
    /// </summary>
    public class Receival : Document
    {
        public Receival() : base("Receivals")
        {
            PurchaseOrders = new PurchaseOrderCollection(this);
        }

        public string CreditorID { get; set; }
        public bool Activated { get; set; }
        public List<Line> Lines { get; set; } = new List<Line>();

        [JsonIgnore]
        public PurchaseOrderCollection PurchaseOrders { get; }

        public void CreateNew(string CreditorID)
        {
            RecID = null;
            this.CreditorID = CreditorID;
            Activated = false;
            Lines = new List<Line>();
        }

        public void ActivateRecord()
        {
            Activated = true;
            Save();
        }
    }

    public class PurchaseOrderCollection
    {
        private readonly Receival receival;

        internal PurchaseOrderCollection(Receival receival)
        {
            this.receival = receival;
        }

        /// <summary>
        /// Adds a line, with nothing received yet, for each line of the order. An unknown order
        /// adds nothing and says why in Reason.
        /// </summary>
        public bool AddPO(ref string OrderID, ref string Reason)
        {
            var id = OrderID;
            var order = Manager.Instance.Table("PurchaseOrders").FirstOrDefault(t => (string)t["RecID"] == id);
            if (order == null)
            {
                Reason = "Purchase order " + OrderID + " not found.";
                return false;
            }
            foreach (var line in order["Lines"])
                receival.Lines.Add(new Line { OrderID = id, OrderLineID = (string)line["OrderLineID"], PartNo = (string)line["PartNo"] });
            return true;
        }
    }

    public class Line
    {
        public string OrderID { get; set; }
        public string OrderLineID { get; set; }
        public string PartNo { get; set; }
        public decimal Quantity { get; set; }
        public LineDetailCollection LineDetails { get; set; } = new LineDetailCollection();
    }

    public class LineDetailCollection : List<LineDetail>
    {
        /// <summary>
        /// Adds one received lot and returns its RecID; ReturnMessage is left empty on success.
        /// </summary>
        private string AddLineDetail(decimal Quantity, string SerialNo, string BinLocation, DateTime ExpiryDate, ref string ReturnMessage)
        {
            var detail = new LineDetail { RecID = Guid.NewGuid().ToString(), Quantity = Quantity, SerialNo = SerialNo, BinLocation = BinLocation, ExpiryDate = ExpiryDate };
            Add(detail);
            ReturnMessage = "";
            return detail.RecID;
        }
    }

    public class LineDetail
    {
        public string RecID { get; set; }
        public decimal Quantity { get; set; }
        public string SerialNo { get; set; }
        public string BinLocation { get; set; }
        public DateTime ExpiryDate { get; set; }
    }
}
