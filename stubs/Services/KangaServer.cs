// Stand-in for the Kanga backend and its sign-in. No server is reached: the signed-in player is
// this device, with an id derived from SystemInfo.deviceUniqueIdentifier.
using System.Security.Cryptography;
using System.Text;
using Core.Utils;
using UnityEngine;

namespace Kanga
{
    public class AuthPlayer
    {
        public string authPlayerId;
    }

    public class AuthDetails
    {
        public string authGameEditionVersion;
    }

    public class Server : MonoSingleton<Server>
    {
        // Devices only play each other when their editions match.
        private const string GAME_EDITION_VERSION = "1.0.11";

        private AuthPlayer m_authPlayer;
        private AuthDetails m_authDetails;

        public AuthDetails AuthDetails
        {
            get { return m_authDetails; }
        }

        protected override void Init()
        {
            m_authPlayer = new AuthPlayer { authPlayerId = DeviceToPlayerId(SystemInfo.deviceUniqueIdentifier) };
            m_authDetails = new AuthDetails { authGameEditionVersion = GAME_EDITION_VERSION };
            Debug.Log("[kanga] signed in player=" + m_authPlayer.authPlayerId + " edition=" + GAME_EDITION_VERSION);
        }

        public AuthPlayer GetAuthPlayer()
        {
            return m_authPlayer;
        }

        /// <summary>
        /// The same device always gets the same id: 16 hex digits of its identifier's hash.
        /// </summary>
        private static string DeviceToPlayerId(string deviceId)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(deviceId ?? ""));
                var id = new StringBuilder();
                for (int i = 0; i < 8; i++)
                {
                    id.Append(hash[i].ToString("x2"));
                }
                return id.ToString();
            }
        }
    }
}
