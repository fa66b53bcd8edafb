using UnityEngine;

/// <summary>
/// A band around a platform's centre: landings closer than its width get its grade.
/// </summary>
public class ScoreMarker : MonoBehaviour
{
    public enum Grade
    {
        NONE,
        OKAY,
        GOOD,
        GREAT,
        PERFECT
    }

    [SerializeField] private float m_width;
    [SerializeField] private Grade m_grade;

    public float GetWidth()
    {
        return m_width;
    }

    public Grade GetGrade()
    {
        return m_grade;
    }
}
