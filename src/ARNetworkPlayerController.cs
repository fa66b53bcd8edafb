/*
 * Player controller for the remote player. Its input counts as active between the network
 * PlankStarted and PlankDone events, and the size reported with PlankDone is applied to that
 * player's active bridge.
 */
using Core.Utils;
using UI;
using UnityEngine.Networking;

public class ARNetworkPlayerController : ARPlayerController
{
    private bool m_input;

    protected override void Awake()
    {
        base.Awake();

        NetworkEvents.PlankStarted += PlankStarted;
        NetworkEvents.PlankDone += PlankDone;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        NetworkEvents.PlankStarted -= PlankStarted;
        NetworkEvents.PlankDone -= PlankDone;
    }

    private void PlankStarted()
    {
        m_input = true;
    }

    private void PlankDone(float size)
    {
        m_input = false;

        m_info.activeBridge.SetARBridgeSize(size);
    }

    public override bool CheckInput()
    {
        return m_input;
    }

    public override void Configure(PlayerInfo info)
    {
        base.Configure(info);

        info.isLocal = false;

        if (ARGameplay.s_gameType == ARGameplay.GameType.MULTIPLAYER)
        {
            // The remote player is host exactly when this device is not; outside multiplayer
            // isHost is left as it was.
            m_info.isHost = !(EllavioNetworkManager.singleton as EllavioNetworkManager).ImHost;
        }
    }
}
