/*
 * Names one shader property on a material and reads or writes it by type. Init copies the
 * property's present value into the matching start field, so a theme can blend from there.
 */
using UnityEngine;

[System.Serializable]
public class ThemeProperty {
	public Material material;
	public int shaderIndex;
	public Type type;
	/// <summary>
	/// Defaults to the usual main colour property name.
	/// </summary>
	public string name = "_Color";
	public Color startColour;
	public Vector4 startVector;
	public Texture startTexture;
	public float startFloat;

	public void SetColour(Color color) {
		material.SetColor(name, color);
	}

	public void SetFloat(float value) {
		material.SetFloat(name, value);
	}

	public void SetTexture(Texture texture) {
		material.SetTexture(name, texture);
	}

	public void SetVector(Vector4 vector4) {
		material.SetVector(name, vector4);
	}

	/// <summary>
	/// Only the start field for the given type is refreshed; the other start fields keep their
	/// earlier values.
	/// </summary>
	public void Init(Type t) {
		type = t;

		if (type == Type.COLOR)
			startColour = GetColour();

		if (type == Type.FLOAT)
			startFloat = GetFloat();

		if (type == Type.TEXTURE)
			startTexture = GetTexture();

		if (type == Type.VECTOR)
			startVector = GetVector();
	}

	public Color GetColour() {
		return material.GetColor(name);
	}

	public float GetFloat() {
		return material.GetFloat(name);
	}

	public Texture GetTexture() {
		return material.GetTexture(name);
	}

	public Vector4 GetVector() {
		return material.GetVector(name);
	}

	public enum Type {
		COLOR,
		FLOAT,
		TEXTURE,
		VECTOR
	}
}
