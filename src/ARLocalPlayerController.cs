/*
 * Player controller for the player on this device. Its input flag follows the last press event,
 * and Configure marks the info as local and works out whether this device is host.
 */
using Core.Utils;
using UI;
using UnityEngine;
using UnityEngine.Networking;

public class ARLocalPlayerController : ARPlayerController
{
    private bool m_touch;

    protected override void Awake()
    {
        base.Awake();

        InputEvents.Input += HandleInputEvent;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        InputEvents.Input -= HandleInputEvent;
    }

    private void HandleInputEvent(InputEvents.PressType press)
    {
        // Only a DOWN press sets the flag, and any other press type clears it.
        m_touch = (press == InputEvents.PressType.DOWN);
    }

    public override bool CheckInput()
    {
        return m_touch;
    }

    public override void Configure(PlayerInfo info)
    {
        base.Configure(info);

        info.isLocal = true;

        if ( ARGameplay.s_gameType == ARGameplay.GameType.MULTIPLAYER )
        {
            m_info.isHost = (EllavioNetworkManager.singleton as EllavioNetworkManager).ImHost;
        }
        else
        {
            // Outside multiplayer the local player is always host.
            m_info.isHost = true;
        }
    }
}
