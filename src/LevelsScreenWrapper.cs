/*
 * Runs the base XP-bar setup only when level settings are disabled. Otherwise it skips that setup
 * and spawns a level progress bar on the screen manager's canvas, and that bar is destroyed
 * together with this screen.
 */
using UnityEngine;
using PlankServerObjects;

public class LevelsScreenWrapper : UI.XPBarScreen
{
	[SerializeField]
	private LevelProgressBar m_levelProgressBar;
	private LevelProgressBar m_bar;


	protected override void Start()
	{
		PlankGameSettings gSettings = PlankGameSettingsManager.Instance.GetGameSettings();

		if(gSettings.levelSettings.enabled == false)
		{
			base.Start();
		}
		else
		{
		Canvas canvas = Core.Utils.MonoSingleton<UI.ScreenManager>.Instance.GetCanvas();
		
		m_bar = Instantiate( m_levelProgressBar, canvas.transform, false );

		}

	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// m_bar stays null when level settings are disabled, because no bar was spawned.
		if(m_bar != null)
			Destroy(m_bar.gameObject);
	}
}
