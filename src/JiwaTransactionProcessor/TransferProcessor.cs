/*
 * Moves stock between bins within a site. Lines are grouped by the site of their source location,
 * and each group becomes one stock transfer in that site's warehouse, which is saved, re-read and
 * activated before the next group. For every line, quantity is taken from the item's on-hand
 * records in the source bin. Each allocated part becomes a transfer line to the bin of
 * DestinationLocation, with the same on-hand record, serial, expiry and cost on both sides.
 * qtyUsed is shared across all groups, so later lines see what earlier lines already took from
 * each record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;
using JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse;
using JiwaFinancials.Jiwa.JiwaInventory;
using JiwaFinancials.Jiwa.JiwaStockTransfer;

namespace JiwaTransactionProcessor
{
    internal class TransferProcessor : BaseProcessor, IRequestProcessor
    {
        public void Process(string company, string user, string reference, IList<DrateVex.LineTransaction> lines)
        {
            var qtyUsed = new Dictionary<string, decimal>();
                                       
            var inventory = app.BusinessLogicFactory.CreateBusinessLogic<Inventory>(null);
            
            var stktransfer = app.BusinessLogicFactory.CreateBusinessLogic<StockTransfer>(null);

            // Unlike the adjustment processor, this groups by site only, so one transfer can hold
            // lines for many items.
            foreach (var items in lines.GroupBy(t => global::DrateVex.Model.LocationHelper.ExtractSite(t.Location)))
            {
                string warehouseCode = items.Key;

                string siteBin = "";
         
                LogicalWarehouse lFromWarehouse = null;

                PhysicalWarehouse pFromWarehouse = null;

                // Resolves the site code to the logical warehouse that serves as both source and
                // destination.
                FindLocation(warehouseCode, ref lFromWarehouse, ref pFromWarehouse, ref siteBin);

                app.CurrentLogicalWarehouse = lFromWarehouse;

                stktransfer.CreateNew();

                stktransfer.TransferDate = app.SysDateTime;

                stktransfer.Reference = reference;

                foreach (var line in items)
                {
                    //populate inventory
                    inventory.Find(IJiwaNavigable.ReadModes.Actual, "IN_Main.PartNo", line.ItemCode, "");

                    // The source bin comes from Location; the destination bin is read from
                    // DestinationLocation further down.
                    string sourceBin = global::DrateVex.Model.LocationHelper.ExtractBin(line.Location);
                   
                    var records = GetInventory(line, inventory, lFromWarehouse, sourceBin);

                    // Allocation works as in the adjustment processor. With 4 left on a record, 1
                    // used and 5 required, the line takes 3 and the remaining 2 is sought from the
                    // next record.
                    var required = Convert.ToDecimal(line.BaseQty);

                    foreach (var record in records)
                    {

                        decimal used = 0;

                        if (qtyUsed.ContainsKey(record.RecID)) used = qtyUsed[record.RecID];

                        decimal allocation = (record.QuantityLeft - used) >= required ? required : (record.QuantityLeft - used);

                        if (allocation == 0) continue;

                        //create this line
                        var stkl = new Line();

                        // Both sides are the same item, so the line changes only the bin.
                        stkl.FromInventory.ReadRecord(inventory.InventoryID);

                        stkl.ToInventory.ReadRecord(inventory.InventoryID);
                       
                        stkl.FromInventory.PartNo = line.ItemCode;
                        stkl.ToInventory.PartNo = line.ItemCode;

                        // Expiry defaults to the system date and is replaced by the row's expiry
                        // when one is given; the To side copies the From side below.
                        stkl.FromPartExpiryDate = app.SysDateTime;
                       

                        stkl.ToPartExpiryDate = app.SysDateTime;


                        stkl.FromPartInventorySOHID = record.RecID;

                        stkl.TransferQuantity = allocation;

                        stkl.FromPartOriginalQuantity = allocation;
                        

                        stkl.FromPartBinLocation = global::DrateVex.Model.LocationHelper.ExtractBin(line.Location);

                        stkl.ToPartBinLocation = global::DrateVex.Model.LocationHelper.ExtractBin(line.DestinationLocation);


                        if (!String.IsNullOrWhiteSpace(line.SerialNo))
                        {
                            stkl.FromPartSerialNo = line.SerialNo;
                        }

                        if (!String.IsNullOrWhiteSpace(line.BatchNo))
                        {
                            // A non-blank BatchNo replaces SerialNo on the From side.
                            stkl.FromPartSerialNo = line.BatchNo;
                        }


                        if (line.ExpiryDate.HasValue)
                        {
                            stkl.FromPartExpiryDate = line.ExpiryDate.Value;
                        }



                        stkl.ToPartInventorySOHID = record.RecID;

                        // Copied only after the From fields are final, so both sides match.
                        stkl.ToPartSerialNo = stkl.FromPartSerialNo;

                        stkl.ToPartExpiryDate = stkl.FromPartExpiryDate;

                      
                        // Both sides use the cost of the chosen on-hand record.
                        stkl.FromInventory.LCost = record.LCostIn;

                        stkl.FromInventory.LCostSpecified = true;

                        stkl.ToInventory.LCost = record.LCostIn;

                        stkl.ToInventory.LCostSpecified = true;

                        stktransfer.Lines.Add(stkl);

                        if (qtyUsed.ContainsKey(record.RecID)) qtyUsed[record.RecID] += allocation;
                        else qtyUsed[record.RecID] = allocation;

                        required -= allocation;

                        if (required <= 0) break;
                    }

                    if (required > 0)
                    {
                        // Throwing here leaves this site's transfer unsaved; transfers for sites
                        // processed earlier are already saved and activated.
                        throw new Exception("Unable to allocate inventory. Not enough available inventory in the system. Missing: " + required.ToString());
                    }

                }

                //save 
                stktransfer.Save();

                stktransfer.Read(stktransfer.RecID);

                stktransfer.ActivateRecord();
            }                    

        }                
    }
}
