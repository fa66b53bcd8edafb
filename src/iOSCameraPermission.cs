/*
 * Declares a static camera-permission method whose body does nothing.
 */
using UnityEngine;

public static class iOSCameraPermission
{
    public static void VerifyPermission(string gameObjectName, string callbackName)
    {
    }
}
