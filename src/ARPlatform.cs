/*
 * A tower in an AR level's chain. It can recolour its renderers, line up with or space itself from
 * the towers before and after it, turn to face along the chain, and play a drop-and-bounce
 * animation. Neighbours are found on each call by scanning the parent ARLevel's two lists for this
 * object, so the level must be an ancestor and must list this tower. BounceUpAR clears the flag
 * that FinishedAnimating reports.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ARPlatform : PlatformBase
{
    [SerializeField]
    private Renderer[] m_renderers;

    /// <summary>
    /// Starts true, so FinishedAnimating reports false until BounceUpAR has run to its end.
    /// </summary>
    private bool m_animating = true;

    private const float LERP_TIME = 0.1f;

    private ARLevel GetArLevel()
    {
        return GetComponentInParent<ARLevel>();
    }

    public bool FinishedAnimating()
    {
        return !m_animating;
    }

    public void SetMaterial(Material material)
    {
        foreach(Renderer r in m_renderers)
        {
            // The material itself is assigned rather than a per-renderer copy, so later SetFloat
            // calls on it change this platform too.
            r.sharedMaterial = material;
        }
    }

    public void SnapPrevX()
    {
        ARLevel arLevel = GetArLevel();
        GameObject prevTower = GetPreviousTower(arLevel);

        if (prevTower != null)
        {
            // Copies the previous tower's x and height and leaves z alone. Nothing happens for the
            // first tower in a chain.
            Vector3 ourPos = gameObject.transform.position;
            Vector3 prevPos = prevTower.transform.position;
            ourPos.x = prevPos.x;
            ourPos.y = prevTower.transform.position.y;
            gameObject.transform.position = ourPos;
        }
    }

    public void SnapPrevZ()
    {
        ARLevel arLevel = GetArLevel();
        GameObject prevTower = GetPreviousTower(arLevel);

        if (prevTower != null)
        {
            Vector3 ourPos = gameObject.transform.position;
            Vector3 prevPos = prevTower.transform.position;
            ourPos.z = prevPos.z;
            ourPos.y = prevTower.transform.position.y;
            gameObject.transform.position = ourPos;
        }
    }

    public void SnapNextX()
    {
        ARLevel arLevel = GetArLevel();
        GameObject nextTower = GetNextTower(arLevel);

        if (nextTower != null)
        {
            Vector3 ourPos = gameObject.transform.position;
            Vector3 nextPos = nextTower.transform.position;
            ourPos.x = nextPos.x;
            ourPos.y = nextTower.transform.position.y;
            gameObject.transform.position = ourPos;
        }
    }

    public void SnapNextZ()
    {
        ARLevel arLevel = GetArLevel();
        GameObject nextTower = GetNextTower(arLevel);

        if (nextTower != null)
        {
            Vector3 ourPos = gameObject.transform.position;
            Vector3 nextPos = nextTower.transform.position;
            ourPos.z = nextPos.z;
            ourPos.y = nextTower.transform.position.y;
            gameObject.transform.position = ourPos;
        }
    }

    public void DistXToPrev(float distance)
    {
        ARLevel arLevel = GetArLevel();
        GameObject prevTower = GetPreviousTower(arLevel);

        if (prevTower != null)
        {
            Vector3 ourPos = gameObject.transform.position;
            Vector3 prevPos = prevTower.transform.position;
            // For example, a previous tower at (2, 1, 5) with distance 3 gives x 5 and y 1, and z
            // stays unchanged.
            ourPos.x = prevPos.x + distance;
            ourPos.y = prevTower.transform.position.y;
            gameObject.transform.position = ourPos;
        }
    }

    public void DistXToNext(float distance)
    {
        ARLevel arLevel = GetArLevel();
        GameObject nextTower = GetNextTower(arLevel);

        if (nextTower != null)
        {
            Vector3 ourPos = gameObject.transform.position;
            Vector3 nextPos = nextTower.transform.position;
            ourPos.x = nextPos.x + distance;
            ourPos.y = nextTower.transform.position.y;
            gameObject.transform.position = ourPos;
        }
    }

    public void DistZToPrev(float distance)
    {
        ARLevel arLevel = GetArLevel();
        GameObject prevTower = GetPreviousTower(arLevel);

        if (prevTower != null)
        {
            Vector3 ourPos = gameObject.transform.position;
            Vector3 prevPos = prevTower.transform.position;
            ourPos.z = prevPos.z + distance;
            ourPos.y = prevTower.transform.position.y;
            gameObject.transform.position = ourPos;
        }
    }

    public void DistZToNext(float distance)
    {
        ARLevel arLevel = GetArLevel();
        GameObject nextTower = GetNextTower(arLevel);

        if (nextTower != null)
        {
            Vector3 ourPos = gameObject.transform.position;
            Vector3 nextPos = nextTower.transform.position;
            ourPos.z = nextPos.z + distance;
            ourPos.y = nextTower.transform.position.y;
            gameObject.transform.position = ourPos;
        }
    }

    public void RotateToNext()
    {
        ARLevel arLevel = GetArLevel();
        GameObject prevTower = GetPreviousTower(arLevel);

        // The forward axis faces the previous tower. Only a tower with no previous one turns its
        // right axis toward the next. Height differences are included, so unequal heights tilt the
        // platform.
        if (prevTower != null)
        {
            Vector3 ourPos = transform.position;
            Vector3 prevPos = prevTower.transform.position;
            transform.forward = prevPos - ourPos;
        }
        else
        {
            GameObject nextTower = GetNextTower(arLevel);
            if (nextTower != null)
            {
                Vector3 ourPos = transform.position;
                Vector3 nextPos = nextTower.transform.position;
                transform.right = nextPos - ourPos;
            }
        }
    }

    /// <summary>
    /// Checks the first chain, then the second, skipping null entries. A tower found at index 0
    /// breaks out of its list, and the result is null unless the tower also appears later in the
    /// second list.
    /// </summary>
    private GameObject GetPreviousTower(ARLevel level)
    {
        List<ARPlatform> towers = level.Player1Towers();
        for (int i = 0; i < towers.Count; i++)
        {
            if (towers[i] != null && towers[i].gameObject == gameObject)
            {
                if (i > 0)
                {
                    return towers[i - 1].gameObject;
                }

                break;
            }
        }

        towers = level.Player2Towers();
        for (int i = 0; i < towers.Count; i++)
        {
            if (towers[i] != null && towers[i].gameObject == gameObject)
            {
                if (i > 0)
                {
                    return towers[i - 1].gameObject;
                }

                break;
            }
        }

        return null;
    }

    private GameObject GetNextTower(ARLevel level)
    {
        List<ARPlatform> towers = level.Player1Towers();

        for (int i = 0; i < towers.Count; i++)
        {
            if (towers[i] != null && towers[i].gameObject == gameObject)
            {
                // The last tower in a chain has no next one, so the search stops there.
                if (i < towers.Count - 1)
                {
                    return towers[i + 1].gameObject;
                }

                break;
            }
        }

        towers = level.Player2Towers();
        for (int i = 0; i < towers.Count; i++)
        {
            if (towers[i] != null && towers[i].gameObject == gameObject)
            {
                if (i < towers.Count - 1)
                {
                    return towers[i + 1].gameObject;
                }

                break;
            }
        }

        return null;
    }

    /// <summary>
    /// When this platform is selected, a green cube marks its previous tower and a green sphere
    /// marks its next.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        ARLevel arLevel = GetArLevel();

        if (arLevel != null)
        {
            GameObject prevTower = GetPreviousTower(arLevel);
            if (prevTower != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawCube(prevTower.transform.position, Vector3.one);
            }

            GameObject nextTower = GetNextTower(arLevel);
            if (nextTower != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(nextTower.transform.position, .5f);
            }
        }
    }
    public IEnumerator BounceUpAR(float depth)
    {
        // Works in local space: the platform drops by depth, settles over LERP_TIME, then bounces
        // back to its start along m_bounceCurve over BOUNCE_IN_TIME.
        Vector3 startPos = this.transform.localPosition;

        Vector3 toPos = startPos - Vector3.up * depth;
        Vector3 bouncedPos = toPos;
        // Removes the extra distance that scaling in local space adds to the drop. At scale 1 it
        // reduces to a drop of depth.
        bouncedPos.y = startPos.y - depth - (transform.InverseTransformVector(Vector3.up * depth).magnitude - depth);

        float tmr = 0f;
        // Take depth 1 and a transform that maps the world drop to a local length of 0.5. Then
        // bouncedPos is 0.5 below the start, and the platform slides down the remaining 0.5 in 0.1
        // seconds. Vector3.Lerp clamps its fraction, so a tmr that overshoots on the last frame
        // lands on toPos.
        while (tmr < LERP_TIME)
        {
            tmr += Time.deltaTime;
            transform.localPosition = Vector3.Lerp(bouncedPos, toPos, tmr / (LERP_TIME));
            yield return null;
        }

        tmr = 0f;
        bouncedPos = startPos; bouncedPos.y = startPos.y - depth;
        // Snaps to the full drop first, so the bounce always starts depth below the start,
        // wherever the first loop's last frame left it.
        transform.localPosition = bouncedPos;
        while (tmr < BOUNCE_IN_TIME)
        {
            tmr += Time.deltaTime;
            transform.localPosition = Vector3.Lerp(bouncedPos, startPos, m_bounceCurve.Evaluate(tmr / (BOUNCE_IN_TIME)));
            yield return null;
        }

        // Sets the exact start position, since the last curve sample may not land on it.
        transform.localPosition = startPos;
        m_animating = false;
    }
}
