// Stand-in for the music server's players, catalogue and commands: the state the HTTP API answers from.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace MusicServer
{
    record Track(int Id, string Artist, string Title, string Time, int Bpm, int Type, int Genre, int Year, string Region);

    // A playlist entry; Status 0 played, 1 playing, 2 queued.
    class Entry
    {
        public string PlaylistId;
        public Track Track;
        public int Status;
    }

    class Request
    {
        public Track Track;
        public string Sender;
        public int Count;
    }

    class State
    {
        public JsonNode Seed;
        public HashSet<string> Sessions = new(), Regions = new();
        public Dictionary<int, string> Genres = new();
        public Dictionary<int, Track> Tracks = new();
        public Dictionary<string, Player> Players = new();

        public State(JsonNode seed)
        {
            Seed = seed;
            foreach (var genre in seed["genres"].AsArray())
                Genres[(int)genre[0]] = (string)genre[1];
            foreach (var (region, regionNode) in seed["regions"].AsObject())
            {
                Regions.Add(region);
                foreach (var track in regionNode["tracks"].AsArray())
                {
                    Tracks[(int)track[0]] = new Track((int)track[0], (string)track[1], (string)track[2], (string)track[3],
                        (int)track[4], (int)track[5], (int)track[6], (int)track[7], region);
                }
            }
            foreach (var node in Server.Walk(seed["proglists"]))
            {
                node["SubItems"] ??= new JsonArray();
                node["Color"] ??= false;
            }
            foreach (var node in Server.Walk(seed["soundeffects"]))
                node["SubItems"] ??= new JsonArray();
            foreach (JsonObject playerNode in seed["players"].AsArray())
            {
                var player = new Player
                {
                    Info = (JsonObject)seed["player"].DeepClone(),
                    Menu = seed["menu"].DeepClone().AsArray(),
                    Progs = seed["proglists"].DeepClone().AsArray()
                };
                foreach (var (key, value) in playerNode)
                {
                    if (!key.StartsWith("_"))
                        player.Info[key] = value.DeepClone();
                }
                player.Pin = (string)playerNode["_pincode"] ?? "";
                player.Imports = (playerNode["_imports"] ?? new JsonArray()).DeepClone().AsArray();
                foreach (var id in playerNode["_playlist"].AsArray())
                    player.Add(Tracks[(int)id]);
                foreach (var request in playerNode["_requests"]?.AsArray() ?? new JsonArray())
                    player.Requests.Add(new Request { Track = Tracks[(int)request[0]], Sender = (string)request[1], Count = (int)request[2] });
                player.Fix();
                Players[player.Id] = player;
            }
        }

        // A PUT players/{id}/userdata from a linked sender; false when the player cannot do it.
        public bool Command(Player player, string type, IFormCollection form)
        {
            string action = form["action"];
            int.TryParse(action, out var number);
            var entry = player.List.FirstOrDefault(x => x.PlaylistId == action && x.Status == 2);
            var index = entry == null ? -1 : player.List.IndexOf(entry);
            switch (type)
            {
                case "app_version":
                    player.Version = action;
                    return true;
                case "player_play":
                    player.Mode = "Playing";
                    return true;
                case "player_pauze":
                    player.Mode = "Paused";
                    return true;
                case "player_stop":
                    player.Mode = "Stopped";
                    return true;
                case "player_next":
                    var playing = player.List.FirstOrDefault(x => x.Status == 1);
                    if (playing == null)
                        return false;
                    playing.Status = 0;
                    return true;
                case "soundeffect":
                    if (!Server.Walk(Seed["soundeffects"]).Any(x => (string)x["LoadName"] == action))
                        return false;
                    player.Effect = action;
                    return true;
                case "playlist_playnext":
                    if (entry != null)
                        player.List.Remove(entry);
                    else if (Tracks.TryGetValue(number, out var track))
                        entry = new Entry { PlaylistId = "pl" + ++player.Next, Track = track, Status = 2 };
                    else
                        return false;
                    player.List.Insert(player.List.FindLastIndex(x => x.Status != 2) + 1, entry);
                    return true;
                case "playlist_move_up":
                case "playlist_move_down":
                    var other = index + (type == "playlist_move_up" ? -1 : 1);
                    if (entry == null || other < 0 || other >= player.List.Count || player.List[other].Status != 2)
                        return entry != null;
                    (player.List[index], player.List[other]) = (player.List[other], player.List[index]);
                    return true;
                case "playlist_delete":
                    return player.List.Remove(player.List.FirstOrDefault(x => x.PlaylistId == action));
                case "accept_request":
                    var request = player.Requests.FirstOrDefault(x => x.Track.Id.ToString() == form["songid"]);
                    if (request == null)
                        return false;
                    player.Requests.Remove(request);
                    if (action == "True")
                        player.Add(request.Track);
                    return true;
                case "importlists_ready":
                    player.ImportsDone.Add(form["senderid"]);
                    return true;
                case "proglist_add":
                case "proglist_replace":
                    var prog = Server.Walk(player.Progs).FirstOrDefault(x => action != null && (string)x["LoadName"] == action);
                    if (prog == null)
                        return false;
                    if (type == "proglist_replace")
                    {
                        player.Clear();
                        foreach (var node in Server.Walk(player.Progs))
                            node["Color"] = false;
                    }
                    prog["Color"] = true;
                    foreach (var id in prog["SongIds"].AsArray())
                        player.Add(Tracks[(int)id]);
                    return true;
                case "favoritelist":
                    var ids = (action ?? "").Split(',').Where(x => int.TryParse(x, out var id) && Tracks.ContainsKey(id)).Select(int.Parse).ToList();
                    if (ids.Count == 0)
                        return false;
                    if (form["mode"] == "0")
                    {
                        string sender = form["sender"], name = form["name"];
                        var nextId = Server.Walk(player.Progs).Max(x => (int)x["Id"]) + 1;
                        var box = player.Progs.Cast<JsonObject>().FirstOrDefault(x => (string)x["Name"] == sender && x["LoadName"] == null);
                        if (box == null)
                        {
                            box = new JsonObject { ["Id"] = nextId++, ["Name"] = sender, ["Color"] = false, ["SubItems"] = new JsonArray() };
                            player.Progs.Add(box);
                        }
                        var subItems = box["SubItems"].AsArray();
                        subItems.Remove(subItems.FirstOrDefault(x => (string)x["Name"] == name));
                        subItems.Add(new JsonObject
                        {
                            ["Id"] = nextId, ["Name"] = name, ["LoadName"] = sender + "/" + name, ["Color"] = false,
                            ["SubItems"] = new JsonArray(), ["SongIds"] = new JsonArray(ids.Select(x => (JsonNode)x).ToArray())
                        });
                        return true;
                    }
                    if (form["mode"] == "2")
                        player.Clear();
                    foreach (var id in ids)
                        player.Add(Tracks[id]);
                    return true;
                case "media_download":
                    if (action == null || !player.Media.ContainsKey(action))
                        return false;
                    player.OnPlayer.Add(action);
                    if (form["playlist"] == "True")
                        player.Add(new Track(0, form["sender"], action, "0:10", 0, 1, 0, 0, player.Region));
                    return true;
            }
            // Any other type is a menu item's: its new value is kept.
            var item = player.Find(type);
            if (item == null)
                return false;
            switch ((int)item["DesignType"])
            {
                case 1:
                    if (!bool.TryParse(action, out var on))
                        return false;
                    item["ValueType1"] = on;
                    return true;
                case 2:
                    if (!int.TryParse(action, out _))
                        return false;
                    item["ValueType2"] = number;
                    item["ValueText"] = number + " " + ((string)item["ValueText"] ?? "").Split(' ').Last();
                    return true;
                case 3:
                case 4:
                    item["ValueType3"] = action ?? "";
                    return true;
                case 7:
                case 8:
                    var values = new JsonObject();
                    var pairs = (action ?? "").Split(',').Select(x => x.Split('|')).Where(x => x.Length == 2 && int.TryParse(x[0], out _));
                    foreach (var pair in pairs)
                        values[pair[1]] = int.Parse(pair[0]);
                    var chosen = values.Count(x => (int)x.Value == 1);
                    var allowed = (int)item["DesignType"] == 8
                        ? chosen >= ((int?)item["MinValue"] ?? 0) && chosen <= ((int?)item["MaxValue"] ?? values.Count)
                        : chosen == 1;
                    if (!allowed)
                        return false;
                    item["ValueType" + item["DesignType"]] = values;
                    return true;
            }
            return (int)item["DesignType"] == 0;
        }
    }

    class Player
    {
        public JsonObject Info;
        public JsonArray Menu, Progs, Imports;
        public string Pin, Mode = "Playing", Effect = "", Version = "";
        public int Next;
        public List<Entry> List = new();
        public List<Request> Requests = new();
        public HashSet<string> Linked = new(), ImportsDone = new();
        public Dictionary<string, byte[]> Media = new();
        public List<string> OnPlayer = new();
        public string Id => (string)Info["playerid"];
        public string Region => (string)Info["regiocode"];

        public JsonObject Find(string type) => Server.Walk(Menu).FirstOrDefault(x => (string)x["Type"] == type);

        public void Add(Track track) => List.Add(new Entry { PlaylistId = "pl" + ++Next, Track = track, Status = 2 });

        // Replacing: what plays and what is queued make way for the new list.
        public void Clear()
        {
            List.RemoveAll(x => x.Status == 2);
            foreach (var entry in List)
                entry.Status = 0;
        }

        // The player always plays the first queued entry when nothing else plays.
        public void Fix()
        {
            if (!List.Any(x => x.Status == 1) && List.FirstOrDefault(x => x.Status == 2) is Entry queued)
                queued.Status = 1;
        }

        public JsonObject Status()
        {
            var kind = Find("restrictiontype")?["ValueType7"]?.AsObject().FirstOrDefault(x => (int)x.Value == 1).Key;
            return new JsonObject
            {
                ["playlist"] = new JsonArray(List.Select(x => (JsonNode)new JsonObject
                {
                    ["id"] = x.Track.Id, ["artist"] = x.Track.Artist, ["title"] = x.Track.Title, ["filetype"] = x.Track.Type,
                    ["statusid"] = x.Status, ["playlistID"] = x.PlaylistId,
                    ["status"] = x.Status == 0 ? "Played" : x.Status == 1 ? Mode : "Queued", ["time"] = x.Track.Time, ["bpm"] = x.Track.Bpm.ToString()
                }).ToArray()),
                ["requests"] = new JsonArray(Requests.AsEnumerable().Reverse().Select(x => (JsonNode)new JsonObject
                {
                    ["senderID"] = x.Sender, ["songid"] = x.Track.Id, ["artist"] = x.Track.Artist, ["title"] = x.Track.Title, ["filetype"] = x.Track.Type,
                    ["statusID"] = 0, ["status"] = "Waiting", ["requestCount"] = x.Count, ["time"] = x.Track.Time, ["bpm"] = x.Track.Bpm.ToString()
                }).ToArray()),
                ["settings"] = new JsonObject
                {
                    ["pincodeactivate"] = Pin != "", ["pincode"] = Pin, ["volume"] = (int?)Find("volume")?["ValueType2"] ?? 0,
                    ["state"] = Mode, ["soundeffect"] = Effect, ["appversion"] = Version
                },
                ["restrictions"] = new JsonObject
                {
                    ["type"] = kind, ["type0"] = (bool?)Find("type0")?["ValueType1"] ?? true, ["type1"] = (bool?)Find("type1")?["ValueType1"] ?? true,
                    ["type2"] = (bool?)Find("type2")?["ValueType1"] ?? true, ["list"] = (string)Find("restrictionlist")?["ValueType3"] ?? ""
                },
                ["media"] = new JsonArray(OnPlayer.Select(x => (JsonNode)x).ToArray())
            };
        }
    }
}
