/*
 * Switches the app between AR and non-AR mode and hands AR work to its helper components.
 * Switching covers object sets, shadow distance, canvas render mode and ambient light.
 * StartSession runs an ARKit world-tracking session, optionally seeded with a saved world map.
 * Mapping, relocation, surface detection and the find-player arrow are forwarded to serialized
 * helpers. Once the first frame of a session arrives, Update copies the session camera pose and
 * projection onto the AR camera every frame. ActivateAR(false) clears that flag and tears down
 * plane tracking, so the camera stops following ARKit until the next session produces a frame.
 */
using UnityEngine;
using UnityEngine.XR.iOS;
using Core.Utils;
using UnityEngine.UI;

public class ARManager : MonoSingleton<ARManager>
{
    /// <summary>
    /// ActivateAR(true) sets shadow distance to 1.65 so shadows are only drawn near the camera at
    /// real-world scale, and ActivateAR(false) puts back 55.
    /// </summary>
    private const float AR_SHADOW_DISTANCE = 1.65f;
    private const float NORMAL_SHADOW_DISTANCE = 55f;

    [SerializeField]
    private Camera m_ARCamera;
    [SerializeField]
    private GameObject m_arObjects;
    [SerializeField]
    private GameObject m_nonArObjects;
    [SerializeField]
    private GameObject m_arGameplay;

    [SerializeField]
    private ARMapArea m_arMapArea;
    [SerializeField]
    private ARLocationSync m_locationSync;
    [SerializeField]
    private ARSurfaceDetection m_surfaceDetection;
    [SerializeField]
    private GameObject m_planePrefab;
    [SerializeField]
    private ARFindPlayerArrow m_findPlayerArrow;
    [SerializeField]
    Canvas m_canvas;

    [SerializeField]
    private Text m_debugText;

    [SerializeField]
    [Header("Configuration")]
    UnityARAlignment startAlignment = UnityARAlignment.UnityARAlignmentGravity;
    [SerializeField]
    UnityARPlaneDetection planeDetection = UnityARPlaneDetection.Horizontal;
    [SerializeField]
    bool getPointCloud = true;
    [SerializeField]
    bool enableLightEstimation = true;
    [SerializeField]
    bool enableAutoFocus = true;
    [SerializeField]
    private ARReferenceImagesSet detectionImages;

    [SerializeField]
    [Header("LightEstimation")]
    bool m_lightEstimationhasDifferentAmbient = false;
    [SerializeField]
    private Color m_newAmbientColor = new Color(0.13f, 0.13f, 0.13f);

    /// <summary>
    /// Assigned by StartSession; Update reads it only after m_sessionStarted is true, and that flag
    /// is only set after StartSession has assigned it.
    /// </summary>
    private UnityARSessionNativeInterface m_session;
    /// <summary>
    /// Set by FirstFrameUpdate on the first frame after a run and cleared by ActivateAR(false); it
    /// gates the per-frame camera copy in Update.
    /// </summary>
    private bool m_sessionStarted = false;
    private UnityARAnchorManager m_unityARAnchorManager;
    /// <summary>
    /// Saved when AR turns a screen-space-camera canvas into an overlay, so leaving AR can give the
    /// canvas back its mode and camera.
    /// </summary>
    private Camera m_oldCanvasCamera;
    private Color m_oldAmbientColor;
    /// <summary>
    /// The gameplay root starts hidden; GetGameplayObject hands it out and SyncTransform places it.
    /// </summary>
    protected override void Init ()
    {
        m_arGameplay.SetActive (false);
    }

    /// <summary>
    /// Enabling and disabling are paired: the ambient color saved on enable is written back on
    /// disable only if both light flags are still true then.
    /// </summary>
    public void ActivateAR (bool enable)
    {
        m_nonArObjects.SetActive (!enable);
        QualitySettings.shadowDistance = enable ? AR_SHADOW_DISTANCE : NORMAL_SHADOW_DISTANCE;
        m_arObjects.SetActive (enable);
        if (enable) {
            // Only a screen-space-camera canvas is switched; a null or overlay canvas is left as
            // is and m_oldCanvasCamera keeps whatever it held.
            if (m_canvas != null && m_canvas.renderMode == RenderMode.ScreenSpaceCamera) {
                m_oldCanvasCamera = m_canvas.worldCamera;
                m_canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            }
            if (enableLightEstimation && m_lightEstimationhasDifferentAmbient) {
                m_oldAmbientColor = RenderSettings.ambientLight;
                RenderSettings.ambientLight = m_newAmbientColor;
            }
        } else {
            // Clearing this first stops Update from driving the camera from a session that is
            // being left.
            m_sessionStarted = false;
            // A non-null saved camera means an earlier enable switched the canvas to overlay.
            if (m_oldCanvasCamera != null) {
                m_canvas.renderMode = RenderMode.ScreenSpaceCamera;
                m_canvas.worldCamera = m_oldCanvasCamera;
            }
            if (m_unityARAnchorManager != null) {
                m_unityARAnchorManager.Destroy ();
                m_unityARAnchorManager = null;
            }
            if (enableLightEstimation && m_lightEstimationhasDifferentAmbient) {
                RenderSettings.ambientLight = m_oldAmbientColor;
            }
            StopPlayAreaLocation ();
            StopFindPlayerArrow ();
        }
    }

