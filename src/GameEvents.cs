/*
 * A static event hub where gameplay code calls a Send method and every handler subscribed with +=
 * runs synchronously, in subscription order, with the arguments given. Because the events are
 * static, subscriptions are shared across the whole app and outlive scenes until removed with -=.
 * Each Send method first checks for null, since an event with no subscribers is null and invoking
 * it would throw. If a handler throws, the later handlers are skipped and the exception reaches
 * the caller of Send.
 */
using UnityEngine;

public class GameEvents
{
    /// <summary>
    /// One-int signature; Perfect forwards whatever count the caller supplies, without changing it.
    /// </summary>
    public delegate void EventIntDelegate(int param);
    public static event EventIntDelegate Perfect;
    /// <summary>
    /// Handlers run on the caller's thread and finish before this method returns, so the sender can
    /// rely on their side effects afterwards.
    /// </summary>
    public static void SendPerfectEvent(int consecutivePerfects) {
        if (Perfect != null) {
            Perfect(consecutivePerfects);
        }
    }

    /// <summary>
    /// Signature shared only by MadeIt; the side flag and combo are forwarded exactly as given.
    /// </summary>
    public delegate void MadeItDelegate(int score, ScoreMarker.Grade grade, bool side, int perfectCombo);
    public static event MadeItDelegate MadeIt;
    /// <summary>
    /// perfectCombo defaults to 0, so a call like SendMadeItEvent(10, grade, true) delivers 10,
    /// grade, true, 0 to each handler.
    /// </summary>
    public static void SendMadeItEvent(int score, ScoreMarker.Grade grade, bool side, int perfectCombo = 0) {
        if (MadeIt != null) {
            MadeIt(score, grade, side, perfectCombo);
        }
    }

    /// <summary>
    /// ARDelegate is reused by ARMadeIt, ARFailed, ARGameOver, ARPlayerStartedFalling and
    /// ARPlayerRespawned, each passing along the PlayerInfo reference it was handed.
    /// </summary>
    public delegate void ARDelegate(PlayerInfo info);
    public static event ARDelegate ARMadeIt;
    public static void SendARMadeItEvent(PlayerInfo info) {
        if (ARMadeIt != null) {
            ARMadeIt(info);
        }
    }

    /// <summary>
    /// Same signature as ARMadeIt but a separate invocation list, so subscribing to one does not
    /// subscribe to the other.
    /// </summary>
    public static event ARDelegate ARFailed;
    public static void SendARFailedEvent(PlayerInfo info) {
        if (ARFailed != null) {
            ARFailed(info);
        }
    }

    public static event ARDelegate ARGameOver;
    public static void SendARGameOverEvent(PlayerInfo info) {
        if (ARGameOver != null) {
            ARGameOver(info);
        }
    }

    public static event ARDelegate ARPlayerStartedFalling;
    public static void SendARPlayerStartedFallingEvent(PlayerInfo info) {
        if (ARPlayerStartedFalling != null) {
            ARPlayerStartedFalling(info);
        }
    }

    public static event ARDelegate ARPlayerRespawned;
    public static void SendARPlayerRespawnedEvent(PlayerInfo info) {
        if (ARPlayerRespawned != null) {
            ARPlayerRespawned(info);
        }
    }

    /// <summary>
    /// Parameterless signature used by most events here; handlers get no data and must read any
    /// state they need from elsewhere.
    /// </summary>
    public delegate void EventDelegate();
    public static event EventDelegate StartGame;
    public static void SendStartEvent() {
        if (StartGame != null) {
            StartGame();
        }
    }

    public static event EventDelegate StartARGame;
    public static void SendARStartEvent() {
        if (StartARGame != null) {
            StartARGame();
        }
    }

    public static event EventDelegate GameOver;
    public static void SendGameOverEvent() {
        if (GameOver != null) {
            GameOver();
        }
    }

    public static event EventDelegate LevelComplete;
    public static void SendLevelCompleteEvent() {
        if (LevelComplete != null) {
            LevelComplete();
        }
    }

    /// <summary>
    /// A handler added twice is also invoked twice, and one -= removes only one of those
    /// subscriptions.
    /// </summary>
    public static event EventDelegate Reset;
    public static void SendResetEvent() {
        if (Reset != null) {
            Reset();
        }
    }

