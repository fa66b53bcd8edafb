/*
 * Each frame while running, it looks for a flat spot at the screen center big enough for the
 * marker plane. It hit-tests the center against existing plane extents. For each hit, it places
 * the marker plane there and turns it to face the camera. It then hit-tests the viewport positions
 * of the plane's four corners, and accepts the spot only when all four land on the same anchor as
 * the center. Acceptance tints the shared material, raises the detected event and returns. A check
 * that fails after an acceptance tints it back and raises the lost event once. ARManager reads the
 * plane pose and camera height through the accessors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;
using Core.Utils;

public class ARSurfaceDetection : BaseBehaviour 
{
    [SerializeField]
    private MeshRenderer m_renderer;
    [SerializeField]
    private Transform m_plane;
    /// <summary>
    /// At least four corners are needed; indices 0 to 3 are read on every center hit.
    /// </summary>
    [SerializeField]
    private GameObject[] m_planeCorners;
    [SerializeField]
    private Color m_enabledColor;
    [SerializeField]
    private Color m_fordbiddenColor;

    private Camera m_camera;

    private bool m_surfaceFound;
    private bool m_running;

    private string debugString;

    protected override void Awake () 
	{
		base.Awake();
	}

    /// <summary>
    /// Must run before detection starts, since GetCameraHeight and the corner checks use m_camera.
    /// The plane stays hidden until the first center hit.
    /// </summary>
    public void Init(Camera arCamera)
    {
        gameObject.SetActive (true);
        m_camera = arCamera;
        m_running = true;
        // Changing sharedMaterial tints every renderer using that material, not just this one.
        m_renderer.sharedMaterial.color = m_fordbiddenColor;
        m_plane.gameObject.SetActive (false);
    }

    public void Stop()
    {
        gameObject.SetActive (false);
        m_running = false;
    }

    public Vector3 GetSurfaceLocation()
    {
        return m_plane.position;
    }

    public Quaternion GetSurfaceRotation()
    {
        return m_plane.rotation;
    }

    /// <summary>
    /// Vertical gap between camera and plane; a camera at y 1.4 and a plane at y 0.2 gives 1.2.
    /// </summary>
    public float GetCameraHeight()
    {

        var cameraPosition = m_camera.transform.position;
        return cameraPosition.y - m_plane.position.y;
    }

    /// <summary>
    /// Returns true when the current center hit passes the corner test.
    /// </summary>
    private bool PlaneSurfaceDetectionCheck ()
    {
        // Hit test center
        var arPosition = new ARPoint { x = 0.5, y = 0.5 };
        MonoSingleton<ARManager>.Instance.Debug(GetCameraHeight().ToString()+"m");
        
        // prioritize reults types
        ARHitTestResultType[] resultTypes = {
            ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent, 
        };
        
        List<ARHitTestResult> hitResults;
        // Only the single entry of the result-type array is passed.
        hitResults = UnityARSessionNativeInterface.GetARSessionNativeInterface ().HitTest (arPosition, resultTypes [0]);
        debugString = string.Empty;
        // Found hit result
        if (hitResults.Count > 0) {
            foreach (var hitResult in hitResults) {
                var centerAnchorId = hitResult.anchorIdentifier;
                debugString += "Center:" + centerAnchorId + " ";
                // Show plane prefab to do the hit test
                m_plane.gameObject.SetActive(true);
                // Set plane position
                m_plane.position = UnityARMatrixOps.GetPosition (hitResult.worldTransform);
                // Set plane rotation
                m_plane.rotation = UnityARMatrixOps.GetRotation (hitResult.worldTransform);
                // Renderplane is camera oriented
                CameraOriented ();

                // Test the corners
                if (CheckWorldPointCollision(m_planeCorners[0].transform.position, centerAnchorId) &&
                    CheckWorldPointCollision(m_planeCorners[1].transform.position, centerAnchorId) &&
                    CheckWorldPointCollision(m_planeCorners[2].transform.position, centerAnchorId) &&
                    CheckWorldPointCollision(m_planeCorners[3].transform.position, centerAnchorId))
                {
                    // This runs on every accepted frame, so the detected event repeats each frame
                    // while a surface stays valid, not only on change.
                    m_surfaceFound = true;
                    m_renderer.sharedMaterial.color = m_enabledColor;
                    AREvents.SendSurfaceDetectedEvent();
                    return true;
                }
            }
        }
        // Found no hit results
        if (m_surfaceFound) {
            // The lost event is raised only on the change from found to not found.
            m_renderer.sharedMaterial.color = m_fordbiddenColor;
            AREvents.SendSurfaceLostEvent ();
            m_surfaceFound = false;
        }
        return false;
    }

    /// <summary>
    /// Replaces the rotation taken from the hit with a yaw toward the camera only. A camera at (0,
    /// 1.5, 2) over a plane at the origin gives a yaw of 0, and pitch and roll are dropped so the
    /// plane stays level. With no camera the hit rotation stays.
    /// </summary>
    private void CameraOriented ()
    {
        if (m_camera != null) {
            Vector3 diff = m_camera.transform.position - m_plane.position;
            Vector3 rotation = Quaternion.LookRotation (diff.normalized).eulerAngles;
            m_plane.rotation = Quaternion.Euler (0, rotation.y, 0);
        }
    }

    /// <summary>
    /// True when any plane-extent hit at the point's viewport position belongs to the given anchor;
    /// corners off the center's plane fail.
    /// </summary>
    private bool CheckWorldPointCollision (Vector3 worldPoint, string currentAnchorId)
    {
        // Viewport coordinates run 0 to 1, the same scale as the 0.5, 0.5 center point used above.
        Vector3 viewportPoint = m_camera.WorldToViewportPoint (worldPoint);
        ARPoint arPosition = new ARPoint { x = viewportPoint.x, y = viewportPoint.y };

        // prioritize reults types
        ARHitTestResultType[] resultTypes = {
            ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent,
        };

        debugString += "\nworld:"+worldPoint+" screen:"+viewportPoint;
        List<ARHitTestResult> hitResults;
        hitResults = UnityARSessionNativeInterface.GetARSessionNativeInterface ().HitTest (arPosition, resultTypes [0]);

        // Found hit result
        if (hitResults.Count > 0) {
            foreach (var hitResult in hitResults)
            {
                var anchor = hitResult.anchorIdentifier;
                if (anchor == currentAnchorId)
                {
                    return true;
                }
            }
        }
        return false;
    }

    protected override void Update ()
    {
        if (m_running) {
            PlaneSurfaceDetectionCheck ();
        }
    }

    /// <summary>
    /// Pausing forces the not-found state and raises the lost event even if no surface had been
    /// found.
    /// </summary>
    void OnApplicationPause (bool paused)
    {
        if (paused) {
            m_renderer.sharedMaterial.color = m_fordbiddenColor;
            m_surfaceFound = false;
            AREvents.SendSurfaceLostEvent ();
        }
    }
}