    public void MapArea (ARMapArea.MappingDelegate callback)
    {
        m_arMapArea.MapArea (callback);
    }

    public ARWorldMap GetARMap ()
    {
        return m_arMapArea.Map;
    }

    public void StartFindPlayerArrow (GameObject target, Material material = null)
    {
        m_findPlayerArrow.Activate (target, material);
    }

    public void StopFindPlayerArrow (GameObject target = null)
    {
        m_findPlayerArrow.Deactivate (target);
    }

    /// <summary>
    /// Moves the gameplay root to a world pose, for example one read from GetPlayAreaLocation and
    /// GetPlayAreaRotation.
    /// </summary>
    public void SyncTransform (Vector3 position, Quaternion rotation)
    {
        UnityEngine.Debug.Log ("Sync transform");
        m_arGameplay.transform.position = position;
        m_arGameplay.transform.rotation = rotation;
    }

    /// <summary>
    /// The relocation restarts the session through StartSession(map) and reports STARTED,
    /// RELOCATING and DONE through the callback.
    /// </summary>
    public void SyncMap (ARWorldMap map, ARLocationSync.RelocatingDelegate callback)
    {
        // Fix position after updating map
        m_locationSync.Relocate (map, callback);
    }

    /// <summary>
    /// Surface detection needs the AR camera for its viewport hit tests and height readings, so it
    /// gets it here before it starts checking.
    /// </summary>
    public void StartPlayAreaLocation ()
    {
        m_unityARAnchorManager = new UnityARAnchorManager ();
        UnityARUtility.InitializePlanePrefab (m_planePrefab);
        m_surfaceDetection.Init (m_ARCamera);
    }

    /// <summary>
    /// Also called from ActivateAR(false); the null check means a second call skips the anchor
    /// manager and only stops surface detection again.
    /// </summary>
    public void StopPlayAreaLocation ()
    {
        if (m_unityARAnchorManager != null) {
            m_unityARAnchorManager.Destroy ();
            m_unityARAnchorManager = null;
        }

        m_surfaceDetection.Stop ();
    }

    public GameObject GetGameplayObject ()
    {
        return m_arGameplay;
    }

    public Vector3 GetPlayAreaLocation ()
    {
        return m_surfaceDetection.GetSurfaceLocation ();
    }

    public Quaternion GetPlayAreaRotation ()
    {
        return m_surfaceDetection.GetSurfaceRotation ();
    }

    public float GetDeviceHeight ()
    {
        return m_surfaceDetection.GetCameraHeight ();
    }

    public void Debug (string debugText)
    {
        if (m_debugText != null) {
            m_debugText.text = debugText;
        }
    }

    /// <summary>
    /// With a null map ARKit starts fresh tracking; with a map it tries to relocalize onto it,
    /// which ARLocationSync waits for. If the configuration is unsupported nothing runs and
    /// m_sessionStarted stays false, so Update never reads m_session.
    /// </summary>
    public void StartSession (ARWorldMap arWorldMap = null)
    {
        m_session = UnityARSessionNativeInterface.GetARSessionNativeInterface ();

        ARKitWorldTrackingSessionConfiguration config = new ARKitWorldTrackingSessionConfiguration ();
        config.planeDetection = planeDetection;
        config.alignment = startAlignment;
        config.getPointCloudData = getPointCloud;
        config.enableLightEstimation = enableLightEstimation;
        config.enableAutoFocus = enableAutoFocus;

        config.worldMap = arWorldMap;

        if (detectionImages != null) {
            config.referenceImagesGroupName = detectionImages.resourceGroupName;
        }
        if (config.IsSupported) {
            m_session.RunWithConfig (config);
            // Subscribed after the run; FirstFrameUpdate removes itself, so it marks the session
            // started once per StartSession.
            UnityARSessionNativeInterface.ARFrameUpdatedEvent += FirstFrameUpdate;
        }
    }

    private void FirstFrameUpdate (UnityARCamera cam)
    {
        m_sessionStarted = true;
        UnityARSessionNativeInterface.ARFrameUpdatedEvent -= FirstFrameUpdate;
    }

    /// <summary>
    /// The pose goes into the local position and rotation, so the camera moves relative to its
    /// parent; the projection comes from ARKit so rendered objects line up with the camera image.
    /// </summary>
    protected override void Update ()
    {
        if (m_ARCamera != null && m_sessionStarted) {
            Matrix4x4 matrix = m_session.GetCameraPose ();
            m_ARCamera.transform.localPosition = UnityARMatrixOps.GetPosition (matrix);
            m_ARCamera.transform.localRotation = UnityARMatrixOps.GetRotation (matrix);

            m_ARCamera.projectionMatrix = m_session.GetCameraProjection ();
        }
    }
}
