/*
 * Base for player controllers: each frame after Configure, the subclass's CheckInput result is
 * written into the player info's isInputActive.
 */
using Core.Utils;
using UI;

public abstract class ARPlayerController : BaseBehaviour
{
    protected PlayerInfo m_info;

    public abstract bool CheckInput();

    protected override void Update()
    {
        base.Update();

        if (m_info != null)
        {
            m_info.isInputActive = CheckInput();
        }
    }

    public virtual void Configure(PlayerInfo info)
    {
        m_info = info;
    }
}
