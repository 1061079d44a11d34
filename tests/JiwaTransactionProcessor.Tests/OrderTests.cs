/*
 * Exercises the Dispatch, Receive and StockTake requests against a demo company and checks the
 * records it saves. Each test builds a fresh DemoCompany, sometimes editing its seed data in the
 * constructor's callback. It then sends scan lines through Request and reads the outcome from
 * Saved. An empty reply means success; any other reply is the error text, and the refusal tests
 * also check that nothing was saved or changed. The expected quantities follow the seeded lots;
 * for example, item 1001 holds 5 in SOH1 and 4 in SOH2 at bin A1.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static JiwaTransactionProcessor.Tests.DemoCompany;

namespace JiwaTransactionProcessor.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// Single throws unless exactly one sales order was saved, so every caller also asserts
        /// that count.
        /// </summary>
        private static JToken Order(DemoCompany company)
        {
            return company.Saved["SalesOrders"].Single();
        }

        [Fact]
        public void DispatchPicksFifoAndInvoicesAFullyPickedOrder()
        {
            var company = new DemoCompany();
            // Six of item 1001 is more than the oldest lot holds, so the pick spans two lots: all
            // 5 from SOH1 and the remaining 1 from SOH2.
            Assert.Equal("", company.Request("Dispatch", "100001",
                Line("1001", "Stores/Main:A1", 6, lineSysId: "L1"),
                Line("2001", "Stores/Main:A1", 2, lineSysId: "L2", batch: "B1")));

            var order = Order(company);
            // Every line is fully picked, so the order moves on to invoicing, and the newest
            // history entry carries that status.
            Assert.Equal("InvoiceCreated", (string)order["SalesOrderHistorys"].Last()["Status"]);
            var lines = order["SalesOrderLines"];
            Assert.All(lines, t =>
            {
                Assert.True((bool)t["Picked"]);
                Assert.Equal((decimal)t["QuantityOrdered"], (decimal)t["QuantityDelivered"]);
                Assert.Equal(0m, (decimal)t["QuantityBackOrdered"]);
            });
            // The details appear in draw order, oldest lot first.
            Assert.Equal(new[] { "SOH1x5", "SOH2x1" }, lines[0]["LineDetails"].Select(t => (string)t["SOHID"] + "x" + (decimal)t["Quantity"]));
            // The batch-tracked item 2001 with batch B1 must draw from the lot carrying that
            // serial number, SOH5, and the detail records that lot's bin and logical warehouse.
            var batch = lines[1]["LineDetails"].Single();
            Assert.Equal("SOH5", (string)batch["SOHID"]);
            Assert.Equal("B1", (string)batch["SerialNo"]);
            Assert.Equal("A1", (string)batch["BinLocation"]["Description"]);
            Assert.Equal("LW01", (string)batch["IN_LogicalID"]);
        }

        [Fact]
        public void DispatchOfPickCreatedOrderWithBackOrderLeftStaysInPicking()
        {
            // Seeds the order as PickCreated; line L2 is never scanned, so a back order is left.
            var company = new DemoCompany(c => c["SalesOrders"][0]["SalesOrderHistorys"][0]["Status"] = "PickCreated");
            Assert.Equal("", company.Request("Dispatch", "100001", Line("1001", "Stores/Main:A2", 6, lineSysId: "L1")));

            var order = Order(company);
            // With a line still unpicked, the order is not invoiced and only advances to
            // PickPrinted.
            Assert.Equal("PickPrinted", (string)order["SalesOrderHistorys"].Last()["Status"]);
            Assert.True((bool)order["SalesOrderLines"][0]["Picked"]);
            Assert.False((bool)order["SalesOrderLines"][1]["Picked"]);
        }

        [Fact]
        public void DispatchDeliversWhatItsScansPickedPastAnEmptyScan()
        {
            var company = new DemoCompany();
            // The first scan for L1 has quantity 0; it must add no detail and must not stop the
            // later scan of 4 from being booked.
            Assert.Equal("", company.Request("Dispatch", "100001",
                Line("1001", "Stores/Main:A1", 0, lineSysId: "L1"),
                Line("1001", "Stores/Main:A1", 4, lineSysId: "L1")));

            var line = Order(company)["SalesOrderLines"][0];
            Assert.Equal(new[] { "SOH1x4" }, line["LineDetails"].Select(t => (string)t["SOHID"] + "x" + (decimal)t["Quantity"]));
            // Ordered 6 and delivered 4, so 6 - 4 = 2 stays on back order.
            Assert.Equal(4m, (decimal)line["QuantityDelivered"]);
            Assert.Equal(2m, (decimal)line["QuantityBackOrdered"]);
        }

        [Fact]
        public void DispatchRefusesOrdersNotInPickingAndShortStock()
        {
            // An order whose status is Entered is not in picking, so it is refused and its status
            // is left as it was.
            var entered = new DemoCompany(c => c["SalesOrders"][0]["SalesOrderHistorys"][0]["Status"] = "Entered");
            Assert.Equal("Unable to update order 100001 order status is not set for picking",
                entered.Request("Dispatch", "100001", Line("1001", "Stores/Main:A1", 6, lineSysId: "L1")));
            Assert.Equal("Entered", (string)Order(entered)["SalesOrderHistorys"].Last()["Status"]);

            var company = new DemoCompany();
            // Takes a snapshot of the order's JSON so the failed dispatch can be shown to leave it
            // unchanged.
            var before = Order(company).ToString();
            // Bin B2 holds none of item 1001, so the whole requested 1 is reported missing.
            Assert.Equal("Unable to allocate inventory. Not enough available inventory in the system. Missing: 1",
                company.Request("Dispatch", "100001", Line("1001", "Stores/Main:B2", 1, lineSysId: "L1")));
            Assert.Equal(before, Order(company).ToString());

            // A dispatch for an unknown order number fails on the lookup before any stock is
            // drawn.
            Assert.Equal("SalesOrder 999 not found.", company.Request("Dispatch", "999"));
        }

        [Fact]
        public void ReceiveBooksEachScanAsADetailOfItsOrderLine()
        {
            var company = new DemoCompany();
            // Two scans against the same purchase order line POL1, in different bins and batches,
            // must merge into one receival line.
            Assert.Equal("", company.Request("Receive", "PO1001",
                Line("2001", "Stores/Main:A1", 2, lineSysId: "POL1", batch: "B1", expiry: new DateTime(2028, 1, 31)),
                Line("2001", "Stores/Main:A2", 3, lineSysId: "POL1", batch: "B2", expiry: new DateTime(2028, 2, 29))));

            var receival = company.Saved["Receivals"].Single();
            Assert.True((bool)receival["Activated"]);
            Assert.Equal("CR01", (string)receival["CreditorID"]);
            var line = receival["Lines"].Single(t => (string)t["OrderLineID"] == "POL1");
            // 2 + 3 = 5, the sum of both scans.
            Assert.Equal(5m, (decimal)line["Quantity"]);
            // Each scan keeps its own detail with batch, bin, quantity and expiry, in scan order.
            Assert.Equal(new[] { "B1 A1 2 2028-01-31", "B2 A2 3 2028-02-29" }, line["LineDetails"].Select(t =>
                (string)t["SerialNo"] + " " + (string)t["BinLocation"] + " " + (decimal)t["Quantity"] + " " + ((DateTime)t["ExpiryDate"]).ToString("yyyy-MM-dd")));
        }

        [Fact]
        public void ReceiveRefusesClosedOrdersAndUnknownLines()
        {
            // Seeds the purchase order as closed, so the receive is refused.
            var closed = new DemoCompany(c => c["PurchaseOrders"][0]["OrderStatus"] = "stClosed");
            Assert.Equal("Unable to update order: PO1001.\n The order is already closed",
                closed.Request("Receive", "PO1001", Line("2001", "Stores/Main:A1", 2, lineSysId: "POL1", batch: "B1")));

            var company = new DemoCompany();
            // The error names the scan's item code rather than the unmatched line id POL9, and no
            // receival is saved.
            Assert.Equal("Unable to find purchase order line:2001",
                company.Request("Receive", "PO1001", Line("2001", "Stores/Main:A1", 2, lineSysId: "POL9", batch: "B1")));
            Assert.Empty(company.Saved["Receivals"]);
        }

        [Fact]
        public void StockTakeSetsCountsAndAddsMissingItemsAndBins()
        {
            var company = new DemoCompany();
            // The counts are A1 8, A2 12 and B2 3 for item 1001, plus 5 of batch B2 at A2 for item
            // 2001.
            Assert.Equal("", company.Request("StockTake", "ST0001",
                Line("1001", "Stores/Main:A1", 8),
                Line("1001", "Stores/Main:A2", 12),
                Line("1001", "Stores/Main:B2", 3),
                Line("2001", "Stores/Main:A2", 5, batch: "B2", expiry: new DateTime(2027, 9, 30))));

            var lines = company.Saved["StockTakes"].Single()["StockTakeLines"];
            Assert.All(lines, t => Assert.True((bool)t["ChangeFlag"]));
            // Renders each detail as bin, on-hand quantity, amount to add and amount to delete.
            Func<JToken, string[]> counts = line => line["LineDetails"].Select(t =>
                (string)t["BinLocation"]["Description"] + " " + (decimal)t["QtySOH"] + " +" + (decimal)t["QtyToAdd"] + " -" + (decimal)t["QtyToDelete"]).ToArray();
            // A1 held 5 + 4 = 9 and was counted at 8, so 1 is deleted from the second lot. A2 held
            // 10 and was counted at 12, so a new detail with on-hand 0 adds 2. B2 held nothing and
            // gains a detail adding 3.
            Assert.Equal(new[] { "A1 5 +0 -0", "A1 4 +0 -1", "A2 10 +0 -0", "A2 0 +2 -0", "B2 0 +3 -0" }, counts(lines[0]));

            // 2001 was not on the stock take: FindStock adds it with its lots in the warehouse.
            Assert.Equal("2001", (string)lines[1]["PartNo"]);
            // Only A2 was counted for 2001: its lot of 8 against a count of 5 loses 3, while the
            // A1 lots keep their quantities.
            Assert.Equal(new[] { "A1 3 +0 -0", "A1 6 +0 -0", "A2 8 +0 -3" }, counts(lines[1]));
        }

        [Fact]
        public void StockTakeRefusesAnActivatedStockTake()
        {
            // Seeds the stock take as already activated, so the request is refused.
            var company = new DemoCompany(c => c["StockTakes"][0]["Status"] = "Activated");
            Assert.Equal("Unable to update StockTake: ST0001.\n The StockTake is already activated",
                company.Request("StockTake", "ST0001", Line("1001", "Stores/Main:A1", 8)));
        }
    }
}
