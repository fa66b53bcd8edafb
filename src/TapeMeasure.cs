using UnityEngine;

/// <summary>
/// The helper line along the growing plank, labelled with its length.
/// </summary>
public class TapeMeasure : MonoBehaviour
{
    [SerializeField] private TextMesh m_text;

    public void SetLength(float length)
    {
        m_text.text = length.ToString("0.0") + "m";
    }
}
