/*
 * Builds a playlist from a JSON object with a Title and a SongIndexes array, filling the count and
 * a comma-joined index string.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuanoRia
{
    public class ImportList : PlaylistModel
    {
        public List<int> SongIndexesList { get; set; }

        public ImportList(JObject jObject)
        {
            Title = (string)jObject["Title"];
            SongIndexesList = new List<int>();
            foreach(int index in (JArray)jObject["SongIndexes"])
            {
                SongIndexesList.Add(index);
            }
            SongCount = SongIndexesList.Count();
            // E.g. [4, 7, 9] becomes "4,7,9".
            SongIndexes = String.Join(",", SongIndexesList);
        }
    }
}
