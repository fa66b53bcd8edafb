/// <summary>
/// Tutorial states passed to FTUE.UpdateTutorialState. Each value is the FTUE1 hand instruction
/// and the FTUE2 instruction (hand and text message index) it shows.
/// </summary>
public static class FTUEConstants
{
    public static class TUTORIAL_STATES
    {
        public const int MAKE_PLANK_TEXT_DOWN = 0;             // hold
        public const int TAP_TO_LET_GO_TEXT_DOWN = 1;          // release
        public const int PLANK_TEXT_DOWN = 2;                  // keep holding
        public const int GET_IT_RIGHT_TEXT_DOWN = 3;           // hold again
        public const int TAP_TO_GET_IT_RIGHT_TEXT_DOWN = 4;    // nothing shown
    }
}
