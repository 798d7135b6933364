/*
 * Wraps either a sub group or a favorite list so one list view can show both, deriving icon, title
 * and play-time text from whichever is set. The constructor used decides the mode: the favorite
 * constructor sets IsFavoriteList, the group one leaves FavoriteList null.
 */
using QuanoRia.Resources;
using System.Linq;

namespace QuanoRia
{
    public class ListContainer
    {
        public GroupListSub GroupList { get; set; }
        public FavoriteList FavoriteList { get; set; }
        public bool IsFavoriteList { get; set; }
        public string Icon
        {
            get
            {
                // Icon order: the favorite list with Id 1 first, then any other favorite list,
                // then groups with sub items as folders, else a plain playlist icon.
                if (IsMyFavorites)
                {
                    return Images.ListviewFavoriteSelectedBlack;
                }
                else
                {
                    if (OwnList)
                    {
                        return Images.ListviewPerson;
                    }
                    else
                    {
                        // Reached only when FavoriteList is null; GroupList must then be set,
                        // since its SubItems are read.
                        if (!IsFavoriteList && GroupList.SubItems.Any())
                        {
                            return Images.ListviewFolder;
                        }
                        else
                        {
                            return Images.ListviewPlaylist;
                        }
                    }
                }
            }
        }
        public string Title
        {
            get
            {
                if (IsFavoriteList)
                {
                    return FavoriteList.Name;
                }
                else
                {
                    // Null-conditional, so a container holding neither list gives a null title.
                    return GroupList?.Name;
                }
            }
        }
        public string Time
        {
            get
            {
                if (IsFavoriteList)
                {
                    // Totals of a day or more fold days into hours: 1 day 2 h 5 min gives 26 hours
                    // via Days * 24 + Hours, then 5 minutes; seconds are dropped.
                    if (FavoriteList.PlayTime.TotalDays >= 1)
                    {
                        return string.Format("{0} {2} {1:%m} {3}", FavoriteList.PlayTime.Days * 24 + FavoriteList.PlayTime.Hours, FavoriteList.PlayTime, AppResources.HoursShort, AppResources.MinutesShort);
                    }
                    else
                    {
                        if (FavoriteList.PlayTime.TotalHours >= 1)
                        {
                            // Between one hour and one day, e.g. 1:30:40 shows hours 1 and minutes
                            // 30.
                            return string.Format("{0:%h} {1} {0:%m} {2}", FavoriteList.PlayTime, AppResources.HoursShort, AppResources.MinutesShort);
                        }
                        else
                        {
                            return string.Format("{0:%m} {1}", FavoriteList.PlayTime, AppResources.MinutesShort);
                        }
                    }
                }
                else
                {
                    return "";
                }
            }
        }
        public bool OwnList
        {
            get
            {
                return FavoriteList != null;
            }
        }
        public bool IsMyFavorites
        {
            get
            {
                if (OwnList)
                {
                    // A favorite list with Id 1 counts as My Favorites.
                    return FavoriteList.Id.Equals(1);
                }
                else
                {
                    return false;
                }
            }
        }

        public ListContainer(GroupListSub _groupList)
        {
            GroupList = _groupList;
        }
        public ListContainer(FavoriteList _favoriteList)
        {
            FavoriteList = _favoriteList;
            IsFavoriteList = true;
        }
    }
}
