/*
 * Titled list of tracks keyed by Id, whose subtitle and icon are derived for display.
 */
using System;
using System.Collections.Generic;
using QuanoRia.Resources;
using BellaNor;
using SQLite;

namespace QuanoRia
{
    public class SoundTrackList
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Title { get; set; }
        public string SubTitle
        {
            get
            {
                // Fills the AmountItems resource format with the current track count; for example,
                // three tracks put 3 into the format's first slot.
                return string.Format(AppResources.AmountItems, SoundTracks.Count);
            }
        }
        public bool OwnList { get; set; }

        public bool IsFavorites { get; set; }

        #region Not Saved

        [Ignore]
        public string Icon
        {
            get
            {
                // IsFavorites matters only for own lists; a list that is not own always shows the
                // playlist icon.
                if (OwnList)
                {
                    return IsFavorites ? Images.ListviewFavoriteSelectedBlack : Images.ListviewPerson;
                }
                return Images.ListviewPlaylist;
            }
        }

        #endregion

        public List<SoundTrack> SoundTracks { get; set; }

        public SoundTrackList()
        {
            SoundTracks = new List<SoundTrack>();
        }
    }
}
