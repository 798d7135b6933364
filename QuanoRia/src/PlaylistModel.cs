/*
 * Holds a playlist's title, its song count and song indexes as text.
 */
namespace QuanoRia
{
    public class PlaylistModel
    {
        public string Title { get; set; }

        public int SongCount { get; set; }

        public string SongIndexes { get; set; }

        public PlaylistModel()
        {
        }
    }
}
