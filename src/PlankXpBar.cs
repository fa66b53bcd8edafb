/*
 * Shows the current XP as a whole number next to the XP needed for the next level.
 */
using UnityEngine;
using Core.Localisation;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Core.Analytics;
using Core.Utils;
using Core.Audio;
using Core.XP;

public class PlankXpBar : XPBar
{
	protected override void SetText(float textValue)
	{
		int xpForNextLevel = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();

		// The cast truncates, so 12.9 shows as 12.
		m_XPText.text = string.Empty + (int)textValue;
		m_xpBarText.text = string.Empty + xpForNextLevel;
	}
}
