/*
 * Base for the request processors: it holds the Jiwa manager given to Initialise and turns a
 * location string into warehouse objects and matching stock-on-hand records. Initialise must run
 * before either FindLocation or GetInventory, because both read app. A location is expected as
 * "logical/physical:bin". LocationHelper splits off the bin at the first colon, and FindLocation
 * splits the rest at the slash.
 */
using DrateVex.Model;
using JiwaFinancials.Jiwa.JiwaApplication;
using JiwaFinancials.Jiwa.JiwaApplication.Inventory.Warehouse;
using JiwaFinancials.Jiwa.JiwaInventory;
using JiwaTransactionProcessor.DrateVex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JiwaTransactionProcessor
{
    internal class BaseProcessor
    {
        protected Manager app;        

        internal BaseProcessor()
        {            
        }

        public void Initialise(JiwaFinancials.Jiwa.JiwaApplication.Manager _app)
        {
            this.app = _app;
        }

        /// <summary>
        /// Example: "Main/North:A01" gives logWh "Main", phyWh "North" and bin "A01". A site with
        /// no '/' throws at warehouses[1]. First() throws when no physical or logical warehouse has
        /// the matching description.
        /// </summary>
        protected void FindLocation(string location, ref LogicalWarehouse lwh, ref PhysicalWarehouse pwh, ref string bin)
        {
            lwh = new LogicalWarehouse();
            var site = LocationHelper.ExtractSite(location);
            bin = LocationHelper.ExtractBin(location);
            var phyWh = "";
            var logWh = "";
            var warehouses = site.Split('/');            
            logWh = warehouses[0].Trim();
            phyWh = warehouses[1].Trim();

            pwh = app.PhysicalWarehouseCollection.Where(t => t.Description == phyWh).First();
            lwh = pwh.LogicalWarehouseCollection.Where(t => t.Description == logWh).First();
        }

        protected LogicalWarehouse FindLocation(string LogicalWarehouseID)
        {
            return app.PhysicalWarehouseCollection.FindLogicalWarehouse(LogicalWarehouseID);
        }

        /// <summary>
        /// Keeps the records in the given bin that match the line's serial or batch and its expiry
        /// and still have stock left. They are returned oldest DateIn first, so the earliest stock
        /// received comes first.
        /// </summary>
        protected List<SOH> GetInventory(LineTransaction line, Inventory invModule, LogicalWarehouse lwh, string bin)
        {
            var listSOH = new List<SOH>();

            invModule.SOHCollection.Read(true, lwh);

            foreach (SOH so in invModule.SOHCollection)
            {
                if (so.BinLocation.Description.Trim() != bin)
                    continue;

                if (invModule.UseSerialNo)
                {
                    // A batch number takes precedence over a serial number. When both are empty,
                    // the comparison is against "".
                    var SerialNo = string.IsNullOrEmpty(line.BatchNo) ? string.IsNullOrEmpty(line.SerialNo) ? "" : line.SerialNo.Trim() : line.BatchNo.Trim();                    
                    if (SerialNo != so.SerialNo.Trim())
                        continue;
                }

                if (invModule.UseExpiryDate)
                {
                    // A null expiry, or one whose date is DateTime.MinValue, matches a record with
                    // any expiry.
                    if (line.ExpiryDate.HasValue && line.ExpiryDate.Value.Date != DateTime.MinValue)
                    {
                        if (line.ExpiryDate.Value.Date != so.ExpiryDate.Date)
                            continue;
                    }
                }

                if (so.QuantityLeft > 0)
                    listSOH.Add(so);
            }

            return listSOH.OrderBy(t => t.DateIn).ToList();
        }
    }
}
