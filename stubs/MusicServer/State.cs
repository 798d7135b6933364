// Stand-in for the music server's players, catalogue and commands: the state the HTTP API answers from.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace MusicServer
{
    record Track(int Id, string Artist, string Title, string Time, int Bpm, int Type, int Genre, int Year, string Region);

    class Entry { public string Pid; public Track T; public int S; }

    class Request { public Track T; public string Sender; public int Count; }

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
            foreach (var g in seed["genres"].AsArray()) Genres[(int)g[0]] = (string)g[1];
            foreach (var (region, r) in seed["regions"].AsObject())
            {
                Regions.Add(region);
                foreach (var t in r["tracks"].AsArray())
                    Tracks[(int)t[0]] = new Track((int)t[0], (string)t[1], (string)t[2], (string)t[3], (int)t[4], (int)t[5], (int)t[6], (int)t[7], region);
            }
            foreach (var n in Server.Walk(seed["proglists"])) { n["SubItems"] ??= new JsonArray(); n["Color"] ??= false; }
            foreach (var n in Server.Walk(seed["soundeffects"])) n["SubItems"] ??= new JsonArray();
            foreach (JsonObject po in seed["players"].AsArray())
            {
                var p = new Player { Info = (JsonObject)seed["player"].DeepClone(), Menu = seed["menu"].DeepClone().AsArray(), Progs = seed["proglists"].DeepClone().AsArray() };
                foreach (var (k, v) in po) if (!k.StartsWith("_")) p.Info[k] = v.DeepClone();
                p.Pin = (string)po["_pincode"] ?? "";
                p.Imports = (po["_imports"] ?? new JsonArray()).DeepClone().AsArray();
                foreach (var id in po["_playlist"].AsArray()) p.Add(Tracks[(int)id]);
                foreach (var r in po["_requests"]?.AsArray() ?? new JsonArray())
                    p.Requests.Add(new Request { T = Tracks[(int)r[0]], Sender = (string)r[1], Count = (int)r[2] });
                p.Fix();
                Players[p.Id] = p;
            }
        }

        // A PUT players/{id}/userdata from a linked sender; false when the player cannot do it.
        public bool Command(Player p, string type, IFormCollection f)
        {
            string a = f["action"];
            int.TryParse(a, out var num);
            var e = p.List.FirstOrDefault(x => x.Pid == a && x.S == 2);
            var i = e == null ? -1 : p.List.IndexOf(e);
            switch (type)
            {
                case "app_version": p.Version = a; return true;
                case "player_play": p.Mode = "Playing"; return true;
                case "player_pauze": p.Mode = "Paused"; return true;
                case "player_stop": p.Mode = "Stopped"; return true;
                case "player_next":
                    var cur = p.List.FirstOrDefault(x => x.S == 1);
                    if (cur == null) return false;
                    cur.S = 0;
                    return true;
                case "soundeffect":
                    if (!Server.Walk(Seed["soundeffects"]).Any(n => (string)n["LoadName"] == a)) return false;
                    p.Effect = a;
                    return true;
                case "playlist_playnext":
                    if (e != null) p.List.Remove(e);
                    else if (Tracks.TryGetValue(num, out var t)) e = new Entry { Pid = "pl" + ++p.Next, T = t, S = 2 };
                    else return false;
                    p.List.Insert(p.List.FindLastIndex(x => x.S != 2) + 1, e);
                    return true;
                case "playlist_move_up":
                case "playlist_move_down":
                    var j = i + (type == "playlist_move_up" ? -1 : 1);
                    if (e == null || j < 0 || j >= p.List.Count || p.List[j].S != 2) return e != null;
                    (p.List[i], p.List[j]) = (p.List[j], p.List[i]);
                    return true;
                case "playlist_delete": return p.List.Remove(p.List.FirstOrDefault(x => x.Pid == a));
                case "accept_request":
                    var rq = p.Requests.FirstOrDefault(x => x.T.Id.ToString() == f["songid"]);
                    if (rq == null) return false;
                    p.Requests.Remove(rq);
                    if (a == "True") p.Add(rq.T);
                    return true;
                case "importlists_ready": p.ImportsDone.Add(f["senderid"]); return true;
                case "proglist_add":
                case "proglist_replace":
                    var prog = Server.Walk(p.Progs).FirstOrDefault(n => a != null && (string)n["LoadName"] == a);
                    if (prog == null) return false;
                    if (type == "proglist_replace") { p.Clear(); foreach (var n in Server.Walk(p.Progs)) n["Color"] = false; }
                    prog["Color"] = true;
                    foreach (var id in prog["SongIds"].AsArray()) p.Add(Tracks[(int)id]);
                    return true;
                case "favoritelist":
                    var ids = (a ?? "").Split(',').Where(x => int.TryParse(x, out var n) && Tracks.ContainsKey(n)).Select(int.Parse).ToList();
                    if (ids.Count == 0) return false;
                    if (f["mode"] == "0")
                    {
                        string sender = f["sender"], name = f["name"];
                        var nextId = Server.Walk(p.Progs).Max(n => (int)n["Id"]) + 1;
                        var box = p.Progs.Cast<JsonObject>().FirstOrDefault(n => (string)n["Name"] == sender && n["LoadName"] == null);
                        if (box == null) p.Progs.Add(box = new JsonObject { ["Id"] = nextId++, ["Name"] = sender, ["Color"] = false, ["SubItems"] = new JsonArray() });
                        var subs = box["SubItems"].AsArray();
                        subs.Remove(subs.FirstOrDefault(n => (string)n["Name"] == name));
                        subs.Add(new JsonObject { ["Id"] = nextId, ["Name"] = name, ["LoadName"] = sender + "/" + name, ["Color"] = false,
                            ["SubItems"] = new JsonArray(), ["SongIds"] = new JsonArray(ids.Select(x => (JsonNode)x).ToArray()) });
                        return true;
                    }
                    if (f["mode"] == "2") p.Clear();
                    foreach (var id in ids) p.Add(Tracks[id]);
                    return true;
                case "media_download":
                    if (a == null || !p.Media.ContainsKey(a)) return false;
                    p.OnPlayer.Add(a);
                    if (f["playlist"] == "True") p.Add(new Track(0, f["sender"], a, "0:10", 0, 1, 0, 0, p.Region));
                    return true;
            }
            // Any other type is a menu item's: its new value is kept.
            var item = p.Find(type);
            if (item == null) return false;
            switch ((int)item["DesignType"])
            {
                case 1:
                    if (!bool.TryParse(a, out var on)) return false;
                    item["ValueType1"] = on;
                    return true;
                case 2:
                    if (!int.TryParse(a, out _)) return false;
                    item["ValueType2"] = num;
                    item["ValueText"] = num + " " + ((string)item["ValueText"] ?? "").Split(' ').Last();
                    return true;
                case 3:
                case 4:
                    item["ValueType3"] = a ?? "";
                    return true;
                case 7:
                case 8:
                    var dic = new JsonObject();
                    foreach (var kv in (a ?? "").Split(',').Select(x => x.Split('|')).Where(x => x.Length == 2 && int.TryParse(x[0], out _))) dic[kv[1]] = int.Parse(kv[0]);
                    var ones = dic.Count(x => (int)x.Value == 1);
                    if ((int)item["DesignType"] == 8 ? ones < ((int?)item["MinValue"] ?? 0) || ones > ((int?)item["MaxValue"] ?? dic.Count) : ones != 1) return false;
                    item["ValueType" + item["DesignType"]] = dic;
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

        public JsonObject Find(string type) => Server.Walk(Menu).FirstOrDefault(n => (string)n["Type"] == type);

        public void Add(Track t) => List.Add(new Entry { Pid = "pl" + ++Next, T = t, S = 2 });

        // Replacing: what plays and what is queued make way for the new list.
        public void Clear()
        {
            List.RemoveAll(x => x.S == 2);
            foreach (var x in List) x.S = 0;
        }

        // The player always plays the first queued entry when nothing else plays.
        public void Fix()
        {
            if (!List.Any(x => x.S == 1) && List.FirstOrDefault(x => x.S == 2) is Entry q) q.S = 1;
        }

        public JsonObject Status()
        {
            var kind = Find("restrictiontype")?["ValueType7"]?.AsObject().FirstOrDefault(x => (int)x.Value == 1).Key;
            return new JsonObject
            {
                ["playlist"] = new JsonArray(List.Select(x => (JsonNode)new JsonObject
                {
                    ["id"] = x.T.Id, ["artist"] = x.T.Artist, ["title"] = x.T.Title, ["filetype"] = x.T.Type, ["statusid"] = x.S,
                    ["playlistID"] = x.Pid, ["status"] = x.S == 0 ? "Played" : x.S == 1 ? Mode : "Queued", ["time"] = x.T.Time, ["bpm"] = x.T.Bpm.ToString()
                }).ToArray()),
                ["requests"] = new JsonArray(Requests.AsEnumerable().Reverse().Select(r => (JsonNode)new JsonObject
                {
                    ["senderID"] = r.Sender, ["songid"] = r.T.Id, ["artist"] = r.T.Artist, ["title"] = r.T.Title, ["filetype"] = r.T.Type,
                    ["statusID"] = 0, ["status"] = "Waiting", ["requestCount"] = r.Count, ["time"] = r.T.Time, ["bpm"] = r.T.Bpm.ToString()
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
