/*
 * Shows one code string as a selectable option; choosing it passes the code to the stored callback
 * and turns the background green, while Deselect turns it white again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ABTestOptionItem : MonoBehaviour
{
  [SerializeField]
  private Image m_background = null;

  [SerializeField]
  private Text m_text = null;

  private string m_code;
  private System.Action<string> m_selectedAction;

  public void Initialise(string code, System.Action<string> selectedAction)
  {
    m_code = code;
    m_selectedAction = selectedAction;

    m_text.text = m_code;
  }

  public void OnSelected()
  {
    // Initialise must have run first, since the callback is only assigned there.
    m_selectedAction(m_code);

    Select();
  }

  public void Deselect()
  {
    m_background.color = Color.white;
  }

  public void Select()
  {
    m_background.color = Color.green;
  }
}
