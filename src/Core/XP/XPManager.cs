using Core.Utils;

namespace Core.XP
{
    /// <summary>
    /// The player's experience, saved; every XP_PER_LEVEL points is a level, starting at level 1.
    /// </summary>
    public class XPManager : MonoSingleton<XPManager>
    {
        private const string XP_KEY = "xp_total";
        private const int XP_PER_LEVEL = 100;

        protected override void Init()
        {
        }

        public int GetXP()
        {
            return SaveDataManager.GetInt(XP_KEY, 0);
        }

        public void GiveXP(int amount)
        {
            SaveDataManager.SetInt(XP_KEY, GetXP() + amount);
        }

        public int GetLevel()
        {
            return 1 + GetXP() / XP_PER_LEVEL;
        }

        /// <summary>The total XP at which the next level starts.</summary>
        public int GetNextLevelXPForLevel()
        {
            return GetLevel() * XP_PER_LEVEL;
        }

        /// <summary>True once the player owns every character (default ones count as owned).</summary>
        public bool HasUnlockedAllItems()
        {
            foreach (InventoryItemAccessor accessor in InventoryItemThemeManager.Instance.GetAllAccessors())
            {
                if (!InventoryItemManager.Instance.IsOwned(accessor))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
