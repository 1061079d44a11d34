/*
 * Receives goods against an existing purchase order. It finds the order by number, rejects a
 * closed one, and creates a receival for the order's creditor with that order attached. It then
 * sets each receival line's quantity and detail rows from the incoming lines, grouped by order
 * line ID. The receival is saved, reread and activated only after every group has matched a line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateVex.Model;
using JiwaTransactionProcessor.DrateVex;

namespace JiwaTransactionProcessor
{
    class ReceiveProcessor :  BaseProcessor, IRequestProcessor
    {
        public void Process(string company, string user, string order, IList<LineTransaction> lines)
        {
            var po = app.BusinessLogicFactory.CreateBusinessLogic<JiwaFinancials.Jiwa.JiwaPurchaseOrders.PurchaseOrder>();
            var rcv = app.BusinessLogicFactory.CreateBusinessLogic<JiwaFinancials.Jiwa.JiwaInvReceival.Receival>();
            var inventory = app.BusinessLogicFactory.CreateBusinessLogic<JiwaFinancials.Jiwa.JiwaInventory.Inventory>();
            po.Find(JiwaFinancials.Jiwa.JiwaApplication.IJiwaNavigable.ReadModes.Actual, "PO_Main.OrderNo", order, "");
            if (po.OrderStatus == JiwaFinancials.Jiwa.JiwaApplication.Entities.PurchaseOrder.Workflow.Status.stClosed)
            {
                throw new Exception("Unable to update order: " + order + ".\n The order is already closed");
            }
            rcv.CreateNew(po.Creditor.CreditorID);
            string reason = "", orderID = po.OrderID;
            rcv.PurchaseOrders.AddPO(ref orderID, ref reason);

            // Several incoming lines for one order line, such as different serials, become one
            // receival line whose quantity is their sum, with one detail row each.
            var linesBySysID = lines.GroupBy(t => new { t.LineSysId });
            foreach(var lineGroup in linesBySysID)
            {
                JiwaFinancials.Jiwa.JiwaInvReceival.Line line = null;
                foreach(var jiwaLine in rcv.Lines)
                {
                    // Matches on order line ID with surrounding spaces trimmed on both sides; the
                    // first match wins.
                    if (jiwaLine.OrderLineID.Trim() == lineGroup.Key.LineSysId.Trim())
                    {
                        line = jiwaLine;
                        break;
                    }
                }
                if(line == null)
                {
                    // An unmatched group aborts before anything is saved; the message names the
                    // first line's item code.
                    throw new Exception("Unable to find purchase order line:" + lineGroup.First().ItemCode);
                }
                line.Quantity = (decimal)lineGroup.Sum(t => t.BaseQty);
                // Existing detail rows are cleared so only the incoming serial, batch, bin and
                // expiry rows remain.
                line.LineDetails.Clear();
                foreach (var t in lineGroup)
                { 
                    // funky way to call protected method because Jiwa designer can't see the purchasing lines for some reason
                    Type myLineType = line.LineDetails.GetType();
                    // The argument array must follow AddLineDetail's parameter order: quantity,
                    // serial or batch, bin, expiry, then the return string.
                    System.Reflection.MethodInfo addLineDetail = myLineType.GetMethod("AddLineDetail",System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    string sReturn = "";
                    // A serial number takes priority over a batch number, and a missing expiry
                    // date falls back to the system date.
                    object[] parms = new object[] { (decimal)t.BaseQty, String.IsNullOrEmpty(t.SerialNo) ?  t.BatchNo : t.SerialNo, LocationHelper.GetBin(t), t.ExpiryDate != null ? t.ExpiryDate.Value : app.SysDateTime, sReturn };
                    sReturn = (string)addLineDetail.Invoke(line.LineDetails, parms);
                }
            }
            rcv.Save();
            rcv.Read(rcv.RecID);
            rcv.ActivateRecord();
        }
    }
}
