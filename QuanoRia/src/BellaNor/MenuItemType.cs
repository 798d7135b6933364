/*
 * Kinds of menu entries, from buttons and toggles to list boxes; MainItem is -1, below all others.
 */
namespace BellaNor
{
    public enum MenuItemType
    {
        MainItem = -1,
        Button = 0,
        Bool = 1,
        Slider = 2,
        TextboxText = 3,
        TextboxNumber = 4,
        Seperator = 5,
        Label = 6,
        RadioListbox = 7,
        CheckListbox = 8
    }
}
