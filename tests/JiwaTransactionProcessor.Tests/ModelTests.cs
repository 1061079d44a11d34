/*
 * Tests how location strings of the form site:bin are split, rebuilt and compared, and how a
 * captured line transaction prints and copies itself. Both tests build their values in memory and
 * use no company file.
 */
using System;
using DrateVex.Model;
using JiwaTransactionProcessor.DrateVex;
using Xunit;

namespace JiwaTransactionProcessor.Tests
{
    public class ModelTests
    {
        [Fact]
        public void LocationHelperSplitsBuildsAndComparesWarehouses()
        {
            var line = new LineTransaction { Location = "Stores/Main:A1" };
            Assert.Equal("Stores/Main", line.GetSite());
            Assert.Equal("A1", line.GetBin());
            // Only the first colon splits, so "Stores/Main:A:1" gives site "Stores/Main" and bin
            // "A:1".
            Assert.Equal("Stores/Main", LocationHelper.ExtractSite("Stores/Main:A:1"));
            Assert.Equal("A:1", LocationHelper.ExtractBin("Stores/Main:A:1"));
            // With no colon, the whole string is the site and the bin is empty.
            Assert.Equal("Stores/Main", LocationHelper.ExtractSite("Stores/Main"));
            Assert.Equal("", LocationHelper.ExtractBin("Stores/Main"));
            Assert.Equal("Stores/Main:B2", LocationHelper.MakeLocation("Stores/Main", "B2"));

            Assert.True(line.IsSameWarehouse("Stores/Main:B2"));
            Assert.True(line.IsSameWarehouse("Stores/Main"));
            // Sites are compared whole, so "Stores/Mains" does not match "Stores/Main" even though
            // it starts with it.
            Assert.False(line.IsSameWarehouse("Stores/Mains:A1"));
            Assert.False(line.IsSameWarehouse("Stores/Back:A1"));
            Assert.True(new LineTransaction { Location = "Stores/Main" }.IsSameWarehouse("Stores/Main"));
            Assert.False(new LineTransaction { Location = "Stores/Main" }.IsSameWarehouse("Stores/Back"));
        }

        [Fact]
        public void LineTransactionSummarisesWhatWasCapturedAndClonesApart()
        {
            var line = new LineTransaction { SysId = 4, ItemCode = "2001", Location = "Stores/Main:A1", BaseQty = 0, BatchNo = "B1", Operator = "" };
            // The expected text is id, item, location, qty, batch and created, comma-separated
            // with no space after each comma. Created is the unset default DateTime.
            Assert.Equal("id: 4,item: 2001,location: Stores/Main:A1,qty: 0,batch: B1,created: " + default(DateTime), line.ToString());

            // Changing the copy's batch must leave the original's "B1", so Clone has to give a
            // separate object.
            var copy = (LineTransaction)line.Clone();
            copy.BatchNo = "B2";
            Assert.Equal("B1", line.BatchNo);
            Assert.Equal(line.ItemCode, copy.ItemCode);
        }
    }
}
