// Stand-in for the Kanga player server. No server is reached: CreatePlayer makes the player
// record here, prints it and reports the new id.
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace Kanga
{
    public class PlayerServer
    {
        public event Action<string> PlayerCreated;

        public void CreatePlayer(Hashtable data)
        {
            string id = Guid.NewGuid().ToString("N");
            var record = new Hashtable(data ?? new Hashtable());
            record["id"] = id;
            Debug.Log("[kanga] player created " + JsonConvert.SerializeObject(record));
            if (PlayerCreated != null)
            {
                PlayerCreated(id);
            }
        }
    }
}
