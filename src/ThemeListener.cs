/*
 * Every frame, including in edit mode, reads the configured property from its material and passes
 * the value to the UnityEvent for the chosen type, whether or not it changed. That lets other
 * components follow the theme. The VECTOR type has no event and is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class ThemeListener : MonoBehaviour {
	[SerializeField]
	private ThemeProperty.Type m_type;
	[SerializeField]
	private ThemeProperty m_property;

	[SerializeField]
	private ThemeFloatChangeEvent m_onPropertyFloatChange;

	[SerializeField]
	private ThemeColorChangeEvent m_onPropertyColorChange;

	[SerializeField]
	private ThemeTextureChangeEvent m_onPropertyTextureChange;

	private void Update() {
		// Nothing is sent until a property with a material is assigned.
		if (m_property == null || m_property.material == null)
			return;

		if (m_type == ThemeProperty.Type.FLOAT)
			m_onPropertyFloatChange.Invoke(m_property.GetFloat());
		else if (m_type == ThemeProperty.Type.COLOR)
			m_onPropertyColorChange.Invoke(m_property.GetColour());
		else if (m_type == ThemeProperty.Type.TEXTURE)
			m_onPropertyTextureChange.Invoke(m_property.GetTexture());
	}

	[System.Serializable]
	public class ThemeFloatChangeEvent : UnityEvent<float> {
	}

	[System.Serializable]
	public class ThemeColorChangeEvent : UnityEvent<Color> {
	}

	[System.Serializable]
	public class ThemeTextureChangeEvent : UnityEvent<Texture> {
	}
}
