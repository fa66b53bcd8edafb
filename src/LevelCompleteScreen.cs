/*
 * Runs the level-complete screen. On start it plays an intro animation whose completion callback
 * allows input. If the current level number is in the LevelManager's reward list, it also waits
 * two seconds and pushes an XP reward screen. The continue button does nothing until input is
 * allowed and no reward is pending. After that it tries to show an interstitial ad, sends a reset
 * event and replaces this screen with the start screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LevelCompleteScreen : UI.Screen 
{
	private const string ANIM_LEVELCOMPLETEINTRO = "LevelCompleteIntro";
	private const string ANIM_LEVELCOMPLETE = "LevelComplete";
	private const string ANIM_EMPTY = "Empty";

	private bool m_waitForReward;
	private bool m_allowInput;

	protected override void Start() 
	{
		base.Start();

		// GetLevelCharacters returns the level numbers that grant a reward. IndexOf returns -1
		// when the current level is absent, so with the list {3, 5} level 5 waits for a reward and
		// level 4 does not.
		int[] levelsWithReward = Core.Utils.MonoSingleton<LevelManager>.Instance.GetLevelCharacters();
		if (System.Array.IndexOf(levelsWithReward ,Core.Utils.MonoSingleton<LevelManager>.Instance.levelNumber) != -1)
		{
			// This stays true for the full two-second delay, so continue is blocked even if the
			// intro has already finished.
			m_waitForReward=true;
			StartCoroutine(DelayRewardScreen());
		}

		m_uiAnimator.PlayAnimation(ANIM_LEVELCOMPLETEINTRO, () =>
			{
			m_allowInput = true;
		});
	}

	protected override void OnReEnable()
	{
		base.OnReEnable();
		m_uiAnimator.PlayAnimation(ANIM_LEVELCOMPLETE,null);
	}

	IEnumerator DelayRewardScreen()
	{
		yield return new WaitForSeconds( 2f );

		XPRewardScreen xpReward = (XPRewardScreen)PlankScreenManager.PushScreen(ScreenID.XP_REWARD_SCREEN, false);
		xpReward.SetBoxColour( XPRewardScreen.BoxColours.YELLOW);
		// The reward screen is given ScreenManager.PopScreen as its callback.
		xpReward.Config(Core.Utils.MonoSingleton<UI.ScreenManager>.Instance.PopScreen);
			
		m_allowInput = true;
		m_waitForReward=false;
	}

	public void OnContinuePressed()
	{
		Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE ,AudioChannels.CHANNEL_SFX,1f);

		// Both flags are needed: the intro callback or the reward coroutine opens input, but a
		// pending reward still blocks continue.
		if(!m_waitForReward && m_allowInput)
		{
			Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.TryToShowInterstitial("level_complete");
			GameEvents.SendResetEvent();
			PlankScreenManager.ReplaceScreen(ScreenID.START_SCREEN,false);
		}
	}
}
