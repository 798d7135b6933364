/*
 * Adds a genre's id, region code and audio, video and karaoke flags to the shared playlist fields.
 */
using System.Collections.Generic;
using SQLite;

namespace QuanoRia
{
    public class Genre: PlaylistModel
    {
        //Specific genre properties
        public int Id { get; set; }
        public string RegionCode { get; set; }
        public bool ContainsAudio { get; set; }
        public bool ContainsVideo { get; set; }
        public bool ContainsKaraoke { get; set; }
        /// <summary>
        /// Ignored by SQLite, so tracks live only in memory; the constructor starts the list empty
        /// rather than null.
        /// </summary>
        [Ignore]
        public List<SoundTrack> SoundTracks { get; set; }

        //Constructor
        public Genre()
        {
            SoundTracks = new List<SoundTrack>();
        }
    }
}
