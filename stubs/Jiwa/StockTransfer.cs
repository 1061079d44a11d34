// Stand-in for the ERP's stock transfers (see Manager.cs).
using System;
using System.Collections.Generic;
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;

namespace JiwaFinancials.Jiwa.JiwaStockTransfer
{
    /// <summary>
    /// A transfer in the company's StockTransfers table. Activating it marks it so; the stand-in
    /// moves no stock.
    /// </summary>
    public class StockTransfer : Document
    {
        public StockTransfer() : base("StockTransfers")
        {
        }

        public DateTime TransferDate { get; set; }
        public string Reference { get; set; }
        public bool Activated { get; set; }
        public List<Line> Lines { get; set; } = new List<Line>();

        public void CreateNew()
        {
            RecID = null;
            TransferDate = Manager.Instance.SysDateTime;
            Reference = "";
            Activated = false;
            Lines = new List<Line>();
        }

        public void ActivateRecord()
        {
            Activated = true;
            Save();
        }

        public void Delete()
        {
            Remove();
            Manager.Instance.SaveCompany();
            CreateNew();
        }
    }

    public class Line
    {
        public JiwaApplication.Entities.Inventory.Inventory FromInventory { get; set; } = new JiwaApplication.Entities.Inventory.Inventory();
        public JiwaApplication.Entities.Inventory.Inventory ToInventory { get; set; } = new JiwaApplication.Entities.Inventory.Inventory();
        public string FromPartInventorySOHID { get; set; }
        public string ToPartInventorySOHID { get; set; }
        public string FromPartBinLocation { get; set; }
        public string ToPartBinLocation { get; set; }
        public string FromPartSerialNo { get; set; }
        public string ToPartSerialNo { get; set; }
        public DateTime FromPartExpiryDate { get; set; }
        public DateTime ToPartExpiryDate { get; set; }
        public decimal TransferQuantity { get; set; }
        public decimal FromPartOriginalQuantity { get; set; }
    }
}
