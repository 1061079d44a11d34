/*
 * Lists the available menu actions and gives display text for each.
 */
namespace DrateVex.Model.Interface
{
    public interface IMenuActions{
        MenuAction[] GetMenuActions();
        string GetMenuActionText (MenuAction index);
    }
}
