/*
 * Holds compile-time string constants. Each one is the bare file name, with extension, of one
 * image, and they are grouped by the screen area their file name starts with: list rows, side
 * menu, navigation bar and tab bar, plus four ungrouped images. Because the values are const,
 * compilers copy them into the code that uses them, so changing one means rebuilding those callers
 * as well.
 */
namespace QuanoRia
{
    /// <summary>
    /// File names of the images the platform projects bundle.
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// The values carry no folder, so each must match a bundled file's name exactly.
        /// </summary>
        public const string DarkGreyPixel = "dark_grey_pixel.png";
        public const string LightGreyPixel = "light_grey_pixel.png";
        public const string LogoRemote = "logo_remote.png";
        public const string Placeholder = "placeholder.png";

        /// <summary>
        /// Each constant is its file name in PascalCase without the underscores, for example
        /// ListviewFavoriteSelectedBlack gives listview_favorite_selected_black.png, though
        /// MoveDown, MoveUp and AddList are written as one word in the file name.
        /// </summary>
        public const string ListviewAddList = "listview_addlist.png";
        public const string ListviewArrowRight = "listview_arrow_right.png";
        public const string ListviewDone = "listview_done.png";
        public const string ListviewFavorite = "listview_favorite.png";
        public const string ListviewFavoriteSelected = "listview_favorite_selected.png";
        public const string ListviewFavoriteSelectedBlack = "listview_favorite_selected_black.png";
        public const string ListviewFavoriteUnselected = "listview_favorite_unselected.png";
        public const string ListviewFolder = "listview_folder.png";
        public const string ListviewKaraoke = "listview_karaoke.png";
        public const string ListviewMoveDown = "listview_movedown.png";
        public const string ListviewMoveUp = "listview_moveup.png";
        public const string ListviewMusic = "listview_music.png";
        public const string ListviewOptions = "listview_options.png";
        public const string ListviewPerson = "listview_person.png";
        public const string ListviewPlayerOffline = "listview_player_offline.png";
        public const string ListviewPlayerOnline = "listview_player_online.png";
        public const string ListviewPlaying = "listview_playing.png";
        public const string ListviewPlaylist = "listview_playlist.png";
        public const string ListviewPreview = "listview_preview.png";
        public const string ListviewVideo = "listview_video.png";
        public const string ListviewWaiting = "listview_waiting.png";

        public const string MenuHome = "menu_home.png";
        public const string MenuSettings = "menu_settings.png";

        /// <summary>
        /// NavbarListOptions maps the same way to navbar_listoptions.png, with no underscore
        /// between list and options.
        /// </summary>
        public const string NavbarAdd = "navbar_add.png";
        public const string NavbarClose = "navbar_close.png";
        public const string NavbarInfo = "navbar_info.png";
        public const string NavbarListOptions = "navbar_listoptions.png";
        public const string NavbarMenu = "navbar_menu.png";

        // MainTabbedPage tells the All lists and Requests tabs apart by these names.
        public const string TabbarAddMedia = "tabbar_addmedia.png";
        public const string TabbarAllLists = "tabbar_alllists.png";
        public const string TabbarPlaylist = "tabbar_playlist.png";
        public const string TabbarProgLists = "tabbar_proglists.png";
        public const string TabbarRequests = "tabbar_requests.png";
    }
}
