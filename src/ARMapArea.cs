/*
 * Captures an ARKit world map of the surroundings. MapArea activates the object, reports MAPPING
 * through Init, subscribes to frame updates and starts the coroutine. The frame handler reports
 * MAPPING while the status is neither Mapped nor Extending, reports SAVING once it is Mapped, and
 * then freezes the status. The coroutine ends its wait on Mapped or on a limited-status timeout.
 * It then unsubscribes, requests the current map asynchronously, waits for WorldMapCreated,
 * reports DONE and deactivates itself. Map exposes the captured map.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.iOS;
using Core.Utils;

public class ARMapArea : MonoBehaviour
{
    public enum MappingState
    {
        MAPPING,
        SAVING,
        DONE
    }

    public delegate void MappingDelegate (MappingState state);

    /// <summary>
    /// Seconds spent in Limited status, summed over Limited frames, before mapping stops waiting
    /// and saves whatever map exists.
    /// </summary>
    private float MAPPING_TIMEOUT = 5f;

    private ARWorldMap m_ARWorldMap;
    private bool m_hasStartedMapping;
    private bool m_mappingDone;
    private bool m_worldMapSaved;
    private ARWorldMappingStatus m_currentMapStatus;

    private bool m_waitMappingTimeOut;
    private bool m_mappingTimedOut;
    private float m_timeOutTimer;
    private MappingDelegate m_callback;

    public ARWorldMap Map { get { return m_ARWorldMap; } }

    public void MapArea (MappingDelegate callback)
    {
        gameObject.SetActive (true);
        m_callback = callback;
        // Flags are reset before the coroutine starts, so a timeout or done state from an earlier
        // run cannot end the new wait at once.
        Init ();
        StartCoroutine (MapAreaInternal ());
    }

    private void Init ()
    {
        m_callback (MappingState.MAPPING);
        m_hasStartedMapping = false;
        m_mappingDone = false;
        m_waitMappingTimeOut = false;
        m_mappingTimedOut = false;
        m_currentMapStatus = ARWorldMappingStatus.ARWorldMappingStatusNotAvailable;
        UnityARSessionNativeInterface.ARFrameUpdatedEvent += OnWorldMapStatusChange;
    }

    private void OnWorldMapStatusChange (UnityARCamera cam)
    {
        if (!m_hasStartedMapping) {
            m_hasStartedMapping = true;
        }
        // Once Mapped is seen the status is frozen; Extending sends no callback and just keeps the
        // status.
        if (!m_mappingDone) {
            m_currentMapStatus = cam.worldMappingStatus;

            if (m_currentMapStatus != ARWorldMappingStatus.ARWorldMappingStatusMapped &&
                    m_currentMapStatus != ARWorldMappingStatus.ARWorldMappingStatusExtending) {
                m_callback (MappingState.MAPPING);
            } else if (m_currentMapStatus == ARWorldMappingStatus.ARWorldMappingStatusMapped) {
                m_callback (MappingState.SAVING);
                m_mappingDone = true;
            }
        }
    }

    public IEnumerator MapAreaInternal ()
    {
        // A timeout also ends the loop, so a map is requested even when the status never reached
        // Mapped.
        while (m_currentMapStatus != ARWorldMappingStatus.ARWorldMappingStatusMapped && !m_mappingTimedOut)
        {
            if (m_currentMapStatus == ARWorldMappingStatus.ARWorldMappingStatusLimited) {
                // The first Limited frame arms the timer at zero; later Limited frames add
                // deltaTime. At 60 fps that is about 0.0167 per frame, so roughly 300 Limited
                // frames pass 5 seconds.
                if (m_waitMappingTimeOut) {
                    m_timeOutTimer += Time.deltaTime;
                    if (m_timeOutTimer > MAPPING_TIMEOUT) {
                        m_mappingTimedOut = true;
                    }
                } else {
                    m_waitMappingTimeOut = true;
                    m_timeOutTimer = 0;
                }
            }

            MonoSingleton<ARManager>.Instance.Debug("Mapping status "+m_currentMapStatus);
            yield return null;
        }

        // Cleared before the request so the wait below cannot pass on the flag left by an earlier
        // map.
        m_worldMapSaved = false;
        UnityARSessionNativeInterface.ARFrameUpdatedEvent -= OnWorldMapStatusChange;
        yield return null;
        UnityARSessionNativeInterface.GetARSessionNativeInterface().GetCurrentWorldMapAsync(WorldMapCreated);
        // Only WorldMapCreated ends this wait; if it is never called, DONE is never sent.
        while (!m_worldMapSaved) {
            yield return null;
        }
        m_callback (MappingState.DONE);
        gameObject.SetActive (false);
    }

    private void WorldMapCreated (ARWorldMap worldMap)
    {
        m_ARWorldMap = worldMap;
        m_worldMapSaved = true;
    }
}
