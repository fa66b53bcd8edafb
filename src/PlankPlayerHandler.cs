/*
 * Creates the server player record with the current FTUE A/B test group ID stored under the test's
 * client name, and exposes a typed Instance.
 */
using Core.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlankPlayerHandler : PlayerHandler
{
    /// <summary>
    /// Hides the base Instance by returning the shared PlayerHandler singleton as this type.
    /// </summary>
    public static new PlankPlayerHandler Instance
    {
        get { return MonoSingleton<PlayerHandler>.GetTypedInstance<PlankPlayerHandler>(); }
    }

    protected override void CreatePlayer()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add(FTUEABGameSettings.AB_TEST_CLIENT_NAME, MonoSingleton<FTUEABGameSettings>.Instance.GetCurrentGroupID());
        // The dictionary is copied into a Hashtable, which is the form CreatePlayer takes.
        Hashtable data = new Hashtable(dict);
        m_playerServer.CreatePlayer(data);
    }
}
