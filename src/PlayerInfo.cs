/*
 * Per-player state that ARPlayerPawn reads and changes each frame once play starts: the State,
 * platform and bridge references, and flags such as isFacingPlatform. New instances get only an
 * index and active platform.
 */
using Core.Utils;
using System;
using UnityEngine;

/// <summary>
/// PlayerInfo.
/// 
/// Data class containing the relevant information about players (except pawns).
/// </summary>
[Serializable]
public class PlayerInfo
{
    /// <summary>
    /// Pawn cycle: IDLE to JUMPING and back to IDLE, then DROPPING to WALKING, ending IDLE on
    /// success or FALLING otherwise.
    /// </summary>
    public enum State
    {
        WALKING,
        JUMPING,
        IDLE,
        DROPPING,
        FALLING
    }
    
    public bool isLocal;
    public bool isScaling;
    public bool isHost;
    public bool isInputActive;
    /// <summary>
    /// The pawn's Update does nothing while this is true; its start-game handler clears it.
    /// </summary>
    public bool isWaitingForGameStart = true;
    public bool isFacingPlatform;
    public int playerIndex;
    public int numPlatforms;
    public float walkSpeed = 4;
    public float initialWalkSpeed = 4;
    public ARBridge.Result plankLengthState;
    public State state = State.IDLE;
    public ScoreMarker.Grade plankQuality = ScoreMarker.Grade.NONE;
    public ARBridge activeBridge
    {
        get;
        set;
    }
    public PlatformBase activePlatform
    {
        get;
        set;
    }
    public PlatformBase nextPlatform
    {
        get;
        set;
    }

    public PlayerInfo(int index, PlatformBase platform)
    {
        playerIndex = index;
        activePlatform = platform;
    }
}
