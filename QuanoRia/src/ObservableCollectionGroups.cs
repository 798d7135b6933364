/*
 * Four observable collections that each add a read-only header text, so grouped list views can
 * show a caption per group; the text is set once in the constructor.
 */
using QuanoRia;
using System.Collections.ObjectModel;

namespace QuanoRia
{
    public class MenuGroup : ObservableCollection<MenuListviewItem>
    {
        /// <summary>
        /// Private setter: the header cannot change after construction, so it needs no change
        /// notice.
        /// </summary>
        public string Text { get; private set; }

        public MenuGroup(string text)
        {
            Text = text;
        }
    }

    public class PlayerMenuItemGroup : ObservableCollection<PlayerMenuItem>
    {
        public string Text { get; private set; }

        public PlayerMenuItemGroup(string text)
        {
            Text = text;
        }
    }

    public class RequestGroup : ObservableCollection<Request>
    {
        public string Text { get; private set; }

        public RequestGroup(string text)
        {
            Text = text;
        }
    }

    public class SoundTrackListGroup : ObservableCollection<SoundTrackList>
    {
        public string Text { get; private set; }

        public SoundTrackListGroup(string text)
        {
            Text = text;
        }
    }
}
