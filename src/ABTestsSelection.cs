/*
 * Holds only inspector-assigned references for a selection screen: a cell prefab and its
 * container, analytics text and background, a done button, action text, a button group and a names
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ABTestsSelection : MonoBehaviour
{
  [SerializeField]
  private GameObject m_prefabSelectionCell = null;

  [SerializeField]
  private Transform m_cellContainers = null;

  [SerializeField]
  private Text m_recordAnalyticsText = null;

  [SerializeField]
  private Image m_recordAnalyticsBackground = null;

  [SerializeField]
  private Button m_doneButton = null;

  [SerializeField]
  private Text m_actionText = null;

  [SerializeField]
  private GameObject m_buttonsGroup = null;

  [SerializeField]
  private Text m_allClientABTestNames = null;
}
