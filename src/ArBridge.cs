/*
 * A plank that grows toward a target platform and then tips over onto it. After Configure aims it
 * at the player's next platform, Scale lengthens it each frame while input is held. StartDropping
 * fixes the result and grade, nudges the length by a fudge factor and starts a 0.4 second
 * rotation. After the rotation the plank lands, and a plank that is too short later falls under
 * physics. When SetARBridgeSize gives a nonzero size, that size replaces the live scale for
 * distance checks and for the plank's final height.
 */
using UnityEngine;
using System.Collections;

public class ARBridge : Bridge 
{
	public enum Result
	{
		MADE_IT,
		TOO_SHORT,
		TOO_LONG,
		NONE,
	}

	public enum State
	{
		SCALING,
		DROPPING,
		FALLING,
		LANDED,
	}

    /// <summary>
    /// ARGameplay sets this once the bridge has been scored, so it is counted only once.
    /// </summary>
    public bool hasBeenScored
    {
        set;
        get;
    }

	protected override void Awake()
	{
		base.Awake();

		GameEvents.ARGameOver += HandleGameOver;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		GameEvents.ARGameOver -= HandleGameOver;
	}

	private void HandleGameOver(PlayerInfo info)
	{
		m_audioSource.Stop();
		m_audioSourcePitchup.Stop();
	}

	[SerializeField]
	private AudioSource m_audioSource;
	[SerializeField]
	private AudioSource m_audioSourcePitchup;

	// Tuning for volume scaling
	private const float LADDER_LOOP_MAX_VOLUME = 0.15f;
	private const float LADDER_LOOP_VOLUME_SCALE = 0.25f;
	private const float LADDER_LOOP_MINIMUM_PITCH = 1.0f;
	private const float LADDER_LOOP_PITCH_SCALE = 0.125f;

	private const float DROP_DURATION = 0.4f;
	private float m_dropTimer = 0.0f;

	private State m_state = State.SCALING;
	private PlayerInfo m_playerInfo;
	private Result m_result = Result.NONE;
	private ScoreMarker.Grade m_grade = ScoreMarker.Grade.NONE;
	private PlatformBase m_target;
	private Vector3 m_startRotation;
	private Vector3 m_endRotation;

	/// <summary>
	/// Zero means no size has been supplied, and the plank's own y scale is used.
	/// </summary>
	private float m_ARSizePlankScale = 0;

	protected override void Update()
	{
		base.Update();

		if(m_state == State.DROPPING)
		{
			if(m_audioSourcePitchup.isPlaying)
				m_audioSourcePitchup.Stop();

			Drop();
		}
		else 
		{
			m_audioSourcePitchup.pitch = LADDER_LOOP_MINIMUM_PITCH + transform.localScale.y * LADDER_LOOP_PITCH_SCALE;
			m_audioSourcePitchup.volume = LadderLoopSFXVolume();
		}

		// The result is recomputed every frame. For a target 2 wide, a diff of -1.5 is TOO_LONG,
		// 1.2 is TOO_SHORT, and 0.4 is MADE_IT, graded from the distance 0.4.
		float diff = DistanceToTarget();

		if (diff < -m_target.GetWidth() * 0.5f)
		{
			m_result = Result.TOO_LONG;
		}
		else if (diff > m_target.GetWidth() * 0.5f)
		{
			m_result = Result.TOO_SHORT;
		}
		else
		{
			m_grade = m_target.GetGrade(Mathf.Abs(diff));
			m_result = Result.MADE_IT;
		}
	}

	public void SetARBridgeSize(float size)
	{
		m_ARSizePlankScale = size;
	}

	public void StartDropping(float fudgeFactor)
	{		
		m_state = State.DROPPING;
		// Only the z angle changes during the drop, from upright at 0 to flat at -90, so the plank
		// swings toward the target.
		m_startRotation = transform.localEulerAngles;
		m_endRotation = m_startRotation;
		m_startRotation.z = 0.0f;
		m_endRotation.z = -90.0f;

		float diff = DistanceToTarget();

		
		if (diff < -m_target.GetWidth() * 0.5f)
		{
			m_result = Result.TOO_LONG;
		}
		else if (diff > m_target.GetWidth() * 0.5f)
		{
			m_result = Result.TOO_SHORT;
		}
		else
		{
			m_grade = m_target.GetGrade(Mathf.Abs(diff));
			m_result = Result.MADE_IT;
		}

		// The result is fixed before the fudge, so the fudge adjusts the length without changing
		// the outcome already chosen.
		FudgeBridge(fudgeFactor);

		m_audioSource.PlayOneShot(AudioClips.INGAME_PLANK_WHOOSH.audioClip);
	}

	private void FudgeBridge(float fudgeFactor)
	{
		// With a supplied size, only the target value changes. Otherwise the plank's scale is
		// changed directly by the fudge factor along transform.up.
		if (m_ARSizePlankScale != 0)
		{
			if (m_result == Result.TOO_LONG)
			{
				m_ARSizePlankScale += fudgeFactor;
			}
			else if (m_result == Result.TOO_SHORT)
			{
				m_ARSizePlankScale -= fudgeFactor;
			}
		}
		else
		{
			if (m_result == Result.TOO_LONG)
			{
				transform.localScale += transform.up * fudgeFactor;
			}
			else if (m_result == Result.TOO_SHORT)
			{
				transform.localScale -= transform.up * fudgeFactor;
			}
		}
	}

