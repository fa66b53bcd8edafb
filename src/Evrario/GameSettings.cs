namespace Evrario
{
    /// <summary>
    /// What every game's remote settings carry: the A/B group the player is in.
    /// </summary>
    public class GameSettings
    {
        public string abGroup;
    }
}
