using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using PhoneStandIn;
using QuanoRia;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly, DisableTestParallelization = true)]

namespace QuanoRia.Tests
{
    /// <summary>
    /// One test's world: the music server stand-in on a free loopback port, a fresh data folder and
    /// the app started on the phone stand-in against them.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public WebApplication Server;
        public Phone Phone;
        public string Url;
        public string DataDir;
        HttpClient _client;

        public AppSession(bool start = true)
        {
            Server = MusicServer.Server.Start("http://127.0.0.1:0");
            Url = Server.Urls.First() + "/";
            DataDir = Path.Combine(Path.GetTempPath(), "quanoria-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("QUANORIA_BASE_URL", Url);
            Environment.SetEnvironmentVariable("QUANORIA_DATA_DIR", DataDir);
            if (start)
                Start();
        }

        /// <summary>Starts the app (again): a restart keeps the data folder and the server.</summary>
        public void Start()
        {
            Phone = Phone.Start(() => new App(), typeof(QuanoRia.Droid.DeviceTools).Assembly);
            Phone.Out = TextWriter.Null;
            Phone.Settle();
        }

        /// <summary>Adds a player by its code on the Players page.</summary>
        public void AddPlayer(string code)
        {
            Phone.Answer(code);
            Phone.Tap("Add a player");
        }

        /// <summary>Adds a player and waits for its row: a refresh still running could drop a player added meanwhile.</summary>
        public void Add(string code, string name)
        {
            AddPlayer(code);
            Assert.True(Phone.WaitFor("- " + name));
        }

        /// <summary>Adds a player and picks it once its row shows, answering the import sheet if one is offered.</summary>
        public void Pick(string code = "CAFE01", string name = "Cafe Quano", string importAnswer = "Later")
        {
            Add(code, name);
            if (importAnswer != null)
                Phone.Answer(importAnswer);
            Phone.Tap(name);
            Phone.Settle();
        }

        /// <summary>A player's status on the server.</summary>
        public JsonNode Status(string player = "CAFE01") => ServerGet($"players/{player}/data/status");

        /// <summary>The server's playlist ids for a player not played yet.</summary>
        public string Queue(string player = "CAFE01") =>
            string.Join(",", Status(player)["playlist"].AsArray().Where(t => (int)t["statusid"] != 0).Select(t => (int)t["id"]));

        /// <summary>A server list's nodes and, below each, its SubItems' nodes.</summary>
        public static IEnumerable<JsonNode> Walk(JsonNode list) =>
            (list as JsonArray ?? new JsonArray()).SelectMany(n => Walk(n["SubItems"]).Prepend(n));

        /// <summary>Waits up to 10 s for the condition; false when it never held.</summary>
        public static bool Until(Func<bool> done)
        {
            for (var end = DateTime.UtcNow.AddSeconds(10); !done(); System.Threading.Thread.Sleep(50))
                if (DateTime.UtcNow > end)
                    return false;
            return true;
        }

        /// <summary>What the server holds for a player, read over its own HTTP API.</summary>
        public JsonNode ServerGet(string path)
        {
            if (_client == null)
            {
                _client = new HttpClient { BaseAddress = new Uri(Url) };
                var login = _client.PostAsync("user/login", new FormUrlEncodedContent(new Dictionary<string, string>
                { ["u"] = BellaNor.VellelorConstants.UserName, ["p"] = BellaNor.VellelorConstants.Password })).Result;
                _client.DefaultRequestHeaders.Add("Cookie", login.Headers.GetValues("Set-Cookie"));
            }
            return JsonNode.Parse(_client.GetStringAsync(path).Result);
        }

        public void Dispose()
        {
            Phone?.Settle();
            var errors = Phone?.Errors ?? new Exception[0];
            Phone?.Dispose();
            _client?.Dispose();
            Server.StopAsync().Wait();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
            // A crash on the main thread fails the test.
            Assert.Empty(errors);
        }
    }
}
