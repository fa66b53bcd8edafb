/*
 * Maps ScreenID values to prefabs set in the inspector and passes them to the base ScreenManager's
 * PushScreen and ReplaceScreen through the singleton instance. Game failure and level completion,
 * subscribed in Awake and removed in OnDestroy, push the game-over and level-complete screens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's screen manager: opens screens by ScreenID, from the prefab registered for each id.
/// </summary>
public class PlankScreenManager : UI.ScreenManager
{
    [Serializable]
    public class ScreenPrefab
    {
        public ScreenID id;
        public UI.Screen prefab;
    }

    [SerializeField]
    private List<ScreenPrefab> m_screenPrefabs = new List<ScreenPrefab>();

    protected override void Awake()
    {
        base.Awake();
        GameEvents.Failed += HandleFailed;
        GameEvents.LevelComplete += HandleLevelComplete;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.Failed -= HandleFailed;
        GameEvents.LevelComplete -= HandleLevelComplete;
    }

    private void HandleFailed()
    {
        // Uses the default hideCurrent, so the screen underneath is hidden.
        PushScreen(ScreenID.GAMEOVER_SCREEN);
    }

    private void HandleLevelComplete()
    {
        PushScreen(ScreenID.LEVEL_COMPLETE_SCREEN);
    }

    public static UI.Screen PushScreen(ScreenID id, bool hideCurrent = true)
    {
        return Instance.PushScreen(GetPrefab(id), hideCurrent);
    }

    public static UI.Screen ReplaceScreen(ScreenID id, bool hideCurrent = true)
    {
        return Instance.ReplaceScreen(GetPrefab(id), hideCurrent);
    }

    private static UI.Screen GetPrefab(ScreenID id)
    {
        // With duplicate ids the first entry wins; for an unregistered id Find returns null and
        // reading prefab throws a NullReferenceException.
        return GetTypedInstance<PlankScreenManager>().m_screenPrefabs.Find(entry => entry.id == id).prefab;
    }
}
