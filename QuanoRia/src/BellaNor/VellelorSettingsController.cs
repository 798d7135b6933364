/*
 * Sends setting changes to the current player's userdata endpoint over the parent's HttpClient.
 * The three SetSetting overloads all go through SendRequest and return whether the server answered
 * with a 2xx status.
 */
using QuanoRia;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BellaNor
{
    public class VellelorSettingsController
    {
        BellaNorController bellaNor;

        public VellelorSettingsController(BellaNorController parent)
        {
            bellaNor = parent;
        }

        public async Task<bool> SetSetting(string type)
        {
            return await SendRequest(type, null);
        }

        public async Task<bool > SetSetting(string type, string action)
        {
            return await SendRequest(type, action);
        }

        /// <summary>
        /// Encodes each pair as value|key, joined by commas in dictionary enumeration order:
        /// {"a":1,"b":2} gives "1|a,2|b". An empty dictionary yields an empty string, so no action
        /// is sent.
        /// </summary>
        public async Task<bool> SetSetting(string type, Dictionary<string, int> dictionary)
        {
            List<string> entries = new List<string>();
            foreach (var item in dictionary)
            {
                entries.Add($"{item.Value}|{item.Key}");
            }

            var action = string.Join(",", entries);

            return await SendRequest(type, action);
        }

        /// <summary>
        /// action is omitted when null or empty. Returns false for a non-2xx status or any
        /// exception, including a null CurrentPlayer, and makes no login check.
        /// </summary>
        async Task<bool> SendRequest(string type, string action)
        {
            try
            {
                var dict = new List<KeyValuePair<string, string>>()
                {
                        new KeyValuePair<string, string>("type", type),
                        new KeyValuePair<string, string>("sender", App.User.SenderName),
                        new KeyValuePair<string, string>("senderid", App.User.UUID)
                };


                if(!string.IsNullOrEmpty(action))
                {
                         dict.Add(new KeyValuePair<string, string>("action", action));
                }


                var content = new FormUrlEncodedContent(dict.ToArray());

                using (var response = await bellaNor.HttpClient.PutAsync(
                String.Format("players/{0}/userdata", bellaNor.CurrentPlayer.PlayerId), content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
            }

            return false;
        }
    }
}
