namespace DrateVex.Model.Interface
{
    /// <summary>
    /// Names the inventory item a record is about.
    /// </summary>
    public interface IInventory
    {
        string ItemCode { get; set; }
    }
}
