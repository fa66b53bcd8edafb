/*
 * Holds the two players' ordered tower chains for an AR level and the material each chain is drawn
 * with. Configure copies heights from the AR gameplay object and from this level into both
 * materials, then assigns them to the towers. The lookup methods index the chains, with player 0
 * meaning the first chain and any other value the second. ReloadPrefabs rebuilds each tower from
 * the prefab matching its name. ARPlatform reads the chains back through Player1Towers and
 * Player2Towers to find its neighbours.
 */
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

public class ARLevel : BaseBehaviour
{
    [SerializeField]
    private Material m_player1Material;
    [SerializeField]
    private Material m_player2Material;
    [SerializeField]
    private List<ARPlatform> m_player1Towers = new List<ARPlatform>();
    [SerializeField]
    private List<ARPlatform> m_player2Towers = new List<ARPlatform>();
    [SerializeField]
    private GameObject Checkerboard;

    private const string CUTOFF_PROPERTY = "_Cutoff";
    private const string GRADBASE_PROPERTY = "_GradBase";
    private const string GRADPEAK_PROPERTY = "_GradPeak";

    private const string TOWER_MID = "Prefabs/PlatformMidAR";
    private const string TOWER_SMALL = "Prefabs/PlatformSmallAR";
    private const string TOWER_TINY = "Prefabs/PlatformTinyAR";

    protected override void Awake()
    {
        base.Awake();

        // The loop stops at index 1, so every tower except the first in each chain is deactivated;
        // with one tower or none, nothing is hidden.
        for (int i = m_player1Towers.Count - 1; i > 0; --i)
        {
            m_player1Towers[i].gameObject.SetActive(false);
        }

        for (int i = m_player2Towers.Count - 1; i > 0; --i)
        {
            m_player2Towers[i].gameObject.SetActive(false);
        }
    }

    public void Configure()
    {
        GameObject gameplayObject = MonoSingleton<ARManager>.Instance.GetGameplayObject();
        
        // The cutoff and gradient base take the gameplay object's world height, and the gradient
        // peak takes this level's height. The same two material objects are assigned to the
        // towers, so the values reach each tower holding them at once.
        m_player1Material.SetFloat(CUTOFF_PROPERTY, gameplayObject.transform.position.y);
        m_player2Material.SetFloat(CUTOFF_PROPERTY, gameplayObject.transform.position.y);

        m_player1Material.SetFloat(GRADBASE_PROPERTY, gameplayObject.transform.position.y);
        m_player2Material.SetFloat(GRADBASE_PROPERTY, gameplayObject.transform.position.y);

        m_player1Material.SetFloat(GRADPEAK_PROPERTY, transform.position.y);
        m_player2Material.SetFloat(GRADPEAK_PROPERTY, transform.position.y);

        foreach (ARPlatform p in m_player1Towers)
        {
            if (p != null)
            {
                p.SetMaterial(m_player1Material);
            }
        }

        foreach (ARPlatform p in m_player2Towers)
        {
            if (p != null)
            {
                p.SetMaterial(m_player2Material);
            }
        }
    }

    public ARPlatform GetLastPlatform(int player)
    {
        // Any player value other than 0 selects the second chain, so 1, 2 and -1 all mean player
        // two.
        List<ARPlatform> list = (player == 0 ? m_player1Towers : m_player2Towers);
        // On an empty chain the index becomes -1 and the lookup throws.
        return list[list.Count - 1];
    }

    public ARPlatform GetStartPlatform(int player)
    {
        List<ARPlatform> list = (player == 0 ? m_player1Towers : m_player2Towers);
        return list[0];
    }

    public ARPlatform GetPlatform(int player, int towerIndex)
    {
        List<ARPlatform> list = (player == 0 ? m_player1Towers : m_player2Towers);
        return list[towerIndex];
    }

    /// <summary>
    /// Only the first chain is counted; the second chain's length is not consulted.
    /// </summary>
    public int GetLevelSize()
    {
        return m_player1Towers.Count;
    }

    public List<ARPlatform> Player1Towers()
    {
        return m_player1Towers;
    }

