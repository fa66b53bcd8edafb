using System.Collections;
using Core.Utils;

/// <summary>
/// The player's record on the player server: created on the first start, its id kept in saved
/// data under "player_id" by the server's reply.
/// </summary>
public class PlayerHandler : MonoSingleton<PlayerHandler>
{
    protected Kanga.PlayerServer m_playerServer;

    protected override void Init()
    {
        m_playerServer = new Kanga.PlayerServer();
        m_playerServer.PlayerCreated += HandlePlayerCreated;
    }

    protected override void Start()
    {
        base.Start();

        if (string.IsNullOrEmpty(GetPlayerID()))
        {
            CreatePlayer();
        }
    }

    protected virtual void CreatePlayer()
    {
        m_playerServer.CreatePlayer(new Hashtable());
    }

    private void HandlePlayerCreated(string playerID)
    {
        SaveDataManager.SetString("player_id", playerID);
    }

    public string GetPlayerID()
    {
        return SaveDataManager.GetString("player_id");
    }
}
