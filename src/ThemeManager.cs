/*
 * A singleton that keeps one theme list per world type and tracks the current theme. The start
 * theme comes from game settings or, when level settings are enabled, from an index saved per
 * world when a level completes. It is picked again on start, on settings updates and on world
 * swaps. The GoTo methods set current and return the theme's coroutine for the caller to start.
 * They keep that coroutine in m_activeCoroutine so the next start-theme change can stop it.
 */
using Core.Utils;
using Evrario.Utils;
using PlankServerObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThemeManager : MonoSingleton<ThemeManager> {
	[SerializeField]
	private ThemeList[] m_themeLists;

	[SerializeField]
	private Theme m_current;

	public Theme current {
		get {
			return m_current;
		}

		set {
			m_current = value;
		}
	}

	/// <summary>
	/// The integer value of the world type indexes m_themeLists, so the array order must follow
	/// that enum.
	/// </summary>
	public List<Theme> themes {
		get {
			var index = (int)MonoSingleton<WorldManager>.Instance.GetWorldType();
			return m_themeLists[index].m_themes;
		}
	}

	private Theme m_startTheme;
	private IEnumerator m_activeCoroutine;

	protected override void Init() { }

	protected override void Awake() {
		base.Awake();
		EvrarioEvents.GameSettingsUpdated += SetStartTheme;
		GameEvents.SwappedWorlds += SetStartTheme;
		GameEvents.LevelComplete += HandleLevelComplete;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		EvrarioEvents.GameSettingsUpdated -= SetStartTheme;
		GameEvents.SwappedWorlds -= SetStartTheme;
		GameEvents.LevelComplete -= HandleLevelComplete;
	}

	protected override void Start() {
		base.Start();

		SetStartTheme();
	}

	/// <summary>
	/// Saves the current theme's position under a key for each world, so GetStartThemeIndex can
	/// resume from it.
	/// </summary>
	private void HandleLevelComplete() {
		switch (MonoSingleton<WorldManager>.Instance.GetWorldType()) {
			case WorldManager.World.JURASSIC:
				SaveDataManager.SetInt("current_theme_index_dino", themes.IndexOf(current));
				break;

			case WorldManager.World.DEFAULT:
			default:
				SaveDataManager.SetInt("current_theme_index", themes.IndexOf(current));
				break;
		}
	}

	private void SetStartTheme() {
		if (m_activeCoroutine != null)
			StopCoroutine(m_activeCoroutine);

		var startIndex = GetStartThemeIndex();

		// An index outside the list, such as a saved -1, keeps the current theme.
		if (themes != null && startIndex >= 0 && startIndex < themes.Count)
			current = themes[startIndex];

		m_startTheme = current;

		// While the COLOUR_SWAP FTUE step is active, current is updated but nothing is applied.
		if (MonoSingleton<FTUE>.Instance.GetActive(FTUE.InlevelFTUE.COLOUR_SWAP))
			return;

		// Reset picks the start theme again and runs it with time 0, so it appears at full
		// strength in one frame.
		Reset();
	}

	/// <summary>
	/// Works like SetStartTheme but blends over 0.5 seconds.
	/// </summary>
	public void FadeToStartTheme(bool prehistoricWorld = false) {
		if (m_activeCoroutine != null) {
			StopCoroutine(m_activeCoroutine);
		}

		var startIndex = GetStartThemeIndex();

		if (themes != null && startIndex >= 0 && startIndex < themes.Count)
			current = themes[startIndex];

		m_startTheme = current;

		if (!MonoSingleton<FTUE>.Instance.GetActive(FTUE.InlevelFTUE.COLOUR_SWAP))
			StartCoroutine(GoToTheme(m_startTheme, 0.5f));
	}

	/// <summary>
	/// The settings' startThemeIndex also serves as the default when no index is saved.
	/// </summary>
	private int GetStartThemeIndex() {
		var gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
		var result = gameSettings.gameplaySettings.startThemeIndex;

		if (gameSettings.levelSettings.enabled) {
			switch (MonoSingleton<WorldManager>.Instance.GetWorldType()) {
				case WorldManager.World.JURASSIC:
					result = SaveDataManager.GetInt("current_theme_index_dino", result);
					break;

				case WorldManager.World.DEFAULT:
				default:
					result = SaveDataManager.GetInt("current_theme_index", result);
					break;
			}
		}

		return result;
	}

	public IEnumerator GoToNext(float time = 0f) {
		if (themes == null || themes.Count < 1)
			return null;

		var index = themes.IndexOf(current);
		// Wraps to the first theme after the last one, or when current is not in the list. With 3
		// themes, index 2 goes to 0.
		if (index < 0 || index >= themes.Count - 1)
			return GoToTheme(themes[0], time);
		else return GoToTheme(themes[index + 1], time);
	}

	public IEnumerator GoToNextConditional(Func<float> condition) {
		if (themes == null || themes.Count < 1)
			return null;

		int index = themes.IndexOf(current);
		if (index < 0 || index >= themes.Count - 1)
			return GoToThemeConditional(themes[0], condition);
		else return GoToThemeConditional(themes[index + 1], condition);
	}

	public void Reset() {
		var startIndex = GetStartThemeIndex();

		if (themes != null && startIndex >= 0 && startIndex < themes.Count)
			current = themes[startIndex];

		m_startTheme = current;

		// Falls back to the first theme when no start theme was found.
		var theme = (m_startTheme == null && themes != null) ? themes[0] : m_startTheme;
		if (theme != null)
			StartCoroutine(GoToTheme(theme));
	}

	public IEnumerator GoToRandomInCollection(float time = 0f) {
		// The integer Range excludes its upper bound, so any index from 0 to Count-1 can come up,
		// including the current one.
		return GoToTheme(themes[UnityEngine.Random.Range(0, themes.Count)], time);
	}

	public IEnumerator GoToThemeConditional(Theme theme, Func<float> condition) {
		current = theme;
		m_activeCoroutine = theme.ApplyConditional(condition);
		return m_activeCoroutine;
	}

	/// <summary>
	/// Does not start the coroutine; the caller passes the result to StartCoroutine.
	/// </summary>
	public IEnumerator GoToTheme(Theme theme, float time = 0f) {
		current = theme;
		m_activeCoroutine = theme.Apply(time);
		return m_activeCoroutine;
	}

	public bool Contains(Theme theme) {
		return themes.Contains(theme);
	}

	private void OnApplicationQuit() {
		Reset();
	}

	/// <summary>
	/// Wraps a list because Unity cannot serialize a list of lists directly.
	/// </summary>
	[Serializable]
	private class ThemeList {
		[SerializeField]
		public List<Theme> m_themes;
	}
}
