/*
 * Animates a platform's height with curve-driven coroutines and answers width and scoring queries.
 * BounceUp raises the platform from a fixed low height to the spot where it was placed. GoDown and
 * ComeUp move it between its resting height and a hidden depth, then run an optional callback.
 * GetGrade checks the score markers in array order and returns the grade of the first one whose
 * width exceeds the distance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Core.Audio;

public class PlatformBase : BaseBehaviour
{
	protected const float BOUNCE_IN_TIME = 0.5f;
	private const float GO_DOWN_TIME = 0.25f;
	private const float COME_UP_TIME = 0.25f;
	private const float SWAP_HIDDEN_HEIGHT = -8;
	private const float OFFSET = 0.75f;
	private const float START_HEIGHT = -2;

	[SerializeField]
	protected bool m_isStartPlatform = false;
	[SerializeField]
	protected AnimationCurve m_bounceCurve;
	[SerializeField]
	private AnimationCurve m_goDownCurve;
	[SerializeField]
	private AnimationCurve m_comeUpCurve;
	[SerializeField]
	protected ScoreMarker[] m_scoreMarkers;
	protected BoxCollider m_collider;

	/// <summary>
	/// Only y starts at START_HEIGHT, so x and z stay put. Each frame the curve is sampled at timer
	/// / 0.5, so at 60 fps the rise spans about 30 frames.
	/// </summary>
	protected IEnumerator BounceUp()
	{
		var startPosition = transform.position;
		var endPosition = startPosition;
		startPosition.y = START_HEIGHT;
		var timer = 0f;

		while (timer < BOUNCE_IN_TIME)
		{
			timer += Time.deltaTime;
			transform.position = Vector3.Lerp(startPosition, endPosition, m_bounceCurve.Evaluate(timer / BOUNCE_IN_TIME));
			yield return null;
		}

		// The last frame can push timer past 0.5 or end the loop before the curve reaches 1, so
		// the position is set exactly at the end.
		transform.position = endPosition;
	}

	public float GetWidth()
	{
		// The collider is found once and cached. The width is the collider's local size.x, with no
		// transform scale applied.
		if (m_collider == null)
		{
			m_collider = GetComponentInChildren<BoxCollider>();
			if (m_collider == null)
			{
				m_collider = GetComponent<BoxCollider>();
			}
		}
		return m_collider.size.x;
	}

	public float GetOffset()
	{
		return OFFSET;
	}

	/// <summary>
	/// Markers are tested in array order and the first match wins. For example, with widths 0.2 and
	/// 0.5, a distance of 0.3 returns the second marker's grade. A distance past every width, or an
	/// empty array, gives OKAY.
	/// </summary>
	public ScoreMarker.Grade GetGrade(float distance)
	{
		for (int i = 0; i < m_scoreMarkers.Length; i++)
		{
			if (distance < m_scoreMarkers[i].GetWidth())
			{
				return m_scoreMarkers[i].GetGrade();
			}
		}

		return ScoreMarker.Grade.OKAY;
	}

	/// <summary>
	/// Sinks from the current height to SWAP_HIDDEN_HEIGHT, keeping x and z. The callback runs only
	/// after the final position is set.
	/// </summary>
	IEnumerator GoDown(System.Action onFinished)
	{
		var startPosition = transform.position;
		var endPosition = startPosition;
		endPosition.y = SWAP_HIDDEN_HEIGHT;
		var timer = 0f;

		while (timer < GO_DOWN_TIME)
		{
			timer += Time.deltaTime;
			transform.position = Vector3.Lerp(startPosition, endPosition, m_goDownCurve.Evaluate(timer / GO_DOWN_TIME));
			yield return null;
		}

		transform.position = endPosition;

		if (onFinished != null)
		{
			onFinished();
		}
	}

	public void StartPlatformGoesDown(System.Action onFinished = null)
	{
		StartCoroutine(GoDown(onFinished));
	}

	public void StartPlatformComesUp(System.Action onFinished = null)
	{
		StartCoroutine(ComeUp(onFinished));
	}

	/// <summary>
	/// The transform's current position is taken as the resting spot. The platform jumps down to
	/// the hidden depth on the first frame and then rises back.
	/// </summary>
	IEnumerator ComeUp(System.Action onFinished)
	{
		var endPosition = transform.position;
		var startPosition = endPosition;
		startPosition.y = SWAP_HIDDEN_HEIGHT;
		var timer = 0f;

		while (timer < COME_UP_TIME)
		{
			timer += Time.deltaTime;
			transform.position = Vector3.Lerp(startPosition, endPosition, m_comeUpCurve.Evaluate(timer / COME_UP_TIME));
			yield return null;
		}

		transform.position = endPosition;

		if (onFinished != null)
		{
			onFinished();
		}
	}
}
