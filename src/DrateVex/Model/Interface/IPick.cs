/*
 * A pick record that can produce a copy of itself through Clone.
 */
namespace DrateVex.Model.Interface
{
    public interface IPick : IItemPick
    {
        IPick Clone();
    }
}
