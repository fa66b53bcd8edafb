namespace Core.Utils
{
    /// <summary>
    /// Puts the game's save data on disk. It needs no scene object.
    /// </summary>
    public class PlankSaveManager
    {
        private static readonly PlankSaveManager s_instance = new PlankSaveManager();

        public static PlankSaveManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// force writes even when nothing changed since the last save.
        /// </summary>
        public void Save(bool force)
        {
            SaveDataManager.Save(force);
        }
    }
}
