using Core.Utils;

/// <summary>
/// The run's score: each landing adds its points; a new game or a reset starts it at zero.
/// </summary>
public class ScoreManager : MonoSingleton<ScoreManager>
{
    private int m_score;

    public int Score
    {
        get { return m_score; }
        set
        {
            m_score = value;
            GameEvents.SendScoreUpdatedEvent();
        }
    }

    protected override void Init()
    {
        GameEvents.MadeIt += HandleMadeIt;
        GameEvents.StartGame += HandleReset;
        GameEvents.Reset += HandleReset;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.MadeIt -= HandleMadeIt;
        GameEvents.StartGame -= HandleReset;
        GameEvents.Reset -= HandleReset;
    }

    private void HandleMadeIt(int score, ScoreMarker.Grade grade, bool side, int perfectCombo)
    {
        Score += score;
    }

    private void HandleReset()
    {
        Score = 0;
    }
}
