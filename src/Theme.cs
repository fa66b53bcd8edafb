/*
 * Themes are assets that list instructions. Each instruction blends one shader property on its
 * target materials from the value captured at the start toward its own target value, and textures
 * swap at once. Apply and ApplyConditional make the theme current on ThemeManager and capture
 * start values. They then call ApplyAll each frame with progress taken from elapsed time or from a
 * caller's function, and they stop once another theme becomes current.
 */
using Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class Theme : ScriptableObject {
	[SerializeField]
	private List<ThemeInstruction> m_instructions = new List<ThemeInstruction>();

	public List<ThemeInstruction> instructions {
		get {
			return m_instructions;
		}
	}

	public IEnumerator Apply(float time = 0f) {
		return ApplyEnumerator(time);
		IEnumerator ApplyEnumerator(float t) {
			var timer = 0f;

			ThemeManager.Instance.current = this;
			InitAll();

			while (timer <= t) {
				if (ThemeManager.Instance.current != this)
					break;

				timer += Time.deltaTime;
				var d = timer / t;

				// With time 0 the first step divides by zero and gives infinity, or NaN if the
				// frame time is also 0, so the theme lands at full strength at once. With time 2
				// and a 0.5 s frame, d is 0.25.
				if (d < 0f || d > 1f || float.IsNaN(d)) {
					ApplyAll(1f);
					break;
				}
				else ApplyAll(d);
				yield return null;
			}
		}
	}

	public IEnumerator ApplyConditional(Func<float> condition) {
		return ApplyEnumerator(condition);
		IEnumerator ApplyEnumerator(Func<float> c) {
			float t;
			var progress = 0f;

			ThemeManager.Instance.current = this;
			InitAll();

			while (progress < 1f) {
				if (ThemeManager.Instance.current != this)
					break;

				t = c();
				progress = t;

				// A value outside 0 to 1 snaps to the target and stops. Exactly 1 is applied once,
				// and the loop then ends on its next check.
				if (t < 0f || t > 1f || float.IsNaN(t)) {
					ApplyAll(1f);
					break;
				}
				else ApplyAll(t);
				yield return null;
			}
		}
	}

	private void InitAll() {
		for (int i = 0; i < instructions.Count; i++) {
			instructions[i].Init();
		}
	}

	public void ApplyAll(float t) {
		for (int i = 0; i < instructions.Count; i++) {
			instructions[i].Apply(t);
		}
	}

	/// <summary>
	/// This applies the theme's target values at once.
	/// </summary>
	public void ApplyInstant() {
		ApplyAll(1f);
	}

	/// <summary>
	/// Editing the current theme in the inspector re-runs it through the manager so the change
	/// shows.
	/// </summary>
	private void OnValidate() {
		var themeManager = FindObjectOfType<ThemeManager>();
		if (themeManager == null)
			return;
		if (themeManager.current == this)
			themeManager.StartCoroutine(themeManager.GoToTheme(this));
	}
}

[Serializable]
public class ThemeInstruction {
	public ThemeProperty.Type type;
	public Color color;
	public Vector4 vector;
	public float floatValue;
	public Texture texture;
	public List<ThemeProperty> targets = new List<ThemeProperty>();

	public void Init() {
		for (int i = 0; i < targets.Count; i++) {
			targets[i].Init(type);
		}
	}

	public void Apply(float t) {
		for (int i = 0; i < targets.Count; i++) {
			if (type == ThemeProperty.Type.COLOR)
				targets[i].SetColour(Color.Lerp(targets[i].startColour, color, t));

			if (type == ThemeProperty.Type.FLOAT)
				targets[i].SetFloat(Mathf.Lerp(targets[i].startFloat, floatValue, t));

			if (type == ThemeProperty.Type.TEXTURE)
				targets[i].SetTexture(texture);

			if (type == ThemeProperty.Type.VECTOR)
				targets[i].SetVector(Vector4.Lerp(targets[i].startVector, vector, t));
		}
	}
}
