/*
 * A floating label that shows a multiplier such as x1.5 and destroys itself once its configured
 * lifespan has passed.
 */
using Core.Utils;
using UnityEngine;
using Core.XP;
using UnityEngine.UI;

public class MultiplierText : BaseBehaviour
{
	private const string MULTIPLIER_STRING = "x";

	[SerializeField]
	private Text m_text;

	[SerializeField]
	private float m_lifeSpan;

	private float m_lifeTime;
	private Vector3 m_risingVelocity;

	protected override void Start()
	{
	}

	protected override void Update()
	{
		m_lifeTime += Time.deltaTime;

		if (m_lifeTime >= m_lifeSpan)
		{
			Destroy(gameObject);
		}
	}

	public void SetMultiplier(float multiplier)
	{
		// Keeps at most one decimal place: 2 shows as x2 and 1.5 as x1.5.
		m_text.text = MULTIPLIER_STRING + string.Format("{0:0.#}", multiplier);
	}
}
