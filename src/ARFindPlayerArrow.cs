/*
 * Keeps an arrow aimed at a target while the target is out of the camera's view, and hides the
 * arrow's visuals once the camera faces the target.
 */
using UnityEngine;

using Core.Utils;

public class ARFindPlayerArrow : BaseBehaviour
{
	private const float ANGLE_VALUE = 0.800f;

	[SerializeField]
	private GameObject m_visuals = null;
	[SerializeField]
	private Renderer m_renderer = null;

	private GameObject m_target = null;

	protected override void Update()
	{
		base.Update();

		if(m_target != null)
		{
			Vector3 forward = Camera.main.transform.forward;
			Vector3 direction = (m_target.transform.position - Camera.main.transform.position).normalized;

			// Both vectors are unit length, so a dot product above 0.8 means the target lies
			// within about 37 degrees of where the camera looks.
			if(Vector3.Dot(forward, direction) > ANGLE_VALUE)
			{
				m_visuals.SetActive(false);
			}
			else
			{
				m_visuals.SetActive(true);
				transform.LookAt(m_target.transform); 
			}
		}
	}

	public void Activate(GameObject target, Material material = null)
	{
		this.gameObject.SetActive(true);
		m_visuals.SetActive(true);

		m_target = target;

		if(material != null)
		{
			m_renderer.sharedMaterial = material;
		}
	}

	/// <summary>
	/// With a target given, the arrow is cleared only if it still points at that target; with null
	/// it is cleared unconditionally.
	/// </summary>
	public void Deactivate(GameObject target = null)
	{
		if(target != null)
		{
			if(m_target == target)
			{
				m_target = null;
				this.gameObject.SetActive(false);
			}
		}
		else
		{
			m_target = null;
			this.gameObject.SetActive(false);
		}
	}
}
