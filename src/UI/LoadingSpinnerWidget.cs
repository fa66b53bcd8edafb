using Core.Utils;

namespace UI
{
    /// <summary>
    /// The spinner shown while content loads; the prefab animates it.
    /// </summary>
    public class LoadingSpinnerWidget : BaseBehaviour
    {
    }
}