	public IEnumerator BridgeFall()
	{
		// The fall waits plank length divided by walk speed. A length of 3 at speed 1.5 waits 2
		// seconds before physics takes over.
		float duration = transform.localScale.y / m_playerInfo.walkSpeed;

		float timer = 0.0f;
		while (timer < duration)
		{
			timer += Time.deltaTime;
			yield return null;
		}

		m_state = State.FALLING;
		GetComponent<Rigidbody>().isKinematic = false;
	}

	private void Drop()
	{
		m_dropTimer += Time.deltaTime;
		// Vector3.Lerp clamps its fraction, so the rotation stops at -90 once the timer passes 0.4
		// seconds.
		transform.localEulerAngles = Vector3.Lerp(m_startRotation, m_endRotation, m_dropTimer / DROP_DURATION);

		if (m_dropTimer >= DROP_DURATION)
		{
			// OnHorizontal resets the timer and sets LANDED. The scale block below then snaps the
			// height straight to the supplied size.
			OnHorizontal();

			transform.localEulerAngles = m_endRotation;
		}

		if (m_ARSizePlankScale != transform.localScale.y && m_ARSizePlankScale != 0)
		{
			// Each frame lerps from the current height toward the supplied size, so the plank
			// approaches that size faster than a straight line would.
			float arHeight = Mathf.Lerp(transform.localScale.y, m_ARSizePlankScale, m_dropTimer / DROP_DURATION);
			transform.localScale = new Vector3(transform.localScale.x, arHeight, transform.localScale.z);

			if (m_state != State.DROPPING)
			{
				transform.localScale = new Vector3(transform.localScale.x, m_ARSizePlankScale, transform.localScale.z);
			}
		}
	}

	public  void Configure(PlayerInfo playerInfo)
	{
		m_playerInfo = playerInfo;
		m_target = m_playerInfo.nextPlatform;

		transform.localPosition = Vector3.zero;

		// The y part is zeroed so the plank turns only around the vertical axis. It then sits at
		// the platform's offset, along that flat direction, from the platform's origin.
		Vector3 direction = (m_target.transform.position - transform.position).normalized;
		direction.y = 0;
		transform.right = direction.normalized;
		transform.localPosition = transform.parent.InverseTransformDirection(direction).normalized * m_playerInfo.activePlatform.GetOffset();
	}

	public float LadderLoopSFXVolume()
	{
		float result = transform.localScale.y;
		result *= LADDER_LOOP_VOLUME_SCALE;
		result = Mathf.Clamp(result, 0.0f, LADDER_LOOP_MAX_VOLUME);

		return result;
	}
		
	public float DistanceToTarget()
	{
		// The result is the flat distance from the plank's base to the target centre, minus the
		// plank's length. A positive value means the plank falls short.
		if (m_ARSizePlankScale != 0)
		{
			Vector3 dif = transform.localPosition - transform.parent.InverseTransformPoint(m_target.transform.position);
			return dif.magnitude - m_ARSizePlankScale;
		}
		else
		{
			Vector3 dif = transform.localPosition - transform.parent.InverseTransformPoint(m_target.transform.position);
			return dif.magnitude - transform.localScale.y;
		}
	}

	private void OnHorizontal()
	{
		m_dropTimer = 0.0f;
		m_state = State.LANDED;

		// A short plank gets no landing haptic. It waits in BridgeFall and then drops.
		if(m_result == Result.TOO_SHORT)
		{
			StartCoroutine(BridgeFall());
		}
		else
		{
			Core.Utils.HapticFeedbackManager.HEAVY_IMPACT_HAPTIC.Trigger(false);
		}

		m_audioSource.Stop();
		m_audioSource.PlayOneShot(AudioClips.INGAME_PLANK_BUMP.audioClip);

		// Grade sounds play only for the local player's plank. The grade stays NONE unless the
		// plank made it.
		if(m_playerInfo.isLocal)
		{
			switch (m_grade) 
			{
			case ScoreMarker.Grade.GOOD:
				Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.INGAME_GOOD, UI.UIManager.AUDIO_CHANNEL, 1.0f);
				break;
			case ScoreMarker.Grade.GREAT:
				Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.INGAME_GREAT, UI.UIManager.AUDIO_CHANNEL, 1.0f);
				break;
			case ScoreMarker.Grade.PERFECT:
				Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.PERFECT, UI.UIManager.AUDIO_CHANNEL, 1.0f);
				break;
			}
		}
	}
		
	public Result GetResult()
	{
		return m_result;
	}

	public ScoreMarker.Grade GetQuality()
	{
		return m_grade;
	}

	public State GetState()
	{
		return m_state;
	}

	public float GetSize()
	{
		return transform.localScale.y;
	}

	public float GetDistanceToTarget()
	{
		return DistanceToTarget();
	}

	public void Scale(float amount)
	{
		// Each call sets SCALING and adds amount × frame time to the length. A rate of 9 over half
		// a second adds 4.5 units.
		m_state = State.SCALING;
		transform.localScale += Vector3.up * Time.deltaTime * amount;
	}
}
