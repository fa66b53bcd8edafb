/*
 * Holds only inspector-assigned references (an option prefab, a text label and a parent transform)
 * and defines no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ABTestSelectionCell : MonoBehaviour
{
  [SerializeField]
  private GameObject m_prefabOption = null;

  [SerializeField]
  private Text m_testName = null;

  [SerializeField]
  private Transform m_optionItemRoot = null;
}