    public List<ARPlatform> Player2Towers()
    {
        return m_player2Towers;
    }

    public void AdjustAll()
    {
        foreach (ARPlatform tower in m_player1Towers)
        {
            tower.RotateToNext();
        }

        foreach (ARPlatform tower in m_player2Towers)
        {
            tower.RotateToNext();
        }
    }

    /// <summary>
    /// Every copy is made before any original is destroyed, so CopyTower can still read each
    /// original's name, parent, position and rotation.
    /// </summary>
    public void ReloadPrefabs()
    {
        List<ARPlatform> newPlayer1Towers = new List<ARPlatform>();
        List<ARPlatform> newPlayer2Towers = new List<ARPlatform>();

        foreach (ARPlatform tower in m_player1Towers)
        {
            ARPlatform newPlatform = CopyTower(tower);
            newPlayer1Towers.Add(newPlatform);
        }

        foreach (ARPlatform tower in m_player2Towers)
        {
            ARPlatform newPlatform = CopyTower(tower);
            newPlayer2Towers.Add(newPlatform);
        }

        for (int i = m_player1Towers.Count - 1; i >= 0; --i)
        {
            DestroyImmediate(m_player1Towers[i].gameObject);
        }

        for (int i = m_player2Towers.Count - 1; i >= 0; --i)
        {
            DestroyImmediate(m_player2Towers[i].gameObject);
        }

        m_player1Towers = newPlayer1Towers;
        m_player2Towers = newPlayer2Towers;
    }

    private ARPlatform CopyTower(ARPlatform platform)
    {
        string path = TOWER_MID;

        // Tiny is tested before Small, so a name holding both picks the tiny prefab, and a name
        // holding neither falls back to the mid prefab. For example, PlatformSmallAR(Clone) loads
        // Prefabs/PlatformSmallAR.
        if(platform.name.Contains("Tiny"))
        {
            path = TOWER_TINY;
        }
        else if(platform.name.Contains("Small"))
        {
            path = TOWER_SMALL;
        }

        GameObject prefab = Resources.Load<GameObject>(path);
        GameObject newObj = GameObject.Instantiate(prefab);

        ARPlatform newPlatform = newObj.GetComponent<ARPlatform>();

        // The copy is placed under the original's parent at its world position and rotation, so it
        // stands where the original stood.
        newObj.transform.SetParent(platform.transform.parent);
        newObj.transform.position = platform.transform.position;
        newObj.transform.rotation = platform.transform.rotation;

        return newPlatform;
    }

    private void OnDrawGizmos()
    {
        ARPlatform last = null;

        Gizmos.color = Color.blue;
        foreach (ARPlatform tower in m_player1Towers)
        {
            if (tower != null)
            {
                if (last != null)
                {
                    Gizmos.DrawLine(tower.transform.position, last.transform.position);
                }

                last = tower;
                // Drawing gizmos also reassigns the chain material, so towers show their player's
                // material in the editor without Configure being called.
                tower.SetMaterial(m_player1Material);
            }
        }

        last = null;
        Gizmos.color = Color.red;
        foreach (ARPlatform tower in m_player2Towers)
        {
            if (tower != null)
            {
                if (last != null)
                {
                    Gizmos.DrawLine(tower.transform.position, last.transform.position);
                }

                last = tower;
                tower.SetMaterial(m_player2Material);
            }
        }


        // Outlines a 20 by 26.66 rectangle in this level's horizontal plane, centred on its
        // position: x runs from -10 to 10 and z from -13.33 to 13.33.
        const float xDist = 10;
        const float zDist = 13.33f;
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position + new Vector3(-xDist, 0, zDist), transform.position + new Vector3(xDist, 0, zDist));
        Gizmos.DrawLine(transform.position + new Vector3(-xDist, 0, -zDist), transform.position + new Vector3(xDist, 0, -zDist));
        Gizmos.DrawLine(transform.position + new Vector3(-xDist, 0, zDist), transform.position + new Vector3(-xDist, 0, -zDist));
        Gizmos.DrawLine(transform.position + new Vector3(xDist, 0, zDist), transform.position + new Vector3(xDist, 0, -zDist));
    }
}
