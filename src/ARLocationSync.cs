using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;
using Core.Utils;

/// <summary>
/// Walks a device onto a shared world map, reporting STARTED, then RELOCATING once ARKit reports
/// relocalizing (or normal tracking), then DONE once tracking is normal.
/// </summary>
public class ARLocationSync : MonoBehaviour
{
    public enum RelocationState
    {
        STARTED,
        RELOCATING,
        DONE
    }

    public delegate void RelocatingDelegate (RelocationState state);

    private ARTrackingState m_arTrackingState;
    private ARTrackingStateReason m_arTrackingStateReason;
    private RelocatingDelegate m_callback;

    /// <summary>
    /// Tracking state is cached from the session event so the coroutine can poll it each frame.
    /// </summary>
    private void OnEnable ()
    {
        UnityARSessionNativeInterface.ARSessionTrackingChangedEvent += TrackingChanged;
    }

    private void OnDisable ()
    {
        UnityARSessionNativeInterface.ARSessionTrackingChangedEvent -= TrackingChanged;
    }

    private void TrackingChanged (UnityARCamera cam)
    {
        m_arTrackingState = cam.trackingState;
        m_arTrackingStateReason = cam.trackingReason;
    }

    public void Relocate (ARWorldMap map, RelocatingDelegate callback)
    {
        // The object is activated first because a coroutine cannot start on an inactive object.
        gameObject.SetActive (true);
        m_callback = callback;
        StartCoroutine (RelocateInternal (map));
    }

    public IEnumerator RelocateInternal (ARWorldMap map)
    {
        // The callback is required; a null callback throws here before the session restarts.
        m_callback (RelocationState.STARTED);

        // Reset AR with map; the state cached from an earlier session no longer holds.
        m_arTrackingState = ARTrackingState.ARTrackingStateNotAvailable;
        MonoSingleton<ARManager>.Instance.StartSession (map);

        // Wait for tracking state; tracking that turns normal without relocalizing ends the wait too.
        while (m_arTrackingState != ARTrackingState.ARTrackingStateNormal && (m_arTrackingState != ARTrackingState.ARTrackingStateLimited ||
                m_arTrackingStateReason != ARTrackingStateReason.ARTrackingStateReasonRelocalizing)) {
            yield return null;
        }
        m_callback (RelocationState.RELOCATING);

        // Wait for okay state
        while (m_arTrackingState != ARTrackingState.ARTrackingStateNormal) {
            yield return null;
        }
        // One extra frame lets the camera pose update before DONE is reported.
        yield return null;
        m_callback (RelocationState.DONE);
    }
}
