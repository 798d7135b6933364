/*
 * Holds blacklist and whitelist flags, the allowed media kinds and a list of restriction strings;
 * Player keeps it only in memory.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace QuanoRia
{
    public class Restriction
    {
        public bool Blacklist { get; set; }
        public bool Whitelist { get; set; }

        public bool AllowAudio { get; set; }
        public bool AllowVideo { get; set; }
        public bool AllowKaraoke { get; set; }

        public List<string> Restrictions { get; set; }

        public Restriction()
        {

        }
    }
}
