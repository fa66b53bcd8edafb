/*
 * Shows a popup whose message and button label are set through Init. Pressing its button plays a
 * select sound, reports code 0 to any registered callback, then closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Utils;

public class ARConnectionInterruptedPopup : Core.Utils.PopupBase
{
	[SerializeField]
	private Text m_contentText = null;
	[SerializeField]
	private Text m_buttonText = null;

    private const int POP_UP_CLOSED = 0;

	public const string PREFAB_NAME = "Prefabs/PopUps/ARConnectionInterruptedPopup";

	private const string MENU_SELECT_SFX = "MENU_SELECT";

	public void Init(string content, string button)
	{
		m_contentText.text = content;
		m_buttonText.text = button;
	}

	public void OnClosePressed()
	{
		MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(MENU_SELECT_SFX, UI.UIManager.AUDIO_CHANNEL, 1.0f);

		if(m_callback != null)
			m_callback(POP_UP_CLOSED);
		
		Close();
	}
}
