/*
 * Assigns each player to one of four equally weighted test groups and keeps that choice across
 * sessions. Init builds the group list and then calls PickABGroup. If save data already holds a
 * group name under AB_GROUP_KEY, LoadData restores the matching group. Otherwise a weighted roll
 * picks a group and SaveData stores its name, so later runs take the load path. The chosen group
 * supplies both the group ID and the default player model ID.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;

public class ABGameSettings : MonoSingleton<ABGameSettings>
{
    private class Group
    {
        public string m_name;
        public int m_weight;

        public Group(string name, int weight)
        {
            m_name = name;
            m_weight = weight;
        }
    }

    private class PlankGroup : Group
    {
        public string defaultCharacterID;

        public PlankGroup(string name, int weight, string ID) : base(name, weight)
        {
            defaultCharacterID = ID;
        }
    }

    public const string AB_TEST_CLIENT_NAME = "DEFAULT_ID";

    const string GROUP_A_NAME = "A";
    const string GROUP_B_NAME = "B";
    const string GROUP_C_NAME = "C";
    const string GROUP_D_NAME = "D";

    List<Group> m_groups;
    Group m_currentGroup;

    protected override void Init()
    {
        m_groups = new List<Group>();

        // Every group is a PlankGroup with weight 25, so the weights total 100 and each group has
        // a one-in-four chance.
        m_groups.Add(new PlankGroup(GROUP_A_NAME, 25, "player_model_worker"));
        m_groups.Add(new PlankGroup(GROUP_B_NAME, 25, "player_model_panda"));
        m_groups.Add(new PlankGroup(GROUP_C_NAME, 25, "player_model_duck"));
        m_groups.Add(new PlankGroup(GROUP_D_NAME, 25, "player_model_kid"));

        PickABGroup();
    }

    void PickABGroup()
    {
        if (!HasAlreadyBeenGivenAGroup())
        {
            int totalWeight = 0;
            for (int i = 0; i < m_groups.Count; i++)
            {
                totalWeight += m_groups[i].m_weight;
            }

            // The int overload of Random.Range excludes the maximum, giving 0–99; the increment
            // shifts the roll to 1–100 so it can be compared with inclusive running totals.
            int roll = Random.Range(0, totalWeight);
            roll++;

            totalWeight = 0;

            // The running weight total picks the first group whose cumulative weight reaches the
            // roll. For example, a roll of 26 passes A (25) and stops at B (50), while a roll of
            // 100 reaches D.
            for (int i = 0; i < m_groups.Count; i++)
            {
                totalWeight += m_groups[i].m_weight;
                if (roll <= totalWeight)
                {
                    m_currentGroup = m_groups[i];
                    break;
                }
            }

            SaveData();
        }
        else
        {
            LoadData();
        }
    }

    void LoadData()
    {
        string groupName = SaveDataManager.GetString(BucketABSettings.AB_GROUP_KEY, string.Empty);
        bool hasStoredGroup = !string.IsNullOrEmpty(groupName);

        // An empty or missing stored name leaves m_currentGroup unchanged; a name matching no
        // group also leaves it unchanged.
        if (hasStoredGroup)
            for (int i = 0; i < m_groups.Count; i++)
            {
                if (m_groups[i].m_name == groupName)
                    m_currentGroup = m_groups[i];
            }
    }

    void SaveData()
    {
        SaveDataManager.SetString(BucketABSettings.AB_GROUP_KEY, m_currentGroup.m_name);
    }

    bool HasAlreadyBeenGivenAGroup()
    {
        string groupName = SaveDataManager.GetString(BucketABSettings.AB_GROUP_KEY, string.Empty);
        return !string.IsNullOrEmpty(groupName);
    }

    public string GetCurrentGroupID()
    {
        return m_currentGroup.m_name;
    }

    /// <summary>
    /// Every group built in Init is a PlankGroup, so the fallback string is returned only when
    /// m_currentGroup is null or some other Group type.
    /// </summary>
    public string GetDefaultPlayerModelID()
    {
        if (m_currentGroup is PlankGroup)
        {
            return ((PlankGroup)m_currentGroup).defaultCharacterID;
        }
        return "something";
    }
}
