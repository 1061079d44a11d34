/*
 * Defines the item-level contracts of the picking model: item data with on-hand quantity and
 * average cost, tracking details such as serial, batch and expiry, a location, a quantity in a
 * unit, and a location that reports a priority.
 */
using System;

namespace DrateVex.Model.Interface
{
    public interface IItem{
        string ItemCode { get ; set; }
        string Description { get; set; }
        string Unit { get; set; }
        string BarCode { get; set; }
        string Category { get; set; }
        double OnHandQty { get; set; }
        double AverageCost { get; set; }

        /// <summary>
        /// Takes an ItemTracking flags value, so a caller can test a single tracking bit or several
        /// combined.
        /// </summary>
        bool IsTrackedBy (ItemTracking i);
    }


    public interface IItemDetails{
        string ItemCode{ get; set; }
        string SerialNo{ get; set; }
        string Colour{ get; set; }
        string Grade{ get; set; }
        string Size{ get; set; }
        string RevisionNo { get; set; }
        string BatchNo{ get; set; }
        DateTime? ExpiryDate { get; set; }
    }

    public interface IItemLocation{
        string Location { get; set; }
    }

    public interface IItemQuantity{
        double BaseQty { get; set; }
        string Unit { get; set; }
    }

    public interface ILocationDetails : IItemLocation{
        int GetPriority ();
    }
}
