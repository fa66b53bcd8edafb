using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ARPlayerScoreWidget.
/// 
/// Displays the score of the player.
/// </summary>
public class ARPlayerScoreWidget : Core.Utils.BaseBehaviour
{
    // Serialized Inspector Fields
    //

    [SerializeField]
    private Color hostColor;

    [SerializeField]
    private Color clientColor;


    // Private Behaviours
    //

    [SerializeField]
    private Text m_scoreText;


    // Public API
    //

    public void Configure(bool isHost)
    {
        // The text colour tells the two sides apart; the score shown is fixed when this runs.
        m_scoreText.color = isHost ? hostColor : clientColor;

        var score = PlankARManager.Instance.GetScore(isHost);
        m_scoreText.text = score.ToString();
    }
}
