// Stand-in for the music server the app talks to: its HTTP API over in-memory state seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using SQLite;

namespace MusicServer
{
    public static class Server
    {
        static void Main(string[] args) => Build(args).Run();

        public static WebApplication Start(string url)
        {
            var app = Build(new string[0], true);
            app.Urls.Add(url);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static WebApplication Build(string[] args, bool quiet = false)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (quiet)
                builder.Logging.ClearProviders();
            var app = builder.Build();
            var state = new State(JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))));
            var gate = new SemaphoreSlim(1);

            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value;
                var cookies = $"{context.Request.Headers.Cookie};{context.Request.Headers["Set-Cookie"]}";
                if (path != "/user/login" && !path.StartsWith("/preview/") && !state.Sessions.Any(x => cookies.Contains("qsession=" + x)))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                await gate.WaitAsync();
                try
                {
                    await next();
                }
                finally
                {
                    gate.Release();
                }
            });

            app.MapPost("user/login", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                if (form["u"] != (string)state.Seed["account"]["u"] || form["p"] != (string)state.Seed["account"]["p"])
                    return Results.Text("Login failed", statusCode: 401);
                var session = Guid.NewGuid().ToString("N");
                state.Sessions.Add(session);
                context.Response.Cookies.Append("qsession", session);
                return Results.Text("Login successful");
            });

            app.MapPut("players/{id}/userdata", async (string id, HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (!state.Players.TryGetValue(id, out var player))
                    return Results.NotFound();
                string type = form["type"], sender = form["senderid"];
                if (type == "add_unit")
                {
                    if (player.Pin != "" && form["pincode"] != player.Pin)
                        return Results.StatusCode(403);
                    player.Linked.Add(sender);
                    return Results.Text("OK");
                }
                if (!player.Linked.Contains(sender))
                    return Results.StatusCode(403);
                if (!state.Command(player, type, form))
                    return Results.BadRequest();
                player.Fix();
                return Results.Text("OK");
            });

            app.MapGet("players/{id}/data/{deviceId}", (string id, string deviceId, HttpContext context) =>
                Answer(state, id, player =>
                {
                    if (!player.Linked.Contains(deviceId))
                        return null;
                    var info = (JsonObject)player.Info.DeepClone();
                    var root = $"http://{context.Connection.LocalIpAddress}:{context.Connection.LocalPort}/";
                    info["mediapath"] = root + $"players/{id}/media";
                    info["previewlocation"] = root + "preview/";
                    return new JsonObject { ["UserInformation"] = info, ["POPUP"] = state.Seed["popup"].DeepClone(), ["Menu"] = player.Menu.DeepClone() };
                }));
            app.MapGet("players/{id}/data/status", (string id) => Answer(state, id, player => player.Status()));
            app.MapGet("players/{id}/data/soundeffects", (string id) => Answer(state, id, player => state.Seed["soundeffects"].DeepClone()));
            app.MapGet("players/{id}/data/proglists", (string id) => Answer(state, id, player => player.Progs.DeepClone()));
            app.MapGet("players/{id}/data/publiclists/{uuid}", (string id, string uuid) => Answer(state, id, player =>
                new JsonArray(Top("Publieke lijsten", "Public lists", "public", state.Seed["regions"][player.Region]["public"].AsArray()
                    .Select(x => Group((string)x[0], (string)x[0], x[1].AsArray().Select(songId => (int)songId)))))));
            app.MapGet("players/{id}/data/importlists/{uuid}", (string id, string uuid) =>
                Answer(state, id, player => player.ImportsDone.Contains(uuid) ? new JsonArray() : player.Imports.DeepClone()));

            app.MapPost("players/{id}/media", async (string id, HttpRequest request) =>
            {
                if (!state.Players.TryGetValue(id, out var player))
                    return Results.NotFound();
                if (!(bool)player.Info["uploadmedia"])
                    return Results.StatusCode(403);
                var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                if (body.Length == 0)
                    return Results.BadRequest();
                var name = $"{id}_{player.Media.Count + 1}.jpg";
                player.Media[name] = body.ToArray();
                return Results.Text(name);
            });

            app.MapGet("database/{region}", (string region) =>
            {
                if (!state.Regions.Contains(region))
                    return Results.NotFound();
                var file = Path.GetTempFileName();
                using (var db = new SQLiteConnection(file))
                {
                    db.CreateTable<SoundTrack>();
                    db.CreateTable<Genre>();
                    var tracks = state.Tracks.Values.Where(x => x.Region == region).ToList();
                    db.InsertAll(tracks.Select(x => new SoundTrack
                    {
                        Id = x.Id, Title = x.Title, Artist = x.Artist, Time = x.Time, Genre = state.Genres[x.Genre], BPM = x.Bpm, Year = x.Year,
                        Type = x.Type, SearchString = $"{x.Artist} {x.Title}".ToLowerInvariant(), RegionCode = region
                    }));
                    db.InsertAll(tracks.GroupBy(x => x.Genre).Select(genre => new Genre
                    {
                        Id = genre.Key, Title = state.Genres[genre.Key], RegionCode = region, SongCount = genre.Count(),
                        SongIndexes = $"[{string.Join(",", genre.Select(x => x.Id))}]",
                        ContainsAudio = genre.Any(x => x.Type == 0), ContainsVideo = genre.Any(x => x.Type == 1), ContainsKaraoke = genre.Any(x => x.Type == 2)
                    }));
                }
                var bytes = File.ReadAllBytes(file);
                File.Delete(file);
                return Results.File(bytes, "application/octet-stream", $"soundtracks_{region}.db3");
            });

            app.MapGet("database/{region}/lists", (string region) =>
            {
                if (!state.Regions.Contains(region))
                    return Results.NotFound();
                var tracks = state.Tracks.Values.Where(x => x.Region == region).OrderBy(x => x.Id).ToList();
                string[] kinds = { "Audio", "Video", "Karaoke" };
                return Json(new JsonArray(
                    Top("Genres", "Genres", "genres", tracks.Select(x => x.Genre).Distinct().OrderBy(x => x).Select(x => Group(state.Genres[x], state.Genres[x], db: x))),
                    Top("Hitlijsten", "Charts", "charts",
                        Enumerable.Range(0, 3).Select(kind => Group(kinds[kind], kinds[kind], tracks.Where(x => x.Type == kind).Select(x => x.Id))).Append(
                        Group("Per decennium", "By decade", subs: tracks.GroupBy(x => x.Year / 10 * 10).OrderBy(x => x.Key)
                            .Select(decade => Group($"Jaren {decade.Key % 100:00}", $"{decade.Key}s", decade.Select(x => x.Id)))))),
                    Top("Mijn lijsten", "My lists", "personal", new JsonObject[0])));
            });

            app.MapGet("preview/{id}", (int id, int? type) =>
            {
                if (!state.Tracks.TryGetValue(id, out var track))
                    return Results.NotFound();
                var kind = type ?? track.Type;
                var text = $"{(kind == 0 ? "audio" : kind == 1 ? "video" : "karaoke")} preview of {track.Id}: {track.Artist} - {track.Title} ({track.Time})";
                return Results.Bytes(System.Text.Encoding.UTF8.GetBytes(text), kind == 0 ? "audio/mpeg" : "video/mp4");
            });
            return app;
        }

        static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

        static IResult Answer(State state, string id, Func<Player, JsonNode> answer)
        {
            if (!state.Players.TryGetValue(id, out var player))
                return Results.NotFound();
            var node = answer(player);
            return node == null ? Results.StatusCode(403) : Json(node);
        }

        // A GroupList node as GroupList.cs reads it.
        static JsonObject Group(string nameNl, string nameEn, IEnumerable<int> ids = null, int db = 0, IEnumerable<JsonObject> subs = null) => new JsonObject
        {
            ["Name_NL"] = nameNl, ["Name_EN"] = nameEn, ["DbId"] = db,
            ["SongIds"] = new JsonArray((ids ?? new int[0]).Select(x => (JsonNode)x).ToArray()),
            ["SubItems"] = new JsonArray((subs ?? new JsonObject[0]).ToArray())
        };

        static JsonObject Top(string nameNl, string nameEn, string tag, IEnumerable<JsonObject> subs)
        {
            var main = Group(nameNl, nameEn, subs: subs);
            main["Show"] = true;
            main["Tag"] = tag;
            return main;
        }

        internal static IEnumerable<JsonObject> Walk(JsonNode nodes) =>
            (nodes as JsonArray ?? new JsonArray()).Cast<JsonObject>().SelectMany(x => Walk(x["SubItems"]).Prepend(x));
    }

    // Tables of the region database, named as the app's SoundTrack and Genre classes.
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
    }

    public class Genre
    {
        public string Title { get; set; }
        public int SongCount { get; set; }
        public string SongIndexes { get; set; }
        public int Id { get; set; }
        public string RegionCode { get; set; }
        public bool ContainsAudio { get; set; }
        public bool ContainsVideo { get; set; }
        public bool ContainsKaraoke { get; set; }
    }
}
