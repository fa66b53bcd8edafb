/*
 * Returns the build's version string from UnityEngine.Application, which this class's name
 * shadows.
 */
namespace Core.Utils
{
    public static class Application
    {
        public static string GetApplicationVersion()
        {
            return UnityEngine.Application.version;
        }
    }
}
