/*
 * Moves stock between bin locations by turning incoming lines into stock transfers. Each line's
 * quantity is drawn from the stock-on-hand records that GetInventory returns. One dictionary,
 * shared across all site groups, records how much of each stock record has already been taken, so
 * two lines drawing on the same record cannot allocate more than it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateVex.Model;
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.Entities;
using JiwaFinancials.Jiwa.JiwaApplication.Entities.Inventory;
using JiwaFinancials.Jiwa.JiwaInventory;
using JiwaFinancials.Jiwa.JiwaStockTransfer;
using JiwaTransactionProcessor.DrateVex;

namespace JiwaTransactionProcessor
{
    class PutAwayProcessor : BaseProcessor, IRequestProcessor
    {
        /// <summary>
        /// Builds one stock transfer per site, grouping lines by the site part of Location. The
        /// transfers are saved only after all groups are built, and any shortfall throws before
        /// anything is saved.
        /// </summary>
        public void Process(string company, string user, string reference, IList<LineTransaction> lines)
        {
            // Amount already allocated per stock-on-hand record ID, across every site in this
            // request.
            var allocatedQty = new Dictionary<string, decimal>();
            var inventory = app.BusinessLogicFactory.CreateBusinessLogic<JiwaFinancials.Jiwa.JiwaInventory.Inventory>();
            var stockTransfers = new List<JiwaFinancials.Jiwa.JiwaStockTransfer.StockTransfer>();
            // Each site group sets the application's current logical warehouse before its transfer
            // is created.
            foreach (var locLines in lines.GroupBy(t =>
            {
                return LocationHelper.ExtractSite(t.Location);
            }))
            {
                var warehouseCode = locLines.Key;
                var siteBin = "";
                JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse.LogicalWarehouse wlh = null;
                JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse.PhysicalWarehouse phy = null;
                // FindLocation fills the logical and physical warehouse and the site bin by
                // reference; only the logical warehouse is used below.
                FindLocation(warehouseCode, ref wlh, ref phy, ref siteBin);
                app.CurrentLogicalWarehouse = wlh;
                var stockTransfer = app.BusinessLogicFactory.CreateBusinessLogic<JiwaFinancials.Jiwa.JiwaStockTransfer.StockTransfer>();
                stockTransfers.Add(stockTransfer);
                stockTransfer.CreateNew();
                stockTransfer.TransferDate = app.SysDateTime;
                stockTransfer.Reference = reference;
                foreach (var locLine in locLines)
                {
                    // Loads the item by part number into the shared inventory object, whose
                    // InventoryID each transfer line reads.
                    inventory.Find(JiwaFinancials.Jiwa.JiwaApplication.IJiwaNavigable.ReadModes.Actual, "IN_Main.PartNo", locLine.ItemCode, "");
                    var bin = LocationHelper.ExtractBin(locLine.Location);
                    var sohList = GetInventory(locLine, inventory, wlh, bin);
                    // Quantity still to cover for this line.
                    decimal qty = (decimal)locLine.BaseQty;
                    foreach (var soh in sohList)
                    {
                        var alreadyAllocated = 0m;
                        if (allocatedQty.ContainsKey(soh.RecID))
                            alreadyAllocated = allocatedQty[soh.RecID];
                        // Takes the smaller of the needed quantity and what remains on the record
                        // after earlier allocations; with QuantityLeft 10, already allocated 7 and
                        // need 5, it allocates 3, leaving 2 for the next record.
                        var allocated = ((soh.QuantityLeft - alreadyAllocated) >= qty) ? qty : (soh.QuantityLeft - alreadyAllocated);
                        // A fully used record adds no transfer line.
                        if (allocated == 0)
                            continue;
                        JiwaFinancials.Jiwa.JiwaStockTransfer.Line line = new JiwaFinancials.Jiwa.JiwaStockTransfer.Line();
                        // Source and destination are the same item and the same stock record; only
                        // the bin locations differ.
                        line.FromInventory.ReadRecord(inventory.InventoryID);
                        line.ToInventory.ReadRecord(inventory.InventoryID);
                        line.FromInventory.PartNo = locLine.ItemCode;
                        line.ToInventory.PartNo = locLine.ItemCode;
                        // source part details
                        line.FromPartExpiryDate = app.SysDateTime;
                        line.ToPartExpiryDate = app.SysDateTime;
                        line.FromPartInventorySOHID = soh.RecID;
                        line.ToPartInventorySOHID = soh.RecID;
                        line.TransferQuantity = allocated;
                        line.FromPartOriginalQuantity = allocated;
                        line.FromPartBinLocation = LocationHelper.ExtractBin(locLine.Location);
                        // destination part details
                        line.ToPartBinLocation = LocationHelper.ExtractBin(locLine.DestinationLocation);
                        if (!String.IsNullOrWhiteSpace(locLine.SerialNo))
                        {
                            line.FromPartSerialNo = locLine.SerialNo;
                          
                        }
                        if (!String.IsNullOrWhiteSpace(locLine.BatchNo))
                        {
                            line.FromPartSerialNo = locLine.BatchNo;
                        }
                        // Without an expiry date, both sides keep the system date set above.
                        if (locLine.ExpiryDate != null)
                        {
                            line.FromPartExpiryDate = locLine.ExpiryDate.Value;
                        }
                        line.ToPartSerialNo = line.FromPartSerialNo;
                        line.ToPartExpiryDate = line.FromPartExpiryDate;
                   
                        // use transaction cost if this is to cover mutliple stockleves using the same total quantity
                        line.FromInventory.LCost = soh.LCostIn;
                        // Both sides carry the stock record's incoming cost.
                        line.FromInventory.LCostSpecified = true;
                        line.ToInventory.LCost = soh.LCostIn;
                        line.ToInventory.LCostSpecified = true;
                        stockTransfer.Lines.Add(line);

                        // Recorded at once, so a later line in this or another site group sees the
                        // reduced availability.
                        if (allocatedQty.ContainsKey(soh.RecID))
                            allocatedQty[soh.RecID] += allocated;
                        else
                            allocatedQty[soh.RecID] = allocated;
                        qty -= allocated;
                        if (qty <= 0)
                            break;
                    }
                    // With need 5 and records left holding 3 and 1, 1 stays outstanding and the
                    // message reports "Missing: 1".
                    if (qty > 0)
                        throw new Exception("Unable to allocate inventory. Not enough available inventory in the system. Missing: " + qty.ToString());
                }
            }

            // Save, reread by RecID and ActivateRecord run in that order for each transfer, one
            // site at a time.
            foreach (var stockTransfer in stockTransfers)
            {
                stockTransfer.Save();
                stockTransfer.Read(stockTransfer.RecID);
                stockTransfer.ActivateRecord();
            }
        }
    }
}
