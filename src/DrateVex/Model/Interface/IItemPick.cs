/*
 * A single pick record: the inherited item, location, quantity and entry contracts plus order,
 * line, destination and carton fields.
 */
namespace DrateVex.Model.Interface
{
    public interface IItemPick : IInventory, IItemDetails, IItemLocation, IItemQuantity, IPickEntryDetails
    {
        int SysId { get; set; }

        string OrderSysId { get; set; }

        string LineSysId { get; set; }

        string DestinationLocation { get; set; }

        string Carton { get; set; }
    }
}
