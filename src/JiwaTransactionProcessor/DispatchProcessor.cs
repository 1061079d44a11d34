/*
 * Records picks against one sales order, found by its invoice number, and saves it. The order's
 * current history must be at a picking stage. Each order line is matched to the incoming line
 * transactions, and each transaction's quantity is spread over the stock-on-hand records that
 * GetInventory returns, adding one line detail per share. A dictionary keyed by stock-on-hand
 * record ID keeps the amounts taken during this call, so transactions drawing on the same record
 * cannot take more than it holds. The order moves to InvoiceCreated when no unpicked line still
 * has a backorder quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.BusinessLogic;
using JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse;
using JiwaFinancials.Jiwa.JiwaInventory;
using JiwaFinancials.Jiwa.JiwaSales.SalesOrder;

namespace JiwaTransactionProcessor
{
    class DispatchProcessor : BaseProcessor, IRequestProcessor
    {
        public void Process(string company, string user, string order, IList<DrateVex.LineTransaction> lines)
        {
            // Running total taken from each stock-on-hand record ID in this call; the new line
            // details are not yet saved, so each record's QuantityLeft has to be reduced by this
            // amount.
            Dictionary<string, decimal> soh_col = new Dictionary<string, decimal>();

            SalesOrder so_bl = app.BusinessLogicFactory.CreateBusinessLogic<SalesOrder>(null);

            Inventory in_bl = app.BusinessLogicFactory.CreateBusinessLogic<Inventory>(null);

            so_bl.Find(IJiwaNavigable.ReadModes.Normal, "SO_Main.InvoiceNo", order, "");

            // Only PickPrinted and PickCreated pass; a PickCreated history is moved on to
            // PickPrinted.
            if (so_bl.SalesOrderHistorys[so_bl.CurrentHistoryNo].Status != SalesOrder.SalesOrderHistoryStatuses.PickPrinted &&
                so_bl.SalesOrderHistorys[so_bl.CurrentHistoryNo].Status != SalesOrder.SalesOrderHistoryStatuses.PickCreated)
            {
                throw new Exception("Unable to update order " + order + " order status is not set for picking");
            }
            else if(so_bl.SalesOrderHistorys[so_bl.CurrentHistoryNo].Status == SalesOrder.SalesOrderHistoryStatuses.PickCreated)
            {
                so_bl.SalesOrderHistorys[so_bl.CurrentHistoryNo].Status = SalesOrder.SalesOrderHistoryStatuses.PickPrinted;
            }

            foreach (SalesOrderLine line in so_bl.SalesOrderLines)
            {
                // A transaction belongs to this line when both part number and line ID match;
                // lines without a match are left as they are and not marked picked.
                DrateVex.LineTransaction[] lts = lines.Where(l => l.ItemCode == line.PartNo && l.LineSysId == (line.LastSnapInvoiceLineID)).ToArray();

                if (lts.Length > 0)
                {
                    in_bl.Find(IJiwaNavigable.ReadModes.Normal, "IN_Main.PartNo", line.PartNo, "");

                    // The part's stock-on-hand collection is read here, before GetInventory uses
                    // it for this part.
                    in_bl.SOHCollection.Read(false, null);

                    foreach (DrateVex.LineTransaction lt in lts)
                    {
                        string bin = global::DrateVex.Model.LocationHelper.ExtractBin(lt.Location);

                        // Zero-quantity transactions add no detail and cannot trigger the
                        // shortfall error.
                        if(lt.BaseQty == 0)
                            continue;

                        List<SOH> inv_list = this.GetInventory(lt, in_bl, app.CurrentLogicalWarehouse, bin);

                        decimal to_be_picked = (decimal)lt.BaseQty;

                        foreach (SOH soh_obj in inv_list)
                        {
                            decimal already_picked = 0;

                            if (soh_col.ContainsKey(soh_obj.RecID))
                            {
                                already_picked = soh_col[soh_obj.RecID];
                            }

                            // Takes the smaller of what is still needed and what the record has
                            // left. Example: QuantityLeft 10, already taken 4, still needed 8; 6
                            // is below 8, so 6 is taken here and the other 2 come from later
                            // records.
                            decimal to_action = (soh_obj.QuantityLeft - already_picked >= to_be_picked ? to_be_picked : soh_obj.QuantityLeft - already_picked);

                            // A record already used up in this call gives zero and adds no detail.
                            if(to_action == 0)
                                continue;

                            LineDetail detail = new LineDetail();
                            detail.InsertFlag = true;
                            detail.BinLocation = soh_obj.BinLocation;
                            detail.IN_LogicalID = soh_obj.LogicalWarehouse.IN_LogicalID;
                            detail.SOHID = soh_obj.RecID;
                            detail.Quantity = to_action;
                            detail.ItemNo = line.ItemNo;
                            detail.DateIn = lt.PickDate;
                            detail.ExpiryDate = soh_obj.ExpiryDate;
                            detail.SerialNo = soh_obj.SerialNo;
                            detail.Cost = soh_obj.LCostIn;

                            line.LineDetails.Add(detail);

                            if (soh_col.ContainsKey(soh_obj.RecID))
                            {
                                soh_col[soh_obj.RecID] += to_action;
                            }
                            else
                            {
                                soh_col[soh_obj.RecID] = to_action;
                            }

                            to_be_picked -= to_action;

                            if (to_be_picked <= 0)
                                break;
                        }

                        // Throwing here stops the method before Save, so the details and status
                        // changes made so far are not saved.
                        if (to_be_picked > 0)
                        {
                            throw new Exception("Unable to allocate inventory. Not enough available inventory in the system. Missing: " + to_be_picked);
                        }
                    }

                    // Delivered is set to what the line's details hold, the quantity picked.
                    line.ReAdjustDelivered(line.LineDetails.Sum(d => d.Quantity), false);

                    line.Picked = true;
                }
            }

            {
                // Fails on the first unpicked line that still has a backorder quantity; lines
                // marked picked before this call count as picked.
                bool passed = true;

                foreach (SalesOrderLine line in so_bl.SalesOrderLines)
                {
                    if (line.Picked == false && line.QuantityBackOrdered > 0)
                    {
                        passed = false;
                        break;
                    }
                }

                if (passed)
                {
                    so_bl.SalesOrderHistorys[so_bl.CurrentHistoryNo].Status = SalesOrder.SalesOrderHistoryStatuses.InvoiceCreated;
                }

                // Runs whether or not the status was changed.
                so_bl.Save();
            }
        }
    }
}
