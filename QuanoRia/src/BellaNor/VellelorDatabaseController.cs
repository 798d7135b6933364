using QuanoRia;
using QuanoRia.Helpers;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BellaNor
{
    /// <summary>
    /// The local database (players, favourite lists) and the region's catalogue (tracks, genres).
    /// Results are false or null when the database did not take the call.
    /// </summary>
    public class VellelorDatabaseController
    {
        BellaNorController bellaNor;
        SQLiteAsyncConnection local;
        SQLiteAsyncConnection catalogue;

        public List<GroupListMain> playerListStructure = new List<GroupListMain>();

        public VellelorDatabaseController(BellaNorController parent)
        {
            bellaNor = parent;
        }

        ISQLite SQLite => DependencyService.Get<ISQLite>();

        /// <summary>
        /// The local database, its tables created or updated on first use.
        /// </summary>
        async Task<SQLiteAsyncConnection> Local()
        {
            if (local == null)
            {
                var connection = SQLite.GetConnection();
                await connection.CreateTablesAsync<Player, FavoriteList>();
                local = connection;
            }
            return local;
        }

        static async Task<T> Try<T>(Func<Task<T>> call)
        {
            try
            {
                return await call();
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public Task<bool> AddPlayer(Player player) => UpdatePlayer(player);

        public Task<bool> UpdatePlayer(Player player) => Try(async () => await (await Local()).InsertOrReplaceAsync(player) > 0);

        public async Task<List<Player>> GetPlayers() => await (await Local()).Table<Player>().ToListAsync();

        /// <summary>
        /// The stored players become exactly these.
        /// </summary>
        public async Task UpdatePlayers(List<Player> players)
        {
            await (await Local()).RunInTransactionAsync(db =>
            {
                db.DeleteAll<Player>();
                db.InsertAll(players, false);
            });
        }

        public Task<bool> DeletePlayer(Player player) => Try(async () => await (await Local()).DeleteAsync(player) > 0);

        /// <summary>
        /// Fetches the region's catalogue and lists (a new region's file name is stored), then opens
        /// them; false when the download fails.
        /// </summary>
        public Task<bool> DownloadSoundTrackDatabase(string regionCode) => Try(async () =>
        {
            var names = SettingsHelpers.DatabaseName ?? new Dictionary<string, string>();
            string dbName;
            if (!names.TryGetValue(regionCode, out dbName))
            {
                names[regionCode] = dbName = "soundtracks_" + regionCode + ".db3";
                SettingsHelpers.DatabaseName = names;
            }

            // The download overwrites the file, so an open connection to it is closed first.
            if (catalogue != null)
                await catalogue.CloseAsync();
            catalogue = null;

            if (!await DependencyService.Get<IDBDownloader>().Download(VellelorConstants.BaseUrl + "database/", regionCode, dbName))
                return false;

            catalogue = SQLite.GetConnection(dbName);
            playerListStructure = SQLite.GetJson(dbName);
            return true;
        });

        /// <summary>
        /// Below the app's database version: makes sure the main favourites list (Id 1) exists and
        /// stores the new version.
        /// </summary>
        public async Task UpgradeDatabaseIfRequired()
        {
            if (SettingsHelpers.DatabaseVersion >= VellelorConstants.DatabaseVersion)
                return;

            var db = await Local();
            if (await db.FindAsync<FavoriteList>(1) == null)
                await db.InsertOrReplaceAsync(new FavoriteList { Id = 1, Name = "Favorites", SongIndexes = "" });

            SettingsHelpers.DatabaseVersion = VellelorConstants.DatabaseVersion;
        }

        /// <summary>
        /// The tracks behind the ids (ids that are no number are skipped): in the ids' order one for
        /// each id, repeats included, or each track once, unordered, when inIdOrder is false.
        /// </summary>
        public Task<List<SoundTrack>> GetSoundTracks(List<string> ids, bool inIdOrder = true) => Try(async () =>
        {
            var idList = new List<int>();
            foreach (var id in ids)
            {
                int value;
                if (int.TryParse(id, out value))
                    idList.Add(value);
            }

            var tracks = await catalogue.Table<SoundTrack>().Where(x => idList.Contains(x.Id)).ToListAsync();
            return inIdOrder ? idList.SelectMany(id => tracks.Where(x => x.Id == id)).ToList() : tracks;
        });

        /// <summary>
        /// Tracks whose SearchString holds the text (case-insensitive) and whose BPM lies within the
        /// bounds given (an empty bound is open), at most the player's MaxSearchResults.
        /// </summary>
        public Task<List<SoundTrack>> SearchSoundTracks(string text, string minBpm, string maxBpm) => Try(async () =>
        {
            var query = catalogue.Table<SoundTrack>();
            if (!String.IsNullOrEmpty(text))
            {
                var lower = text.ToLowerInvariant();
                query = query.Where(x => x.SearchString.ToLower().Contains(lower));
            }
            if (!String.IsNullOrEmpty(minBpm))
            {
                var min = double.Parse(minBpm);
                query = query.Where(x => x.BPM >= min);
            }
            if (!String.IsNullOrEmpty(maxBpm))
            {
                var max = double.Parse(maxBpm);
                query = query.Where(x => x.BPM <= max);
            }
            return await query.Take(bellaNor.CurrentPlayer.MaxSearchResults).ToListAsync();
        });

        public Task<Genre> GetGenre(int id) => Try(() => catalogue.Table<Genre>().Where(x => x.Id == id).FirstOrDefaultAsync());

        public Task<List<FavoriteList>> GetFavoriteLists(bool backedUpOnly = false) => Try(async () =>
        {
            var query = (await Local()).Table<FavoriteList>();
            return await (backedUpOnly ? query.Where(x => x.IsBackedUp) : query).ToListAsync();
        });

        public Task<FavoriteList> GetFavoriteList(int id) => Try(async () => await (await Local()).FindAsync<FavoriteList>(id));

        public Task<FavoriteList> GetFavoriteList(string name) =>
            Try(async () => await (await Local()).Table<FavoriteList>().Where(x => x.Name == name).FirstOrDefaultAsync());

        /// <summary>
        /// False when the name exists (Name is unique); on success the list gets its new Id.
        /// </summary>
        public Task<bool> AddFavoriteList(FavoriteList list) => Try(async () => await (await Local()).InsertAsync(list) > 0);

        public Task<bool> UpdateFavoriteList(FavoriteList list) => Try(async () => await (await Local()).UpdateAsync(list) > 0);

        public Task<bool> DeleteFavoriteList(FavoriteList list) => Try(async () => await (await Local()).DeleteAsync(list) > 0);

        /// <summary>
        /// Creates a list named after the group with these songs, or puts them in existing.
        /// </summary>
        public Task<bool> SaveGroupListAsPlaylist(GroupListSub group, List<string> songIndexes, FavoriteList existing) => Try(async () =>
        {
            var list = existing ?? new FavoriteList { Name = group.Name };
            list.SongIndexes = String.Join(",", songIndexes);
            list.SongCount = songIndexes.Count;
            list.PlayTime = TimeSpan.Zero;
            VellelorHelpers.AddSoundTrackPlayTimeToList(list, await GetSoundTracks(songIndexes));

            return existing == null ? await AddFavoriteList(list) : await UpdateFavoriteList(list);
        });

        /// <summary>
        /// Each import list becomes a favourite list; all are stored or none.
        /// </summary>
        public Task<bool> ImportLists(List<ImportList> importLists) => Try(async () =>
        {
            var lists = new List<FavoriteList>();
            foreach (var importList in importLists)
            {
                var list = new FavoriteList { Name = importList.Title, SongIndexes = importList.SongIndexes, SongCount = importList.SongCount };
                VellelorHelpers.AddSoundTrackPlayTimeToList(list, await GetSoundTracks(importList.SongIndexes.Split(',').ToList()));
                lists.Add(list);
            }
            return await (await Local()).InsertAllAsync(lists) == lists.Count;
        });
    }
}
