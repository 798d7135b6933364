/*
 * Holds one song request with its status, sender and track details, plus display helpers for tempo
 * and media type.
 */
using System;
using SQLite;

namespace QuanoRia
{
    public class Request
    {
        public int Status { get; set; }
        public string StatusText { get; set; }
        public int SongId { get; set; }
        public string SenderId { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }
        public int Type { get; set; }
        public int RequestCount { get; set; }
        public string Time { get; set; }
        public double BPM { get; set; }

        #region NotSaving

        /// <summary>
        /// Inserts BPM into the text, so 128 gives "128 bpm".
        /// </summary>
        [Ignore]
        public string BPMString
        {
            get
            {
                return string.Format("{0} bpm", BPM);
            }
        }

        /// <summary>
        /// Only an exact 0 counts as unknown tempo; any other value, even a tiny one, counts as
        /// available.
        /// </summary>
        [Ignore]
        public bool BPMAvailable
        {
            get
            {
                return BPM != 0;
            }
        }

        public string TypeIcon
        {
            get
            {
                // Type is matched against the MediaType constants; any other value, including an
                // unknown one, shows the music icon.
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

        #endregion

        public Request()
        {

        }
    }
}
