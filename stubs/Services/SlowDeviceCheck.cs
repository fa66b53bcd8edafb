// Stand-in for the slow-device check (frame-rate measurement that lowers quality on slow devices).
// Nothing is rendered, so nothing is measured: the check is only marked done.
namespace Core.Utils
{
    public static class SlowDeviceCheck
    {
        private static bool s_checked;

        public static bool IsCheckNeeded()
        {
            return !s_checked;
        }

        public static void StartCheck(bool force)
        {
            s_checked = true;
        }
    }
}
