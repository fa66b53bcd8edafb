// Stand-in for the Kanga player server. No server is reached: CreatePlayer makes the player
// record here, keeps it in PlayerPrefs and reports the new id.
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace Kanga
{
    public class PlayerServer
    {
        private const string PLAYER_ID_KEY = "kanga_player_id";
        private const string PLAYER_RECORD_KEY = "kanga_player_record";

        public event Action<string> PlayerCreated;

        public void CreatePlayer(Hashtable data)
        {
            string id = Guid.NewGuid().ToString("N");
            var record = new Hashtable(data ?? new Hashtable());
            record["id"] = id;
            string json = JsonConvert.SerializeObject(record);
            PlayerPrefs.SetString(PLAYER_ID_KEY, id);
            PlayerPrefs.SetString(PLAYER_RECORD_KEY, json);
            Debug.Log("[kanga] player created " + json);
            if (PlayerCreated != null)
            {
                PlayerCreated(id);
            }
        }

        public string GetPlayerID()
        {
            string id = PlayerPrefs.GetString(PLAYER_ID_KEY, "");
            return id == "" ? null : id;
        }
    }
}
