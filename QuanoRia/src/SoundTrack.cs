/*
 * Holds one track row keyed by Id, with request status, sender and playlist data alongside title
 * and tempo. Properties marked Ignore are either derived for list display or set at runtime, and
 * are never stored.
 */
using SQLite;
using System;

namespace QuanoRia
{
    public class SoundTrack
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Time { get; set; }
        public string Genre { get; set; }
        public double BPM { get; set; }
        public int Year { get; set; }
        public int Type { get; set; }
        public int TimePlayed { get; set; }
        public int Status { get; set; }
        public string PlaylistId { get; set; }
        public string StatusText { get; set; }

        public string SenderId { get; set; }

        public bool OwnRequest { get; set; }

        public string SearchString { get; set; }

        public string RegionCode { get; set; }

        #region not saved

        [Ignore]
        public string BPMString
        {
            get
            {
                return string.Format("{0} bpm", BPM);
            }
        }

        /// <summary>
        /// Not persisted, so favorite state must be set again after a track is loaded from the
        /// database.
        /// </summary>
        [Ignore]
        public bool IsFavorite { get; set; }

        [Ignore]
        public string FavoriteIcon
        {
            get
            {
                return IsFavorite ? Images.ListviewFavoriteSelected : Images.ListviewFavoriteUnselected;
            }
        }

        [Ignore]
        public string TypeIcon
        {
            get
            {
                // Uses the same mapping as Request.TypeIcon: video and karaoke get their own
                // icons, and every other Type gets the music icon.
                switch (Type)
                {
                    case MediaType.Video:
                        return Images.ListviewVideo;
                    case MediaType.Karaoke:
                        return Images.ListviewKaraoke;
                    default:
                        return Images.ListviewMusic;
                }
            }
        }

        [Ignore]
        public bool BPMAvailable
        {
            get
            {
                return BPM != 0;
            }
        }

        [Ignore]
        public bool TimeAvailable
        {
            get
            {
                // Only the exact text "0:00" counts as missing, so "00:00" or an empty string
                // counts as available.
                return !Time.Equals("0:00");
            }
        }

        #endregion

        /// <summary>
        /// Makes a shallow copy, but every field is a value type or an immutable string, so later
        /// changes to the copy never affect the original.
        /// </summary>
        public SoundTrack Clone()
        {
            return (SoundTrack)this.MemberwiseClone();
        }
    }
}
