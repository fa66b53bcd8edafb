/*
 * Places the player in one of three weighted A/B groups the first time and stores the group name
 * through SaveDataManager, so later sessions reload the same group. Init builds the group list and
 * then picks or loads a group. GetChosenFTUEID maps that group to the tutorial id that FTUE and
 * FTUE2 read.
 */
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

public class FTUEABGameSettings : MonoSingleton<FTUEABGameSettings>
{
    public const string AB_TEST_CLIENT_NAME = "FTUE_ABTEST_ID";
    private const string GROUP_A_NAME = "A";
    private const string GROUP_B_NAME = "B";
    private const string GROUP_C_NAME = "C";

    protected override void Init()
    {
        m_groups = new List<Group>();

        m_groups.Add(new PlankGroup(GROUP_A_NAME, 33, FTUE.FTUE1_ID));
        m_groups.Add(new PlankGroup(GROUP_B_NAME, 33, FTUE.FTUE2_ID));
        m_groups.Add(new PlankGroup(GROUP_C_NAME, 34, FTUE.FTUEBOTH_ID));

        PickABGroup();
    }

    private List<Group> m_groups;

    private Group m_currentGroup;

    private void PickABGroup()
    {
        if (!HasAlreadyBeenGivenAGroup())
        {
            int weightTotal = 0;
            for (int i = 0; i < m_groups.Count; i++) 
            {
                weightTotal += m_groups[i].m_weight;
            }

            // Random.Range with ints excludes the upper bound, so this gives 0 to 99, and the
            // increment shifts it to 1 to 100. For example, a roll of 50 fails the cumulative 33
            // and passes 66, which selects B. Rolls from 67 to 100 select C.
            int roll = Random.Range(0, weightTotal);
            roll++;
            weightTotal = 0;

            for (int i = 0; i < m_groups.Count; i++)
            {
                weightTotal += m_groups[i].m_weight;
                if (roll <= weightTotal)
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

    /// <summary>
    /// If the stored name matches no group, m_currentGroup stays unassigned and GetChosenFTUEID
    /// returns FTUE_NULL_ID.
    /// </summary>
    private void LoadData()
    {
        string groupName = SaveDataManager.GetString(BucketABSettings.FTUE_AB_GROUP_KEY);

        bool isEmpty = string.IsNullOrEmpty(groupName);
        if (!isEmpty)
        {
            for (int i = 0; i < m_groups.Count; i++) 
            {
                if (m_groups[i].m_name == groupName)
                {   
                    m_currentGroup = m_groups[i];
                }
            }    
        }
    }

    private void SaveData()
    {
        SaveDataManager.SetString(BucketABSettings.FTUE_AB_GROUP_KEY, m_currentGroup.m_name);
    }

    /// <summary>
    /// An empty stored string counts the same as having no group.
    /// </summary>
    private bool HasAlreadyBeenGivenAGroup()
    {
        string groupName = SaveDataManager.GetString(BucketABSettings.FTUE_AB_GROUP_KEY);

        return !string.IsNullOrEmpty(groupName);
    }

    public string GetCurrentGroupID()
    {
        return m_currentGroup.m_name;
    }

    /// <summary>
    /// A missing group, or a group that is not a PlankGroup, yields FTUE_NULL_ID.
    /// </summary>
    public int GetChosenFTUEID()
    {
        PlankGroup plankGroup = m_currentGroup as PlankGroup;
        if (plankGroup != null)
        {
            return plankGroup.FTUEID;
        }

        return FTUE.FTUE_NULL_ID;
    }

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
        public int FTUEID;
        public PlankGroup(string name, int weight, int ID)
            : base(name, weight)
        {
            FTUEID = ID;
        }
    }
}