    public static event EventDelegate ScoreUpdated;
    public static void SendScoreUpdatedEvent() {
        if (ScoreUpdated != null) {
            ScoreUpdated();
        }
    }

    public static event EventDelegate ShowTapeMeasure;
    public static void SendShowTapeMeasureEvent() {
        if (ShowTapeMeasure != null) {
            ShowTapeMeasure();
        }
    }

    public static event EventDelegate StartTutorial;
    public static void SendStartTutorialEvent() {
        if (StartTutorial != null) {
            StartTutorial();
        }
    }

    public static event EventDelegate EndTutorial;
    public static void SendEndTutorialEvent() {
        if (EndTutorial != null) {
            EndTutorial();
        }
    }

    public static event EventDelegate Continue;
    public static void SendContinueEvent() {
        if (Continue != null) {
            Continue();
        }
    }

    public static event EventDelegate Failed;
    public static void SendFailedEvent() {
        if (Failed != null) {
            Failed();
        }
    }

    public static event EventDelegate BonusCollected;
    public static void SendBonusCollectedEvent() {
        if (BonusCollected != null) {
            BonusCollected();
        }
    }

    public static event EventDelegate KeyCollected;
    public static void SendKeyCollectedEvent() {
        if (KeyCollected != null) {
            KeyCollected();
        }
    }

    public static event EventDelegate NewWorldUnlocked;
    public static void SendNewWorldUnlockedEvent() {
        if (NewWorldUnlocked != null) {
            NewWorldUnlocked();
        }
    }

    public static event EventDelegate SwappedWorlds;
    public static void SendSwappedWorldsEvent() {
        if (SwappedWorlds != null) {
            SwappedWorlds();
        }
    }

    /// <summary>
    /// Carries the selected PlayerModelAccessor and its locked flag, passed through unchanged.
    /// </summary>
    public delegate void EventItemDelegate(PlayerModelAccessor param, bool locked);
    public static event EventItemDelegate SelectedItem;
    public static void SendSelectedItemEvent(PlayerModelAccessor item, bool locked) {
        if (SelectedItem != null) {
            SelectedItem(item, locked);
        }
    }

    /// <summary>
    /// Like the other parameterless events, firing with no subscribers does nothing and the call is
    /// not queued for later subscribers.
    /// </summary>
    public static event EventDelegate NoAdsBought;
    public static void SendNoAdsBoughtEvent() {
        if (NoAdsBought != null) {
            NoAdsBought();
        }
    }

    public static event EventDelegate ArrivedAtPlatform;
    public static void SendArrivedAtPlatformEvent() {
        if (ArrivedAtPlatform != null) {
            ArrivedAtPlatform();
        }
    }

    public static event EventDelegate PlankHitPlatform;
    public static void SendPlankHitPlatformEvent() {
        if (PlankHitPlatform != null) {
            PlankHitPlatform();
        }
    }

    /// <summary>
    /// Carries a FollowController reference; AnimalUnlocked and AnimalUnlockAnimComplete share this
    /// signature.
    /// </summary>
    public delegate void EventFollowControllerDelegate(FollowController followController);
    public static event EventFollowControllerDelegate AnimalUnlocked;
    public static void SendAnimalUnlockedEvent(FollowController followController) {
        if (AnimalUnlocked != null) {
            AnimalUnlocked(followController);
        }
    }
    /// <summary>
    /// A separate event from AnimalUnlocked, so its handlers run only when this Send method is
    /// called.
    /// </summary>
    public static event EventFollowControllerDelegate AnimalUnlockAnimComplete;
    public static void SendAnimalUnlockAnimCompleteEvent(FollowController followController) {
        if (AnimalUnlockAnimComplete != null) {
            AnimalUnlockAnimComplete(followController);
        }
    }

    /// <summary>
    /// Parameterless like the others; only handlers subscribed at the moment of the call are
    /// invoked.
    /// </summary>
    public static event EventDelegate TinyPlank;
    public static void SendTinyPlankEvent() {
        if (TinyPlank != null) {
            TinyPlank();
        }
    }
}
