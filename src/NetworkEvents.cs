/*
 * Static events pass network happenings to any listener: connections, errors, game phases, map
 * transforms, plank results, rematch requests and game over. Each Send method raises its event
 * only when the event has subscribers, so sending with no listeners does nothing. Because the
 * events are static, a subscription lasts until it is removed, whatever happens to the object that
 * added it.
 */
using UnityEngine;

//=======================================================================
// Network data passed byt this event messages class
//=======================================================================

public class NetworkEvents
{
    //---------------------------------------------------------------------
    // Delegate
    //---------------------------------------------------------------------

    public delegate void NetworkEvent();
	public delegate void NetworkEventFloat(float f);
    public delegate void NetworkEventInt(int value);
    public delegate void NetworkEventMapMessage(MapMessage m);
	public delegate void NetworkEventString(string s);

    //---------------------------------------------------------------------
    // Events
    //---------------------------------------------------------------------    
    static public event NetworkEvent PlayerConnected;
	/// <summary>
	/// Raised by EllavioNetworkManager.OnClientConnect once this device's client link is up.
	/// </summary>
	static public void SendEventPlayerConnected()
	{
		if (PlayerConnected != null)
			PlayerConnected ();
	}
	

    //---------------------------------------------------------------------
    static public event NetworkEvent CommunicationError;
	/// <summary>
	/// Raised for client disconnects and errors, for a lost link noticed in Update, and when a
	/// host's counted players fall below the requirement.
	/// </summary>
	static public void SendEventCommunicationError()
	{
		if (CommunicationError != null)
			CommunicationError ();
	}

    //---------------------------------------------------------------------
    static public event NetworkEvent GameReady;
    static public void SendEventGameReady()
    {
        if (GameReady != null)
            GameReady();
    }

    //---------------------------------------------------------------------
    static public event NetworkEvent GameStart;
    static public void SendEventGameStart()
    {
        if (GameStart != null)
            GameStart();
    }

    //---------------------------------------------------------------------
    static public event NetworkEvent MapSyncDone;
    static public void SendEventMapSyncDone()
    {
        if (MapSyncDone != null)
            MapSyncDone();
    }

    //---------------------------------------------------------------------
    static public event NetworkEventMapMessage MapTransformReceived;
    /// <summary>
    /// Passes the received MapMessage to listeners unchanged.
    /// </summary>
    static public void SendEventMapTransform(MapMessage mapMessage)
    {
        if (MapTransformReceived != null)
            MapTransformReceived(mapMessage);
    }

    //---------------------------------------------------------------------
    static public event NetworkEvent PlankStarted;
    static public void SendEventPlankStarted()
    {
        if (PlankStarted != null)
            PlankStarted();
    }

    //---------------------------------------------------------------------
    static public event NetworkEventFloat PlankDone;
    /// <summary>
    /// Forwards the plank size exactly as given.
    /// </summary>
    static public void SendEventPlankDone(float size)
    {
        if (PlankDone != null)
            PlankDone(size);
    }

    //---------------------------------------------------------------------
    static public event NetworkEvent RematchRequested;
    static public void SendEventRematchRequested()
    {
        if (RematchRequested != null)
            RematchRequested();
    }

    //---------------------------------------------------------------------
    static public event NetworkEventInt GameOver;
    /// <summary>
    /// Passes the given player id unchanged to every subscriber.
    /// </summary>
    static public void SendEventGameOver(int playerID)
    {
        if (GameOver != null)
            GameOver(playerID);
    }
    //---------------------------------------------------------------------
    static public event NetworkEventString PlayerIdShared;
    /// <summary>
    /// Forwards a shared player id string to listeners.
    /// </summary>
    static public void SendEventSharePlayerId(string playerID)
    {
        if (PlayerIdShared != null)
            PlayerIdShared(playerID);
    }

}
