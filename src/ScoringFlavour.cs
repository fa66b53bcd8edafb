using System;
using Core.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The floating word for a landing ("PERFECT! +5"), or for a miss; it removes itself after
/// m_lifeSpan seconds and then calls back.
/// </summary>
public class ScoringFlavour : BaseBehaviour
{
    [SerializeField] private Text m_text;
    [SerializeField] private float m_lifeSpan = 1f;

    private float m_lifeTime;
    private Action m_onFinished;

    /// <summary>A score or combo of 0 is left out of the text.</summary>
    public void Configure(int score, ScoreMarker.Grade grade, int perfectCombo, Action onFinished)
    {
        m_onFinished = onFinished;
        string text = grade + "!";
        if (perfectCombo > 0)
        {
            text += " x" + (perfectCombo + 1);
        }
        if (score > 0)
        {
            text += " +" + score;
        }
        m_text.text = text;
    }

    public void ConfigureFailed()
    {
        m_text.text = "MISS!";
    }

    protected override void Update()
    {
        base.Update();

        m_lifeTime += Time.deltaTime;
        if (m_lifeTime >= m_lifeSpan)
        {
            Destroy(gameObject);
            if (m_onFinished != null)
            {
                m_onFinished();
            }
            m_onFinished = null;
        }
    }
}
