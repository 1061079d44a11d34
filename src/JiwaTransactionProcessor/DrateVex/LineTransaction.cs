/*
 * Holds one scanned transaction line as plain settable properties, across several DrateVex model
 * interfaces. Clone makes a member-by-member copy. JiwaTP writes ToString's text to the
 * transaction log, and BaseProcessor reads Location, BatchNo, SerialNo and ExpiryDate to match
 * stock on hand.
 */
using DrateVex.Model.Interface;
using System;
using System.Linq;
using System.Text;

namespace JiwaTransactionProcessor.DrateVex
{
    public class LineTransaction : IPick,
                                   IItemPick,
                                   IInventory,
                                   IItemDetails,
                                   IItemLocation,
                                   IItemQuantity,
                                   IPickEntryDetails
    {
        /// <summary>
        /// MemberwiseClone is a shallow copy. Every field is a string or a value type, so the copy
        /// shares the same string instances.
        /// </summary>
        public IPick Clone() { return (IPick)MemberwiseClone(); }

        public int SysId { get; set; }
        public string OrderSysId { get; set; }
        public string LineSysId { get; set; }
        public string Carton { get; set; }
        public string ItemCode { get; set; }
        public string SerialNo { get; set; }
        public string Colour { get; set; }
        public string Grade { get; set; }
        public string Size { get; set; }
        public string RevisionNo { get; set; }
        /// <summary>
        /// GetInventory compares stock against BatchNo when it is set and falls back to SerialNo
        /// otherwise.
        /// </summary>
        public string BatchNo { get; set; }
        /// <summary>
        /// In GetInventory, null or a date of DateTime.MinValue matches stock with any expiry.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }
        /// <summary>
        /// Expected as "logical/physical:bin". LocationHelper splits it at the first ':' into site
        /// and bin.
        /// </summary>
        public string Location { get; set; }
        public string DestinationLocation { get; set; }
        public double BaseQty { get; set; }
        public string Unit { get; set; }
        public DateTime PickDate { get; set; }
        public string Operator { get; set; }
        public string DeviceId { get; set; }
        public string PickEntryType { get; set; }
        

        /// <summary>
        /// Always writes id, qty and created, and writes every other field only when it is
        /// non-empty or non-null. For example: "id: 5,item: X1,location: Main/North:A01,qty:
        /// 2,created: ...". Numbers and dates are formatted in the current culture.
        /// </summary>
        public override string ToString()
        {
            var b = new StringBuilder();
            b.Append("id: " + SysId.ToString());
            if (!String.IsNullOrEmpty(OrderSysId)) b.Append(",oid: " + OrderSysId);
            if (!String.IsNullOrEmpty(LineSysId)) b.Append(",lid: " + LineSysId);
            if (!String.IsNullOrEmpty(Carton)) b.Append(",carton: " + Carton);
            if (!String.IsNullOrEmpty(ItemCode)) b.Append(",item: " + ItemCode);
            if (!String.IsNullOrEmpty(Location)) b.Append(",location: " + Location);
            if (!String.IsNullOrEmpty(DestinationLocation)) b.Append(",dst.loc.: " + DestinationLocation);
            b.Append(",qty: " + BaseQty.ToString());
            if (!String.IsNullOrEmpty(Unit)) b.Append(",unit: " + Unit);
            if (!String.IsNullOrEmpty(SerialNo)) b.Append(",serial: " + SerialNo);
            if (!String.IsNullOrEmpty(BatchNo)) b.Append(",batch: " + BatchNo);
            if (ExpiryDate != null) b.Append(",exp: " + ExpiryDate.ToString());
            if (!String.IsNullOrEmpty(Colour)) b.Append(",colour: " + Colour);
            if (!String.IsNullOrEmpty(Grade)) b.Append(",grade: " + Grade);
            if (!String.IsNullOrEmpty(Size)) b.Append(",size: " + Size);
            if (!String.IsNullOrEmpty(RevisionNo)) b.Append(",revision: " + RevisionNo);
            if (!String.IsNullOrEmpty(Operator)) b.Append(",user: " + Operator);            
            if (!String.IsNullOrEmpty(DeviceId)) b.Append(",device: " + DeviceId);
            if (!String.IsNullOrEmpty(PickEntryType)) b.Append(",entry: " + PickEntryType);
            b.Append(",created: " + PickDate.ToString());
            return b.ToString();
        }
    }
}
