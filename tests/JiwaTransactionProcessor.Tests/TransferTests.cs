/*
 * Exercises the Transfer, PutAway and StockAdjust requests, each of which must save stock
 * transfers on the demo company. Stock is drawn lot by lot, oldest first. When a line cannot be
 * covered, the request fails with the missing quantity and saves nothing. Where a case needs extra
 * warehouses or lots, the test seeds them through the DemoCompany callback.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static JiwaTransactionProcessor.Tests.DemoCompany;

namespace JiwaTransactionProcessor.Tests
{
    public class TransferTests
    {
        /// <summary>
        /// Renders each transfer line as source lot id times quantity, in line order, so draws
        /// across lots compare as one array.
        /// </summary>
        private static string[] Drawn(JToken transfer)
        {
            return transfer["Lines"].Select(t => (string)t["FromPartInventorySOHID"] + "x" + (decimal)t["TransferQuantity"]).ToArray();
        }

        [Fact]
        public void TransferMovesOldestLotsFirstToTheDestinationBin()
        {
            var company = new DemoCompany();
            // Moving 7 of item 1001 from A1 to B2 takes all 5 from SOH1 and the remaining 2 from
            // SOH2.
            Assert.Equal("", company.Request("Transfer", "T1", Line("1001", "Stores/Main:A1", 7, "Stores/Main:B2")));

            var transfer = company.Saved["StockTransfers"].Single();
            Assert.True((bool)transfer["Activated"]);
            Assert.Equal("T1", (string)transfer["Reference"]);
            Assert.Equal(new[] { "SOH1x5", "SOH2x2" }, Drawn(transfer));
            Assert.All(transfer["Lines"], t =>
            {
                Assert.Equal("A1", (string)t["FromPartBinLocation"]);
                Assert.Equal("B2", (string)t["ToPartBinLocation"]);
                Assert.Equal("1001", (string)t["ToInventory"]["PartNo"]);
            });
            // Each line carries the cost of its own source lot, so the two lots show different
            // costs.
            Assert.Equal(new[] { 2.3m, 2.5m }, transfer["Lines"].Select(t => (decimal)t["FromInventory"]["LCost"]));
        }

        [Fact]
        public void TransferShortageSavesNothing()
        {
            var company = new DemoCompany();
            // A1 holds 5 + 4 = 9 of item 1001, so asking for 12 leaves 3 missing and no transfer
            // is saved.
            Assert.Equal("Unable to allocate inventory. Not enough available inventory in the system. Missing: 3",
                company.Request("Transfer", "T1", Line("1001", "Stores/Main:A1", 12, "Stores/Main:B2")));
            Assert.Empty(company.Saved["StockTransfers"]);
        }

        [Fact]
        public void LinesOnTheSameLotNeverTakeMoreThanItHas()
        {
            var company = new DemoCompany();
            // Both lines draw on the same lots, so the second must see what the first already
            // took.
            Assert.Equal("", company.Request("Transfer", "T1",
                Line("1001", "Stores/Main:A1", 4, "Stores/Main:B2"),
                Line("1001", "Stores/Main:A1", 4, "Stores/Main:A2")));
            // The first line takes 4 of SOH1's 5; the second gets SOH1's last 1 and 3 more from
            // SOH2.
            Assert.Equal(new[] { "SOH1x4", "SOH1x1", "SOH2x3" }, Drawn(company.Saved["StockTransfers"].Single()));
        }

        [Fact]
        public void TrackedItemDrawsOnlyTheLotOfItsBatchAndExpiry()
        {
            var company = new DemoCompany();
            // For a tracked item, a lot qualifies only when both batch and expiry match, and the
            // destination carries both forward.
            Assert.Equal("", company.Request("Transfer", "T1",
                Line("2001", "Stores/Main:A1", 4, "Stores/Main:B2", batch: "B1", expiry: new DateTime(2027, 6, 30))));
            var line = company.Saved["StockTransfers"].Single()["Lines"].Single();
            Assert.Equal("SOH5", (string)line["FromPartInventorySOHID"]);
            Assert.Equal("B1", (string)line["ToPartSerialNo"]);
            Assert.Equal(new DateTime(2027, 6, 30), (DateTime)line["ToPartExpiryDate"]);

            // The batch's lot has another expiry, so nothing can be drawn.
            Assert.EndsWith("Missing: 1", company.Request("Transfer", "T2",
                Line("2001", "Stores/Main:A1", 1, "Stores/Main:B2", batch: "B1", expiry: new DateTime(2027, 9, 30))));
        }

        [Fact]
        public void PutAwayMovesStockFromBinToBin()
        {
            var company = new DemoCompany();
            // PutAway draws from the lot in A2 and saves an activated transfer to B2.
            Assert.Equal("", company.Request("PutAway", "P1", Line("1001", "Stores/Main:A2", 3, "Stores/Main:B2")));
            var transfer = company.Saved["StockTransfers"].Single();
            Assert.True((bool)transfer["Activated"]);
            Assert.Equal(new[] { "SOH3x3" }, Drawn(transfer));
            Assert.Equal("B2", (string)transfer["Lines"].Single()["ToPartBinLocation"]);

            // A2 holds 10, so asking for 11 is short by 1, and the failed request adds no second
            // transfer.
            Assert.EndsWith("Missing: 1", company.Request("PutAway", "P2", Line("1001", "Stores/Main:A2", 11, "Stores/Main:B2")));
            Assert.Single(company.Saved["StockTransfers"]);
        }

        [Fact]
        public void PutAwaySavesOneTransferForEachSite()
        {
            // Adds a second logical warehouse, Returns, with bins R1 and R2, and a lot SOH7
            // holding 2 of item 1001 at R1.
            var company = new DemoCompany(c =>
            {
                ((JArray)c["PhysicalWarehouses"][0]["LogicalWarehouseCollection"]).Add(JObject.Parse("{'IN_LogicalID':'LW02','Description':'Returns','BinLocations':['R1','R2']}"));
                ((JArray)c["SOH"]).Add(JObject.Parse("{'RecID':'SOH7','InventoryID':'INV1001','LogicalWarehouse':{'IN_LogicalID':'LW02'},'BinLocation':{'Description':'R1'},'SerialNo':'','QuantityLeft':2}"));
            });
            Assert.Equal("", company.Request("PutAway", "P1",
                Line("1001", "Stores/Main:A2", 3, "Stores/Main:B2"),
                Line("1001", "Returns/Main:R1", 2, "Returns/Main:R2")));
            var transfers = company.Saved["StockTransfers"];
            // Each scan draws from its own warehouse; the lots are compared in order across all
            // saved transfers.
            Assert.Equal(new[] { "SOH3x3", "SOH7x2" }, transfers.SelectMany(Drawn));
            Assert.All(transfers, t => Assert.True((bool)t["Activated"]));
        }

        [Fact]
        public void StockAdjustBringsInAndWritesOffThroughExternal()
        {
            var company = new DemoCompany();
            // A positive quantity brings stock in and a negative one writes it off, both on one
            // transfer.
            Assert.Equal("", company.Request("StockAdjust", "A1",
                Line("1001", "Stores/Main:A1", 3),
                Line("1001", "Stores/Main:A1", -6)));
            var lines = company.Saved["StockTransfers"].Single()["Lines"].ToArray();

            // Incoming stock comes from the External item into bin A1.
            Assert.Equal("External", (string)lines[0]["FromInventory"]["PartNo"]);
            Assert.Equal("1001", (string)lines[0]["ToInventory"]["PartNo"]);
            Assert.Equal("A1", (string)lines[0]["ToPartBinLocation"]);
            Assert.Equal(3m, (decimal)lines[0]["TransferQuantity"]);

            // The write-off of 6 takes 5 from SOH1 and 1 from SOH2, and each line goes out to
            // External.
            Assert.Equal(new[] { "SOH1x5", "SOH2x1" }, lines.Skip(1).Select(t => (string)t["FromPartInventorySOHID"] + "x" + (decimal)t["TransferQuantity"]));
            Assert.All(lines.Skip(1), t => Assert.Equal("External", (string)t["ToInventory"]["PartNo"]));
        }

        [Fact]
        public void StockAdjustShortageDeletesTheTransfer()
        {
            var company = new DemoCompany();
            // Writing off 12 from the 9 held in A1 fails with 3 missing, and no transfer is kept
            // for it.
            Assert.Equal("Unable to write off inventory from the system missing QoH: 3 for product 1001.\nOperation canceled.",
                company.Request("StockAdjust", "A1", Line("1001", "Stores/Main:A1", -12)));
            Assert.Empty(company.Saved["StockTransfers"]);
        }
    }
}
