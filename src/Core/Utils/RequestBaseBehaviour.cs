namespace Core.Utils
{
    /// <summary>
    /// Base of behaviours that request remote content (the cross-promotion widget). Its
    /// lifecycle messages are BaseBehaviour's.
    /// </summary>
    public class RequestBaseBehaviour : BaseBehaviour
    {
    }
}
