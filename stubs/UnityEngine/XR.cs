// Part of the stand-in for the Unity engine: the ARKit plug-in API (UnityEngine.XR.iOS), as a plain simulated device.
// The device is fixed at the world origin, pitched 45 degrees down, 1.3 m above a table plane it finds 0.5 s after a
// fresh run; no camera image, no rendering. Poses and transforms are given in Unity's own coordinates.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.XR.iOS
{
    public enum ARTrackingState { ARTrackingStateNotAvailable, ARTrackingStateLimited, ARTrackingStateNormal }

    public enum ARTrackingStateReason
    {
        ARTrackingStateReasonNone,
        ARTrackingStateReasonInitializing,
        ARTrackingStateReasonExcessiveMotion,
        ARTrackingStateReasonInsufficientFeatures,
        ARTrackingStateReasonRelocalizing,
    }

    public enum ARWorldMappingStatus
    {
        ARWorldMappingStatusNotAvailable,
        ARWorldMappingStatusLimited,
        ARWorldMappingStatusExtending,
        ARWorldMappingStatusMapped,
    }

    public enum UnityARAlignment { UnityARAlignmentGravity, UnityARAlignmentGravityAndHeading, UnityARAlignmentCamera }

    [Flags]
    public enum UnityARPlaneDetection { None = 0, Horizontal = 1, Vertical = 2, HorizontalAndVertical = 3 }

    [Flags]
    public enum ARHitTestResultType : long
    {
        ARHitTestResultTypeExistingPlane = 8,
        ARHitTestResultTypeExistingPlaneUsingExtent = 16,
        ARHitTestResultTypeExistingPlaneUsingGeometry = 32,
    }

    // A point in viewport coordinates: 0..1, y up, as Camera.WorldToViewportPoint gives.
    public struct ARPoint
    {
        public double x;
        public double y;
    }

    public struct UnityARCamera
    {
        public ARTrackingState trackingState;
        public ARTrackingStateReason trackingReason;
        public ARWorldMappingStatus worldMappingStatus;
    }

    // A horizontal plane: transform places the anchor; center (in the anchor's space) and extent (full width x, 0,
    // length z) give the rectangle found.
    public struct ARPlaneAnchor
    {
        public string identifier;
        public Matrix4x4 transform;
        public Vector3 center;
        public Vector3 extent;
    }

    public struct ARHitTestResult
    {
        public ARHitTestResultType type;
        public double distance;
        public Matrix4x4 worldTransform;
        public string anchorIdentifier;
    }

    // The planes a session had found; bytes: "ARWM", version 1, anchor count, then per anchor its identifier,
    // transform (16 floats, column-major), center and extent (3 floats each), little-endian.
    public class ARWorldMap
    {
        internal readonly List<ARPlaneAnchor> m_anchors;

        internal ARWorldMap(IEnumerable<ARPlaneAnchor> anchors) { m_anchors = anchors.ToList(); }

        public byte[] SerializeToByteArray()
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
            {
                w.Write(new[] { (byte)'A', (byte)'R', (byte)'W', (byte)'M' });
                w.Write(1);
                w.Write(m_anchors.Count);
                foreach (ARPlaneAnchor a in m_anchors)
                {
                    w.Write(a.identifier ?? "");
                    for (int i = 0; i < 16; i++) w.Write(a.transform[i]);
                    foreach (Vector3 v in new[] { a.center, a.extent }) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
                }
            }
            return stream.ToArray();
        }

        // Null when the bytes are not a map.
        public static ARWorldMap SerializeFromByteArray(byte[] mapByteArray)
        {
            try
            {
                using (var r = new BinaryReader(new MemoryStream(mapByteArray)))
                {
                    if (new string(r.ReadChars(4)) != "ARWM" || r.ReadInt32() != 1) return null;
                    var anchors = new ARPlaneAnchor[r.ReadInt32()];
                    for (int n = 0; n < anchors.Length; n++)
                    {
                        anchors[n].identifier = r.ReadString();
                        for (int i = 0; i < 16; i++) anchors[n].transform[i] = r.ReadSingle();
                        anchors[n].center = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        anchors[n].extent = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    }
                    return new ARWorldMap(anchors);
                }
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is NullReferenceException || e is OverflowException)
            {
                return null;
            }
        }
    }

    public class ARReferenceImagesSet : ScriptableObject
    {
        public string resourceGroupName;
    }

    public struct ARKitWorldTrackingSessionConfiguration
    {
        public UnityARAlignment alignment;
        public UnityARPlaneDetection planeDetection;
        public bool getPointCloudData;
        public bool enableLightEstimation;
        public bool enableAutoFocus;
        public string referenceImagesGroupName;
        public ARWorldMap worldMap;

        public bool IsSupported => true;
    }

    // The session. Once run it raises ARFrameUpdatedEvent and ARSessionTrackingChangedEvent every frame (from a hidden
    // engine-side object, after the scripts' Update). A fresh run: tracking Limited/Initializing, then Normal at 0.5 s,
    // when the plane is found; mapping NotAvailable, Limited from 0.5 s, Extending from 1.5 s, Mapped from 3 s.
    // A run with a world map: Limited/Relocalizing until 1.5 s, then Normal with the map's planes and Mapped.
    // Running again without a map keeps what was found; the scene's reset (EngineHost.ResetScene) ends the session.
    public class UnityARSessionNativeInterface
    {
        public delegate void ARFrameUpdate(UnityARCamera camera);
        public delegate void ARSessionTrackingChanged(UnityARCamera camera);

        public static event ARFrameUpdate ARFrameUpdatedEvent;
        public static event ARSessionTrackingChanged ARSessionTrackingChangedEvent;

        internal const float PlaneFoundAt = 0.5f, ExtendingAt = 1.5f, MappedAt = 3f, RelocalizedAt = 1.5f;
        internal static readonly Vector3 CameraPosition = Vector3.zero;
        internal static readonly Quaternion CameraRotation = Quaternion.Euler(45f, 0f, 0f);
        internal static readonly Vector3 PlaneCenter = new Vector3(0f, -1.3f, 1.3f), PlaneExtent = new Vector3(1.2f, 0f, 1.2f);

        static readonly UnityARSessionNativeInterface s_session = new UnityARSessionNativeInterface();

        GameObject m_driver;
        bool m_running;
        float m_time;
        int m_planeCount;
        ARWorldMap m_relocalizeTo;
        readonly List<ARPlaneAnchor> m_anchors = new List<ARPlaneAnchor>();
        readonly List<Action<ARWorldMap>> m_mapRequests = new List<Action<ARWorldMap>>();

        public static UnityARSessionNativeInterface GetARSessionNativeInterface() => s_session;

        public void RunWithConfig(ARKitWorldTrackingSessionConfiguration config)
        {
            if (m_driver == null)
            {
                Reset();
                m_driver = new GameObject("ARKit session (stand-in)");
                m_driver.AddComponent<SessionDriver>();
            }
            if (config.worldMap != null)
            {
                m_anchors.Clear();
                m_relocalizeTo = config.worldMap;
                m_time = 0f;
            }
            m_running = true;
        }

        public Matrix4x4 GetCameraPose() => Matrix4x4.TRS(CameraPosition, CameraRotation, Vector3.one);

        // A portrait phone camera: 60 degrees vertical field of view at the screen's aspect.
        public Matrix4x4 GetCameraProjection() => Matrix4x4.Perspective(60f, (float)Screen.width / Screen.height, 0.01f, 30f);

        ARTrackingState State => !Tracking ? ARTrackingState.ARTrackingStateLimited : ARTrackingState.ARTrackingStateNormal;
        bool Tracking => m_relocalizeTo != null ? m_time >= RelocalizedAt : m_time >= PlaneFoundAt;

        UnityARCamera Camera => new UnityARCamera
        {
            trackingState = State,
            trackingReason = Tracking ? ARTrackingStateReason.ARTrackingStateReasonNone
                : m_relocalizeTo != null ? ARTrackingStateReason.ARTrackingStateReasonRelocalizing : ARTrackingStateReason.ARTrackingStateReasonInitializing,
            worldMappingStatus = m_relocalizeTo != null
                ? (Tracking ? ARWorldMappingStatus.ARWorldMappingStatusMapped : ARWorldMappingStatus.ARWorldMappingStatusNotAvailable)
                : m_time >= MappedAt ? ARWorldMappingStatus.ARWorldMappingStatusMapped
                : m_time >= ExtendingAt ? ARWorldMappingStatus.ARWorldMappingStatusExtending
                : m_time >= PlaneFoundAt ? ARWorldMappingStatus.ARWorldMappingStatusLimited
                : ARWorldMappingStatus.ARWorldMappingStatusNotAvailable,
        };

        // Rays from the camera through the viewport point onto the planes found: ExistingPlaneUsingExtent (or
        // UsingGeometry) hits only inside a plane's rectangle, ExistingPlane anywhere on its infinite plane.
        public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
        {
            var results = new List<ARHitTestResult>();
            Matrix4x4 p = GetCameraProjection();
            Vector3 dir = CameraRotation * new Vector3((float)(2 * point.x - 1) / p.m00, (float)(2 * point.y - 1) / p.m11, 1f);
            foreach (ARPlaneAnchor a in m_anchors)
            {
                Vector3 origin = a.transform.MultiplyPoint3x4(a.center), normal = a.transform.MultiplyVector(Vector3.up);
                float along = Vector3.Dot(dir, normal);
                if (Math.Abs(along) < 1e-6f) continue;
                float t = Vector3.Dot(origin - CameraPosition, normal) / along;
                if (t <= 0f) continue;
                Vector3 hit = CameraPosition + dir * t;
                Vector3 local = a.transform.inverse.MultiplyPoint3x4(hit);
                bool inside = Math.Abs(local.x - a.center.x) <= a.extent.x / 2 && Math.Abs(local.z - a.center.z) <= a.extent.z / 2;
                ARHitTestResultType type = inside && (types & ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent) != 0 ? ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent
                    : inside && (types & ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingGeometry) != 0 ? ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingGeometry
                    : (types & ARHitTestResultType.ARHitTestResultTypeExistingPlane) != 0 ? ARHitTestResultType.ARHitTestResultTypeExistingPlane : 0;
                if (type == 0) continue;
                Quaternion rotation = UnityARMatrixOps.GetRotation(a.transform);
                results.Add(new ARHitTestResult
                {
                    type = type,
                    distance = (hit - CameraPosition).magnitude,
                    worldTransform = Matrix4x4.TRS(hit, rotation, Vector3.one),
                    anchorIdentifier = a.identifier,
                });
            }
            results.Sort((x, y) => x.distance.CompareTo(y.distance));
            return results;
        }

        // The map of the planes found, given on the next frame; a session with nothing mapped yet logs an error instead.
        public void GetCurrentWorldMapAsync(Action<ARWorldMap> onSuccess) => m_mapRequests.Add(onSuccess);

        void Tick(float deltaTime)
        {
            if (!m_running) return;
            m_time += deltaTime;
            if (Tracking && m_anchors.Count == 0)
            {
                if (m_relocalizeTo != null) m_anchors.AddRange(m_relocalizeTo.m_anchors);
                else m_anchors.Add(new ARPlaneAnchor
                {
                    identifier = new Guid(0x5eed0000 + ++m_planeCount, 0, 0, new byte[8]).ToString().ToUpperInvariant(),
                    transform = Matrix4x4.TRS(PlaneCenter, Quaternion.identity, Vector3.one),
                    extent = PlaneExtent,
                });
            }
            UnityARCamera camera = Camera;
            ARFrameUpdatedEvent?.Invoke(camera);
            ARSessionTrackingChangedEvent?.Invoke(camera);
            foreach (Action<ARWorldMap> request in m_mapRequests.ToArray())
            {
                m_mapRequests.Remove(request);
                if (camera.worldMappingStatus == ARWorldMappingStatus.ARWorldMappingStatusNotAvailable)
                    Debug.LogError("ARKit: the world map is not available yet");
                else request?.Invoke(new ARWorldMap(m_anchors));
            }
        }

        // Back to a device that has never run; handlers left by destroyed scripts are dropped.
        void Reset()
        {
            m_running = false;
            m_time = 0f;
            m_planeCount = 0;
            m_relocalizeTo = null;
            m_anchors.Clear();
            m_mapRequests.Clear();
            ARFrameUpdatedEvent = Live(ARFrameUpdatedEvent);
            ARSessionTrackingChangedEvent = Live(ARSessionTrackingChangedEvent);
        }

        static T Live<T>(T handlers) where T : Delegate =>
            (T)Delegate.Combine(handlers?.GetInvocationList().Where(d => !(d.Target is Object o) || !Object.IsNull(o)).ToArray() ?? new Delegate[0]);

        // Ticks the session in the frame loop; destroyed with the scene, which ends the session.
        sealed class SessionDriver : Behaviour
        {
            internal override void EngineTick(float deltaTime) => s_session.Tick(deltaTime);
            internal override void EngineDestroy() { s_session.Reset(); s_session.m_driver = null; }
        }
    }

    // The plane anchors stay with the session; nothing reads them here.
    public class UnityARAnchorManager
    {
        public void Destroy() { }
    }

    public static class UnityARUtility
    {
        // Kept only: nothing is drawn for the planes.
        public static GameObject planePrefab;

        public static void InitializePlanePrefab(GameObject go) => planePrefab = go;
    }

    public static class UnityARMatrixOps
    {
        public static Vector3 GetPosition(Matrix4x4 matrix) => matrix.GetColumn(3);
        public static Quaternion GetRotation(Matrix4x4 matrix) => Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
    }
}
