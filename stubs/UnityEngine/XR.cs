// Part of the stand-in for the Unity engine: the ARKit plug-in API (UnityEngine.XR.iOS), declared for the build; the bodies do nothing yet.
using System;
using System.Collections.Generic;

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
        ARHitTestResultTypeFeaturePoint = 1,
        ARHitTestResultTypeEstimatedHorizontalPlane = 2,
        ARHitTestResultTypeEstimatedVerticalPlane = 4,
        ARHitTestResultTypeExistingPlane = 8,
        ARHitTestResultTypeExistingPlaneUsingExtent = 16,
        ARHitTestResultTypeExistingPlaneUsingGeometry = 32,
    }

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

    public struct ARHitTestResult
    {
        public ARHitTestResultType type;
        public double distance;
        public Matrix4x4 localTransform;
        public Matrix4x4 worldTransform;
        public string anchorIdentifier;
        public bool isValid;
    }

    public class ARWorldMap
    {
        public byte[] SerializeToByteArray() => new byte[0];
        public static ARWorldMap SerializeFromByteArray(byte[] mapByteArray) => null;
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

        public bool IsSupported => false;
    }

    public class UnityARSessionNativeInterface
    {
        public delegate void ARFrameUpdate(UnityARCamera camera);
        public delegate void ARSessionTrackingChanged(UnityARCamera camera);

        public static event ARFrameUpdate ARFrameUpdatedEvent;
        public static event ARSessionTrackingChanged ARSessionTrackingChangedEvent;

        static readonly UnityARSessionNativeInterface s_session = new UnityARSessionNativeInterface();

        public static UnityARSessionNativeInterface GetARSessionNativeInterface() => s_session;

        public void RunWithConfig(ARKitWorldTrackingSessionConfiguration config) { }
        public Matrix4x4 GetCameraPose() => default;
        public Matrix4x4 GetCameraProjection() => default;
        public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types) => new List<ARHitTestResult>();
        public void GetCurrentWorldMapAsync(Action<ARWorldMap> onSuccess) { }
    }

    public class UnityARAnchorManager
    {
        public void Destroy() { }
    }

    public static class UnityARUtility
    {
        public static void InitializePlanePrefab(GameObject go) { }
    }

    public static class UnityARMatrixOps
    {
        public static Vector3 GetPosition(Matrix4x4 matrix) => default;
        public static Quaternion GetRotation(Matrix4x4 matrix) => default;
    }
}
