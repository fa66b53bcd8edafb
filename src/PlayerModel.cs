/*
 * Wraps one character model's animator, renderers and physics components. Configure records
 * whether the character flies, which picks the wing-flap loop or the walking loop for footsteps,
 * and sets the animator speed. Animation calls do nothing when no animator is assigned, but
 * Falling still stops the footstep channel. SetSilhouette turns the last material of each renderer
 * black and sets its fog and color-mask values.
 */
using System;
using Core.Utils;
using UnityEngine;
using UI;
using Core.Audio;

public class PlayerModel : BaseBehaviour
{
	private const float SILHOUETTE_FOG_HEIGHT = 100;
	private const string ANIM_PLANKPLAYER_ATTACK = "PlankPlayer_Attack";
	private const string ANIM_PLANKPLAYER_IDLE = "PlankPlayer_Idle";
	private const string ANIM_PLANKPLAYER_JUMP = "PlankPlayer_Jump";
	private const string ANIM_PLANKPLAYER_WALK = "PlankPlayer_Walk";
	private const string ANIM_PLANKPLAYER_FALLING = "PlankPlayer_Falling";
	private const string ANIM_PLANKPLAYER_IDLEINGAME = "PlankPlayer_IdleInGame";

	[SerializeField]
	private UIAnimator m_anim;
	[SerializeField]
	private SkinnedMeshRenderer m_renderer;

	private bool m_isFlyer;

	public void Configure(bool isFlyer, float animationSpeed)
	{
		m_isFlyer = isFlyer;
		m_anim.SetAnimatorSpeed(animationSpeed);
	}

	/// <summary>
	/// Only the last material is changed, and only when the renderer has two or more materials.
	/// Single-material renderers are left as they are. The fog band runs from height 100 to 101.
	/// </summary>
	public void SetSilhouette(Renderer renderer)
	{
		int length = renderer.materials.Length;
		if (length >= 2){
			int index = length - 1;
			renderer.materials[index].SetColor ("_ColorBot", Color.black);
			renderer.materials[index].SetColor ("_ColorMid", Color.black);
			renderer.materials[index].SetColor ("_ColorTop", Color.black);
			renderer.materials[index].SetFloat("_FogStartHeight", SILHOUETTE_FOG_HEIGHT);
			renderer.materials [index].SetFloat ("_FogEndHeight", (SILHOUETTE_FOG_HEIGHT + 1));
			renderer.materials [index].SetInt ("_ColorMask", 15);
		}
	}

	/// <summary>
	/// By default GetComponentsInChildren includes this object and its active descendants, but not
	/// inactive ones.
	/// </summary>
	public void SetSilhouette()
	{
		Renderer[] all_renderers = GetComponentsInChildren<Renderer>();
		foreach (Renderer sub_renderer in all_renderers)
			SetSilhouette (sub_renderer);
	}

	/// <summary>
	/// The footstep loop starts before the walk clip. PlayerPawn.Walk guards this call so the loop
	/// is not restarted every frame.
	/// </summary>
	public void Walk(bool playAudioFootsteps = true)
	{
		if (m_anim != null)
		{
			if (playAudioFootsteps) {
				PlayAudioFootsteps ();
			}
			m_anim.PlayAnimation (ANIM_PLANKPLAYER_WALK);
		}
	}

	private void PlayAudioFootsteps ()
	{
		if (m_isFlyer) {
			// Both loops use the footsteps channel, which Falling here and several PlayerPawn
			// methods stop by channel number.
			MonoSingleton<AudioManager>.Instance.Play (AudioClips.WING_FLAP_LOOP, (int)AudioChannelList.PLAYER_FOOTSTEPS_CHANNEL, 0, true, true, null, this.gameObject);
		} else {
			MonoSingleton<AudioManager>.Instance.Play (AudioClips.INGAME_ANIMAL_WALKS, (int)AudioChannelList.PLAYER_FOOTSTEPS_CHANNEL, 0, true, true, null, this.gameObject);
		}
	}

	public void Idle()
	{
		if (m_anim != null)
		{
			m_anim.PlayAnimation(ANIM_PLANKPLAYER_IDLE);
		}
	}

	public void IdleInGame()
	{
		// Checking the current clip keeps an ongoing in-game idle from being restarted on repeated
		// calls.
		if (m_anim != null && m_anim.GetCurrentAnim () != ANIM_PLANKPLAYER_IDLEINGAME)
		{
			m_anim.PlayAnimation(ANIM_PLANKPLAYER_IDLEINGAME);
		}
	}

	public void Falling()
	{
		MonoSingleton<AudioManager>.Instance.Stop ((int)AudioChannelList.PLAYER_FOOTSTEPS_CHANNEL);
		if (m_anim != null)
		{
			m_anim.PlayAnimation(ANIM_PLANKPLAYER_FALLING);
		}
	}

	public void Jump(Action callback)
	{
		if (m_anim != null)
		{
			// The callback is handed to the animator. PlayerPawn passes OnJumpFinished here, which
			// is what marks the pawn ready for input.
			m_anim.PlayAnimation(ANIM_PLANKPLAYER_JUMP, callback);
		}
	}

	public void Attack()
	{
		if (m_anim != null)
		{
			m_anim.PlayAnimation(ANIM_PLANKPLAYER_ATTACK);
		}
	}

	/// <summary>
	/// Acts only on a BoxCollider on this object, not on its children, and does nothing if there is
	/// none.
	/// </summary>
	public void SetTrigger(Boolean on)
	{
		BoxCollider collider = GetComponent<BoxCollider>();
		if (collider != null)
		{
			collider.isTrigger = on;
		}
	}

	/// <summary>
	/// The transform is detached from its parent only when a Rigidbody exists, and by default it is
	/// detached.
	/// </summary>
	public void SetKinematic(Boolean on, Boolean nullParent=true)
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body != null)
		{
			if (nullParent) {
				transform.SetParent (null);
			}
			body.isKinematic = on;
		}
	}
}
