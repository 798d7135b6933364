/*
 * Stores a named song list as a SQLite row, with its song indexes as one string and its play time
 * as ticks.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace QuanoRia
{
    public class FavoriteList
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Unique]
        public string Name { get; set; }
        public int SongCount { get; set; }
        public string SongIndexes { get; set; }
        public bool IsBackedUp { get; set; }
        public long PlayTimeTicks { get; set; }
        /// <summary>
        /// Not a column: it converts to and from PlayTimeTicks, which is what SQLite stores.
        /// </summary>
        [Ignore]
        public TimeSpan PlayTime
        {
            get
            {
                return new TimeSpan(PlayTimeTicks);
            }
            set
            {
                PlayTimeTicks = value.Ticks;
            }
        }

    }
}
