/*
 * Turns incoming line transactions into activated stock transfers that adjust stock against the
 * part "External". Lines are grouped by site and item code, and each group gets its own transfer
 * in that site's warehouse. Negative quantities become lines moving stock out of the item's
 * on-hand records into "External", and positive quantities become lines moving stock from
 * "External" into the item. The qtyUsed map lives across all groups, so later lines see what
 * earlier lines already took from each on-hand record. Each group's transfer is saved, re-read and
 * activated before the next group starts.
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
    internal class StockAdjustProcessor : BaseProcessor, IRequestProcessor
    {
        public void Process(string company, string user, string reference, IList<DrateVex.LineTransaction> lines)
        {
            // Keyed by on-hand record ID, it holds the quantity already assigned to lines in this
            // call. For example, taking 2 from a record with 5 left leaves 3 for later lines.
            var qtyUsed = new Dictionary<string, decimal>();
                                       
            var inventory = app.BusinessLogicFactory.CreateBusinessLogic<Inventory>(null);
            
            var stktransfer = app.BusinessLogicFactory.CreateBusinessLogic<StockTransfer>(null);

            // The site is whatever LocationHelper.ExtractSite returns for Location. Bins are read
            // per line later, so one group can span several bins.
            foreach (var items in lines.GroupBy(t => new { Warehouse = global::DrateVex.Model.LocationHelper.ExtractSite(t.Location), t.ItemCode}))
            {
                string warehouseCode = items.Key.Warehouse;

                string siteBin = "";
         
                LogicalWarehouse lFromWarehouse = null;

                PhysicalWarehouse pFromWarehouse = null;

                // Resolves the site code to the logical warehouse that the transfer and the
                // on-hand lookups below use.
                FindLocation(warehouseCode, ref lFromWarehouse, ref pFromWarehouse, ref siteBin);
                

                app.CurrentLogicalWarehouse = lFromWarehouse;

                stktransfer.CreateNew();


                stktransfer.TransferDate = app.SysDateTime;

                stktransfer.Reference = reference;

                //populate inventory
                inventory.Find(IJiwaNavigable.ReadModes.Actual, "IN_Main.PartNo", items.Key.ItemCode,"");

                // Loads this item's stock on hand for the warehouse before on-hand records are
                // chosen below.
                inventory.SOHCollection.Read(true, lFromWarehouse);


                foreach (var line in items)
                {
                    // A negative quantity is a write-off; zero and positive quantities are treated
                    // as receipts.
                    if (line.BaseQty<0)
                    {
                        var records = GetInventory(line, inventory, app.CurrentLogicalWarehouse, global::DrateVex.Model.LocationHelper.ExtractBin(line.Location));

                        var required = Math.Abs(Convert.ToDecimal(line.BaseQty));

                        foreach (var record in records)
                        {


                            decimal used = 0;

                            if (qtyUsed.ContainsKey(record.RecID)) used = qtyUsed[record.RecID];

                            // Takes the smaller of what the record still has and what is still
                            // needed. With QuantityLeft 5, used 2 and required 4, the line gets 3
                            // and the remaining 1 is sought in the next record.
                            decimal allocation = (record.QuantityLeft - used) >= required ? required : (record.QuantityLeft - used);

                            // A record already fully used by earlier lines adds no transfer line.
                            if (allocation == 0) continue;

                            var stkl = new Line();

                            // Stock leaves the real item for "External", so the write-off consumes
                            // the chosen on-hand record at that record's cost.
                            stkl.ToInventory.PartNo = "External";

                            stkl.FromInventory.ReadRecordFromPartNo(line.ItemCode);

                            stkl.FromInventory.LCost = record.LCostIn;

                            stkl.FromInventory.LCostSpecified = true;

                            stkl.FromPartInventorySOHID = record.RecID;


                            stkl.TransferQuantity = allocation;


                            stkl.FromPartOriginalQuantity = record.QuantityLeft;

                            stkl.ToPartExpiryDate = app.SysDateTime;

                            if (!String.IsNullOrWhiteSpace(line.SerialNo))
                            {
                                stkl.FromPartSerialNo = line.SerialNo;
                            }

                            if (!String.IsNullOrWhiteSpace(line.BatchNo))
                            {
                                // When both are given, BatchNo replaces SerialNo, because both go
                                // into the same serial field.
                                stkl.FromPartSerialNo = line.BatchNo;
                            }


                            if (line.ExpiryDate.HasValue)
                            {
                                stkl.FromPartExpiryDate = line.ExpiryDate.Value;
                            }

                            stkl.FromPartBinLocation = global::DrateVex.Model.LocationHelper.ExtractBin(line.Location);

                            stktransfer.Lines.Add(stkl);

                            // Recording the allocation makes later lines, in this group or later
                            // ones, see the reduced balance.
                            if (qtyUsed.ContainsKey(record.RecID)) qtyUsed[record.RecID] += allocation;
                            else qtyUsed[record.RecID] = allocation;

                            required -= allocation;

                            if (required <= 0) break;
                        }

                        if (required > 0)
                        {
                            // Only this group's unsaved transfer is discarded; transfers for
                            // groups processed earlier are already saved and activated.
                            stktransfer.Delete();

                            throw new Exception(string.Format("Unable to write off inventory from the system missing QoH: {0} for product {1}.\nOperation canceled.", required, line.ItemCode));
                        }
                    }

                    else
                    {
                        var stkl = new Line();

                        // Receipts come from "External" into the looked-up item, so no on-hand
                        // record is chosen for them.
                        stkl.FromInventory.PartNo = "External";

                        stkl.ToInventory.ReadRecord(inventory.InventoryID);

                        stkl.TransferQuantity = Convert.ToDecimal(line.BaseQty);

                        stkl.ToPartExpiryDate = app.SysDateTime;
   

                        if (!String.IsNullOrWhiteSpace(line.SerialNo))
                        {
                            stkl.ToPartSerialNo = line.SerialNo;
                        }

                        if (!String.IsNullOrWhiteSpace(line.BatchNo))
                        {
                            stkl.ToPartSerialNo = line.BatchNo;
                        }

                        if (line.ExpiryDate.HasValue)
                        {
                            stkl.ToPartExpiryDate = line.ExpiryDate.Value;
                        }

                        stkl.ToPartBinLocation = global::DrateVex.Model.LocationHelper.ExtractBin(line.Location);

                        stktransfer.Lines.Add(stkl);
                    }
                }

                //save 
                stktransfer.Save();

                // Re-reading by RecID loads the saved transfer so that it can then be activated.
                stktransfer.Read(stktransfer.RecID);

                stktransfer.ActivateRecord();


            }                                      

        }                
    }
}
