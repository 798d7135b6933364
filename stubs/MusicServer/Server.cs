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
            var b = WebApplication.CreateBuilder(args);
            if (quiet) b.Logging.ClearProviders();
            var app = b.Build();
            var s = new State(JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))));
            var gate = new SemaphoreSlim(1);

            app.Use(async (ctx, next) =>
            {
                var path = ctx.Request.Path.Value;
                var cookies = $"{ctx.Request.Headers.Cookie};{ctx.Request.Headers["Set-Cookie"]}";
                if (path != "/user/login" && !path.StartsWith("/preview/") && !s.Sessions.Any(x => cookies.Contains("qsession=" + x)))
                {
                    ctx.Response.StatusCode = 401;
                    return;
                }
                await gate.WaitAsync();
                try { await next(); } finally { gate.Release(); }
            });

            app.MapPost("user/login", async (HttpContext ctx) =>
            {
                var f = await ctx.Request.ReadFormAsync();
                if (f["u"] != (string)s.Seed["account"]["u"] || f["p"] != (string)s.Seed["account"]["p"])
                    return Results.Text("Login failed", statusCode: 401);
                var id = Guid.NewGuid().ToString("N");
                s.Sessions.Add(id);
                ctx.Response.Cookies.Append("qsession", id);
                return Results.Text("Login successful");
            });

            app.MapPut("players/{id}/userdata", async (string id, HttpRequest rq) =>
            {
                var f = await rq.ReadFormAsync();
                if (!s.Players.TryGetValue(id, out var p)) return Results.NotFound();
                string type = f["type"], sender = f["senderid"];
                if (type == "add_unit")
                {
                    if (p.Pin != "" && f["pincode"] != p.Pin) return Results.StatusCode(403);
                    p.Linked.Add(sender);
                    return Results.Text("OK");
                }
                if (!p.Linked.Contains(sender)) return Results.StatusCode(403);
                if (!s.Command(p, type, f)) return Results.BadRequest();
                p.Fix();
                return Results.Text("OK");
            });

            app.MapGet("players/{id}/data/{deviceId}", (string id, string deviceId, HttpContext ctx) =>
                Answer(s, id, p =>
                {
                    if (!p.Linked.Contains(deviceId)) return null;
                    var info = (JsonObject)p.Info.DeepClone();
                    var root = $"http://{ctx.Connection.LocalIpAddress}:{ctx.Connection.LocalPort}/";
                    info["mediapath"] = root + $"players/{id}/media";
                    info["previewlocation"] = root + "preview/";
                    return new JsonObject { ["UserInformation"] = info, ["POPUP"] = s.Seed["popup"].DeepClone(), ["Menu"] = p.Menu.DeepClone() };
                }));
            app.MapGet("players/{id}/data/status", (string id) => Answer(s, id, p => p.Status()));
            app.MapGet("players/{id}/data/soundeffects", (string id) => Answer(s, id, p => s.Seed["soundeffects"].DeepClone()));
            app.MapGet("players/{id}/data/proglists", (string id) => Answer(s, id, p => p.Progs.DeepClone()));
            app.MapGet("players/{id}/data/publiclists/{uuid}", (string id, string uuid) => Answer(s, id, p =>
                new JsonArray(Top("Publieke lijsten", "Public lists", "public",
                    s.Seed["regions"][p.Region]["public"].AsArray().Select(l => G((string)l[0], (string)l[0], l[1].AsArray().Select(x => (int)x)))))));
            app.MapGet("players/{id}/data/importlists/{uuid}", (string id, string uuid) =>
                Answer(s, id, p => p.ImportsDone.Contains(uuid) ? new JsonArray() : p.Imports.DeepClone()));

            app.MapPost("players/{id}/media", async (string id, HttpRequest rq) =>
            {
                if (!s.Players.TryGetValue(id, out var p)) return Results.NotFound();
                if (!(bool)p.Info["uploadmedia"]) return Results.StatusCode(403);
                var ms = new MemoryStream();
                await rq.Body.CopyToAsync(ms);
                if (ms.Length == 0) return Results.BadRequest();
                var name = $"{id}_{p.Media.Count + 1}.jpg";
                p.Media[name] = ms.ToArray();
                return Results.Text(name);
            });

            app.MapGet("database/{region}", (string region) =>
            {
                if (!s.Regions.Contains(region)) return Results.NotFound();
                var file = Path.GetTempFileName();
                using (var db = new SQLiteConnection(file))
                {
                    db.CreateTable<SoundTrack>();
                    db.CreateTable<Genre>();
                    var tracks = s.Tracks.Values.Where(t => t.Region == region).ToList();
                    db.InsertAll(tracks.Select(t => new SoundTrack
                    {
                        Id = t.Id, Title = t.Title, Artist = t.Artist, Time = t.Time, Genre = s.Genres[t.Genre], BPM = t.Bpm, Year = t.Year,
                        Type = t.Type, SearchString = $"{t.Artist} {t.Title}".ToLowerInvariant(), RegionCode = region
                    }));
                    db.InsertAll(tracks.GroupBy(t => t.Genre).Select(g => new Genre
                    {
                        Id = g.Key, Title = s.Genres[g.Key], RegionCode = region, SongCount = g.Count(), SongIndexes = $"[{string.Join(",", g.Select(t => t.Id))}]",
                        ContainsAudio = g.Any(t => t.Type == 0), ContainsVideo = g.Any(t => t.Type == 1), ContainsKaraoke = g.Any(t => t.Type == 2)
                    }));
                }
                var bytes = File.ReadAllBytes(file);
                File.Delete(file);
                return Results.File(bytes, "application/octet-stream", $"soundtracks_{region}.db3");
            });

            app.MapGet("database/{region}/lists", (string region) =>
            {
                if (!s.Regions.Contains(region)) return Results.NotFound();
                var tracks = s.Tracks.Values.Where(t => t.Region == region).OrderBy(t => t.Id).ToList();
                string[] kinds = { "Audio", "Video", "Karaoke" };
                return Json(new JsonArray(
                    Top("Genres", "Genres", "genres", tracks.Select(t => t.Genre).Distinct().OrderBy(g => g).Select(g => G(s.Genres[g], s.Genres[g], db: g))),
                    Top("Hitlijsten", "Charts", "charts",
                        Enumerable.Range(0, 3).Select(k => G(kinds[k], kinds[k], tracks.Where(t => t.Type == k).Select(t => t.Id))).Append(
                        G("Per decennium", "By decade", subs: tracks.GroupBy(t => t.Year / 10 * 10).OrderBy(d => d.Key)
                            .Select(d => G($"Jaren {d.Key % 100:00}", $"{d.Key}s", d.Select(t => t.Id)))))),
                    Top("Mijn lijsten", "My lists", "personal", new JsonObject[0])));
            });

            app.MapGet("preview/{id}", (int id, int? type) =>
            {
                if (!s.Tracks.TryGetValue(id, out var t)) return Results.NotFound();
                var kind = type ?? t.Type;
                var text = $"{(kind == 0 ? "audio" : kind == 1 ? "video" : "karaoke")} preview of {t.Id}: {t.Artist} - {t.Title} ({t.Time})";
                return Results.Bytes(System.Text.Encoding.UTF8.GetBytes(text), kind == 0 ? "audio/mpeg" : "video/mp4");
            });
            return app;
        }

        static IResult Json(JsonNode n) => Results.Text(n.ToJsonString(), "application/json");

        static IResult Answer(State s, string id, Func<Player, JsonNode> f)
        {
            if (!s.Players.TryGetValue(id, out var p)) return Results.NotFound();
            var n = f(p);
            return n == null ? Results.StatusCode(403) : Json(n);
        }

        // A GroupList node as GroupList.cs reads it.
        static JsonObject G(string nl, string en, IEnumerable<int> ids = null, int db = 0, IEnumerable<JsonObject> subs = null) => new JsonObject
        {
            ["Name_NL"] = nl, ["Name_EN"] = en, ["DbId"] = db,
            ["SongIds"] = new JsonArray((ids ?? new int[0]).Select(i => (JsonNode)i).ToArray()),
            ["SubItems"] = new JsonArray((subs ?? new JsonObject[0]).ToArray())
        };

        static JsonObject Top(string nl, string en, string tag, IEnumerable<JsonObject> subs)
        {
            var m = G(nl, en, subs: subs);
            m["Show"] = true;
            m["Tag"] = tag;
            return m;
        }

        internal static IEnumerable<JsonObject> Walk(JsonNode a) =>
            (a as JsonArray ?? new JsonArray()).Cast<JsonObject>().SelectMany(n => Walk(n["SubItems"]).Prepend(n));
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
