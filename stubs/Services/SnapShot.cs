// Stand-in for the renderer's canvas capture. Nothing is rendered, so the capture is a blank
// texture, handed back at once.
using System;
using UnityEngine;

namespace Core.Utils
{
    public static class SnapShot
    {
        private const int SNAPSHOT_SIZE = 256;

        public static void TakeCanvasSnapshot(Vector3 viewportPosition, Action<Texture2D> callback)
        {
            Debug.Log("[snapshot] canvas taken at viewport " + viewportPosition);
            callback(new Texture2D(SNAPSHOT_SIZE, SNAPSHOT_SIZE));
        }
    }
}
