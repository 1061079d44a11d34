/*
 * Applies counted quantities to an existing stock take that is not yet activated. Lines are
 * grouped by site and item. For each item, the matching stock take line is found, or added through
 * FindStock when it is missing. Its details in every bin named by the input are reset, and the
 * counts are then written back as QtyToAdd and QtyToDelete against stock on hand, while details in
 * bins not named keep their values. Save runs only once at the end, so an exception part way
 * through leaves this method's changes unsaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;
using JiwaFinancials.Jiwa.JiwaInventory;
using JiwaFinancials.Jiwa.JiwaStockTake;

namespace JiwaTransactionProcessor
{
    internal class StockTakeProcessor : BaseProcessor, IRequestProcessor
    {
        public void Process(string company, string user, string stocktake, IList<DrateVex.LineTransaction> lines)
        {
            var stktake = app.BusinessLogicFactory.CreateBusinessLogic<StockTake>(null);
            var inventory = app.BusinessLogicFactory.CreateBusinessLogic<Inventory>(null);

            stktake.Find(IJiwaNavigable.ReadModes.Actual, "IN_StocktakeMain.StockTakeNumber", stocktake, "");

            // An activated stock take is refused before anything is changed.
            if (stktake.Status == StockTake.StockTakeStatuses.Activated)
            {
                throw new Exception("Unable to update StockTake: " + stocktake + ".\n The StockTake is already activated");
            }

            // Every line uses the stock take's own warehouse; the site in each location only
            // serves to split the groups.
            app.CurrentLogicalWarehouse = FindLocation(stktake.LogicalWarehouseResidingIn.IN_LogicalID);

            foreach (var items in lines.GroupBy(t=>new { Warehouse = global::DrateVex.Model.LocationHelper.ExtractSite(t.Location), t.ItemCode}))
            {
                StockTakeLine line = null;

                inventory.Find(IJiwaNavigable.ReadModes.Actual, "IN_Main.PartNo", items.Key.ItemCode, "");

                //find existing stocktake line
                foreach (StockTakeLine l in stktake.StockTakeLines)
                {
                    // Part numbers are compared trimmed on both sides, and the first matching line
                    // is used.
                    if (l.PartNo.Trim() == items.Key.ItemCode.Trim())
                    {
                        line = l;
                        break;
                    }
                }

                //if doesn't exist we need to add.
                if (line == null)
                {
                    // Asks the stock take to add stock for this single part, narrowed to its own
                    // categories and classification. The search below must then find the new line,
                    // or the method throws.
                    stktake.FindStock(items.Key.ItemCode.Trim(),
                                      items.Key.ItemCode.Trim(),
                                      " ", "zzzzzz",
                                      inventory.Category1.Description,
                                      inventory.Category1.Description,
                                      inventory.Category2.Description,
                                      inventory.Category2.Description,
                                      inventory.Classification.Description,
                                      inventory.Classification.Description,
                                      true,
                                      10);

                    foreach (StockTakeLine l in stktake.StockTakeLines)
                    {
                        if (l.PartNo.Trim() == items.Key.ItemCode.Trim())
                        {
                            line = l;
                            break;
                        }
                    }

                }

                if (line == null )
                {
                    throw new Exception("Unable to find StockTake line:" + items.Key.ItemCode);
                }

              

                line.ChangeFlag = true;

                //update qtys

                var adjustments = items.GroupBy(t => new { t.ItemCode, t.Location, t.ExpiryDate, t.SerialNo, t.BatchNo });


                //group by bin locs
                var allNodes = new List<LineDetail>();

                var lodgedBins = from t in adjustments select global::DrateVex.Model.LocationHelper.ExtractBin(t.Key.Location);

                var uniqueBins = lodgedBins.Distinct();

                //reset the counted bins so their quantities can be set again
                foreach (LineDetail d in line.LineDetails)
                {
                    // Resetting to "delete everything on hand, add nothing" means a counted bin
                    // ends up holding only what the input lists. For example, a detail with QtySOH
                    // 7 that no input row matches ends with QtyToDelete 7.
                    if (uniqueBins.Contains(d.BinLocation.Description.Trim()))
                    {
                        d.QtyToAdd = 0;
                        d.QtyToDelete = d.QtySOH;
                    }

                    allNodes.Add(d);
                }


                //sort the nodes
                var orederdNodes = from t in allNodes orderby t.ExpiryDate descending select t;

                //update each
                foreach (var item in adjustments)
                {
                    LineDetail node = null;

                    var currentBin = global::DrateVex.Model.LocationHelper.ExtractBin(item.Key.Location).Trim();

                    // Rows with the same item, location, expiry, serial and batch are summed into
                    // one counted quantity.
                    decimal requiredQty = Convert.ToDecimal(item.Sum(t=>t.BaseQty));

                    // The batch number takes precedence; the serial number is used only when no
                    // batch is given.
                    string serialNumber = String.IsNullOrEmpty(item.Key.BatchNo)? "" : item.Key.BatchNo.Trim();

                
                    if (String.IsNullOrEmpty(serialNumber) && !String.IsNullOrEmpty(item.Key.SerialNo)) serialNumber = item.Key.SerialNo.Trim();

                    // Walks the details in the current bin, latest expiry first, and skips those
                    // whose serial or expiry differ when the item tracks them. A detail too small
                    // for the remaining count is kept whole and its stock is subtracted from the
                    // count. For example, with details of 3 then 5 and a count of 6, the first
                    // keeps 3, the count drops to 3, and the second is chosen.
                    foreach (var onhand in orederdNodes)
                    {
                        if (onhand.BinLocation.Description.Trim() != currentBin ) continue;

                        if (inventory.UseSerialNo)
                        {
                            if (onhand.SerialNumber.Trim() != serialNumber) continue;
                        }

                        if (inventory.UseExpiryDate)
                        {
                            if (item.Key.ExpiryDate != onhand.ExpiryDate) continue;
                        }

                        if (onhand.QtySOH >= requiredQty)
                        {
                            node = onhand;

                            break;
                        }

                        node = onhand;

                        node.QtyToDelete = 0;

                        requiredQty = requiredQty - node.QtySOH;

                        node = null;
                    }


                    //nothing found we need to add
                    if (node == null)
                    {
                        // When no detail can take the remainder, a new one is added in the current
                        // bin. It is dated to the system date unless the item tracks expiry and
                        // the row has one, and is costed at standard or last cost as the line
                        // specifies.
                        node = new LineDetail() { ExpiryDate = app.SysDateTime, SerialNumber = serialNumber };

                        node.BinLocation.ReadRecordFromDescription(app.CurrentLogicalWarehouse, currentBin);

                        if (inventory.UseExpiryDate && item.Key.ExpiryDate.HasValue)
                        {
                            node.ExpiryDate = item.Key.ExpiryDate.Value;
                        }

                        node.UnitCost = line.UseStandardCost ? line.StandardCost : line.LastCost;

                        line.LineDetails.Add(node);
                    }

                    // Sets the difference from stock on hand: QtySOH 5 with a count of 3 gives add
                    // 0 and delete 2, while a count of 8 gives add 3 and delete 0.
                    node.QtyToAdd = requiredQty > node.QtySOH ? requiredQty - node.QtySOH : 0;

                    node.QtyToDelete = requiredQty < node.QtySOH ? node.QtySOH - requiredQty : 0;

                }

            
            }

            //save 
            stktake.Save();

        }                
    }
}
