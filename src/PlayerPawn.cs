/*
 * Controls the player character. It spawns the equipped model under a container, turns the
 * character toward target platforms, and drives animation and physics for walking, jumping,
 * falling and being thrown. Update records how far the character moved since the last frame;
 * throws and falls turn that into impulse force and spin. RotateToFacePlatform waits 0.1 s, plays
 * a turning sound and starts the turn. Input is allowed again only after a jump finishes, unless
 * the game settings turn off waiting for the turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlankServerObjects;
using Core.Utils;
using Core.Audio;

public class PlayerPawn : BaseBehaviour, IFollowTarget
{
	public const string PLAYER_MODEL_CATEGORY = "playermodel";

	public const float HEART_DURATION = 1.5f;
	public const float CROSSOVER_SPEED = 0.15f;
	private const float LENGTH_OF_GROUND_RAYCAST = 0.7f;
    private const float CHANCE_OF_VOCAL_TURNING_SOUND = 0.33f;
    private const float CHANCE_OF_NO_TURNING_SOUND = 0.5f; 

	[SerializeField]
	private float m_overallAnimSpeed = 1;
	[SerializeField]
	private float m_throwPower;
	[SerializeField]
	private float m_throwPowerShort = 1;
	[SerializeField]
	private float m_spinPower;
	[SerializeField]
	private Transform m_modelContainer;
	[Space(10)]
	[SerializeField]
	[Header("Player Animation Settings")]
	private AnimationCurve m_animCurve;
	[SerializeField]
	private float m_jumpTurnSpeed;
	[SerializeField]
	private GameObject m_heartAnim;
	[SerializeField]
	private GameObject m_keyOverHeadPrefab;

	/// <summary>
	/// World-space movement since the previous frame, set in Update.
	/// </summary>
	private Vector3 m_deltaDisplacement;
	private Vector3 m_lastPosition;
	private Rigidbody m_rigidBody;
	private Transform m_targetPlatform;
	private Vector3 m_targetDirection;
	private Quaternion m_targetRotation;
	/// <summary>
	/// Set false by RotateToFacePlatform and true only in OnJumpFinished.
	/// </summary>
	private bool m_isPlayerPawnReady = false;
	private bool m_allowRotation = false;
	private bool m_isWalking = false;
	/// <summary>
	/// Progress of the current turn; it runs from 0 until it reaches at least 1.
	/// </summary>
	private float m_lerpTime = 0f;
	private bool m_falling = false;
	private Vector3 m_characterSize;
    private bool m_lastTurningSoundWasVocal = false; 

		private PlayerModel m_playerModel;
	private GameObject m_overHeadKey;
    private PlayerModelAccessor m_accessor;
	private List<PlayerModelAccessor> m_unlockedAnimals;

	/// <summary>
	/// Every handler subscribed here is removed in OnDestroy.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		GameEvents.Reset += Reset;
		GameEvents.SelectedItem += SetModel;
		UIEvents.XPRewardClosed += HandleXPRewardClosed;
		UIEvents.XPRewardEquip += HandleXPRewardEquip;
		UIEvents.ItemEquipped += HandleItemEquipped;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		GameEvents.Reset -= Reset;
		GameEvents.SelectedItem -= SetModel;
		UIEvents.XPRewardClosed -= HandleXPRewardClosed;
		UIEvents.XPRewardEquip -= HandleXPRewardEquip;
		UIEvents.ItemEquipped -= HandleItemEquipped;
	}

	protected override void Start()
	{
		base.Start();

		SetModelToCurrent();
	}

	protected override void Update()
	{
		base.Update();

		// The displacement must be computed before m_lastPosition is overwritten. On the first
		// frame m_lastPosition is zero, so the delta equals the whole position.
		m_deltaDisplacement = transform.position - m_lastPosition;
		m_lastPosition = transform.position;

		RotateToPlatform();
	}

	private void HandleXPRewardClosed()
	{
		SaveDataManager.SetBool("can_show_collection_tutorial", true);

		SetModelToCurrent();
	}

	private void HandleXPRewardEquip(string category)
	{
		SaveDataManager.SetString("player_equipped_category", category);
	}

	private void HandleItemEquipped(InventoryItemAccessor itemInfo)
	{
		if (itemInfo != null) {
			SaveDataManager.SetString ("player_equipped_category", itemInfo.category);
		}
	}

	private void SetModelToCurrent()
	{
		// Falls back to the "playermodel" category when no category has been saved. If the
		// returned item is not a PlayerModelAccessor, the cast throws.
		string currentlyEquippedCategory = SaveDataManager.GetString("player_equipped_category", PLAYER_MODEL_CATEGORY);
		m_accessor = (PlayerModelAccessor)MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippedItemFromCategory(currentlyEquippedCategory);
		SetModel(m_accessor, false);
	}

	/// <summary>
	/// Also subscribed to GameEvents.SelectedItem, so previewed items replace the model too, shown
	/// as silhouettes when locked. This path does not update m_accessor.
	/// </summary>
	private void SetModel(PlayerModelAccessor item, bool locked)
	{
		// set new player model
		Vector3 oldPosition = m_modelContainer.position;

		for (int i = m_modelContainer.childCount - 1; i >= 0; i--)
		{
			Transform child = m_modelContainer.GetChild(i);

			// Children are visited last to first, so oldPosition ends as the position of child 0.
			oldPosition = child.transform.position;

			GameObject.Destroy(child.gameObject);
		}

		m_playerModel = Instantiate<PlayerModel>(item.playerModel, m_modelContainer, false);
		m_playerModel.Configure(item.isFlyer, m_overallAnimSpeed);

		// While falling, the new model is placed where the old one was, so a swap mid-fall does
		// not snap it back into the container.
		if (m_falling) {
			m_playerModel.transform.position = oldPosition;
		}
		
		GameObject modelObject = m_playerModel.gameObject;
		modelObject.tag = tag;
		m_rigidBody = modelObject.GetComponent<Rigidbody>();
		m_rigidBody.isKinematic = true;
		// This size sets the start and length of the ground raycast.
		m_characterSize = modelObject.GetComponent<BoxCollider>().size;

		if (locked)
		{
			m_playerModel.SetSilhouette();
		}
	}

	/// <summary>
	/// m_accessor is only set in SetModelToCurrent, so this and the name getter report the saved
	/// equipped item, not a previewed one.
	/// </summary>
	public Sprite GetEquippedCharacterImage()
	{
		return m_accessor.displayImage;
	}

	public string GetEquippedCharacterName()
	{
		return Core.Localisation.TextManager.Get (m_accessor.localisationKey);
	}

	private void RotateToPlatform()
	{
		// The target is flattened to the pawn's own height, so the character only turns around the
		// vertical axis. With m_jumpTurnSpeed at 2, m_lerpTime reaches 1 after about 0.5 s. Each
		// frame lerps from the current rotation, which compounds the easing, so FacePlatform snaps
		// to the exact heading at the end.
		if (m_allowRotation && m_targetPlatform != null)
		{
			// store time to lerp between control points
			m_lerpTime += Time.deltaTime * m_jumpTurnSpeed;

			// set target velocity, direction and rotation
			m_targetDirection = new Vector3(m_targetPlatform.position.x, transform.position.y, m_targetPlatform.position.z) - transform.position;
			m_targetRotation = Quaternion.LookRotation(m_targetDirection, Vector3.up);

			// set the rotation on the bird
			transform.rotation = Quaternion.Lerp(transform.rotation, m_targetRotation, m_animCurve.Evaluate(m_lerpTime));

			if (m_lerpTime >= 1.0f)
			{
				m_allowRotation = false;
				m_lerpTime = 0f;
				OnRotateFinished();
			}
		}
	}

	public void ThrowIntoTheAbyss(Vector3 midpoint)
	{
		// The impulse points toward the midpoint, scaled by m_throwPowerShort. Falling then adds
		// spin from the last frame's movement.
		Vector3 direction = (midpoint - transform.position).normalized;
		m_rigidBody.isKinematic = false;
		m_rigidBody.AddForce(direction * m_throwPowerShort, ForceMode.Impulse);
		Falling ();
	}

	private void OnRotateFinished()
	{
		FacePlatform();
	}

	private void OnJumpFinished()
	{
		m_isPlayerPawnReady = true;
		IdleInGame ();
	}

	/// <summary>
	/// Keep turning a few frames after lerp as it will go off target slightly
	/// </summary>
	private void FacePlatform()
	{
		m_targetDirection = new Vector3(m_targetPlatform.position.x, transform.position.y, m_targetPlatform.position.z) - transform.position;
		m_targetRotation = Quaternion.LookRotation(m_targetDirection, Vector3.up);
		transform.rotation = m_targetRotation;
	}

	public void ThrowForward()
	{
		m_rigidBody.isKinematic = false;
		// Dividing displacement by deltaTime gives a velocity estimate. For example, 0.05 units in
		// 0.02 s is 2.5 units/s, then scaled by m_throwPower; spin is scaled the same way by
		// m_spinPower.
		m_rigidBody.AddForce(m_deltaDisplacement * m_throwPower / Time.deltaTime, ForceMode.Impulse);
		m_rigidBody.AddTorque(m_deltaDisplacement * m_spinPower / Time.deltaTime, ForceMode.Impulse);
	}

	/// <summary>
	/// Clears readiness and stops the footstep loop at once. The rest is delayed by JumpAfterDelay.
	/// </summary>
	public void RotateToFacePlatform(Transform target, bool jump = false)
	{
		m_isPlayerPawnReady = false;
		MonoSingleton<AudioManager>.Instance.Stop ((int)AudioChannelList.PLAYER_FOOTSTEPS_CHANNEL);
		StartCoroutine(JumpAfterDelay(target, jump));
	}

	public Boolean AllowInput()
	{
		PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings ();
		// When plankWaitsForPlayerToTurn is off, input is always allowed.
		return m_isPlayerPawnReady || !settings.gameplaySettings.plankWaitsForPlayerToTurn;
	}

	IEnumerator JumpAfterDelay(Transform target, bool jump = false)
	{
		yield return new WaitForSeconds(0.1f);
		
		PlayTurningSound ();

		if (jump)
		{
			m_playerModel.Jump(OnJumpFinished);
		}

		// Rotation starts only when both the flag is set and a target exists, so the target is
		// assigned here after the delay.
		m_allowRotation = true;
		m_targetPlatform = target;
	}

	private void PlayTurningSound()
	{
		// Re-reads the equipped item instead of using m_accessor.
		string currentlyEquippedCategory = SaveDataManager.GetString("player_equipped_category", PLAYER_MODEL_CATEGORY);
		PlayerModelAccessor currentAccessor = (PlayerModelAccessor)MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippedItemFromCategory(currentlyEquippedCategory);

		List<AudioClipReference> clipsFilteredForNulls = new List<AudioClipReference> ();

        AudioClipReference[] audioSet = null;

        // With no platforms yet, a vocal sound always plays. Otherwise a vocal never follows a
        // vocal. After a non-vocal turn: vocal 0.33, silence 0.335, non-vocal 0.335. After a vocal
        // turn: silence 0.5, non-vocal 0.5.
        if (Gameplay.Instance.GetNumPlatforms() == 0)
        {
            audioSet = currentAccessor.turningSounds;
            m_lastTurningSoundWasVocal = true;
        }
        else
        {

            if (!m_lastTurningSoundWasVocal)
            {
                float randomVocalDecider = UnityEngine.Random.value;
                if (randomVocalDecider < CHANCE_OF_VOCAL_TURNING_SOUND)
                {
                    audioSet = currentAccessor.turningSounds;
                    m_lastTurningSoundWasVocal = true;
                }
            }
            if (audioSet == null)
            {
                // Cleared even when the turn ends up silent.
                m_lastTurningSoundWasVocal = false;

                float randomDecider = UnityEngine.Random.value;
                if (randomDecider < CHANCE_OF_NO_TURNING_SOUND)
                {
                    return;
                }

                audioSet = currentAccessor.nonVocalTurningSounds;
            }
        }   
		// Null entries are dropped and one clip is picked uniformly; Range's int upper bound is
		// exclusive. An empty or all-null set plays nothing.
		for (int i = 0; i < audioSet.Length; i++) {
			if (audioSet [i] != null) {
				clipsFilteredForNulls.Add (audioSet [i]);
			}
		}
		if (clipsFilteredForNulls.Count == 0) {
			return;
		}
		int index = UnityEngine.Random.Range (0, clipsFilteredForNulls.Count);
		AudioClipReference clip = clipsFilteredForNulls [index];

		MonoSingleton<AudioManager>.Instance.PlayOneShot (clip, (int)AudioChannelList.PLAYER_TURNING_CHANNEL);
	}

	public void Walk()
	{
		// Idle, IdleInGame, Jump, Attack and Falling clear m_isWalking, which lets the next Walk
		// restart the animation and footsteps.
		if (!m_isWalking)
		{
			m_isWalking = true;
			m_playerModel.Walk(true);
		}
	}

	public Boolean IsFalling()
	{
		return m_falling;
	}

	public Boolean CheckForGroundBelowMe()
	{
		RaycastHit hit;
		// The ray starts half the character's height above the pivot and reaches 0.7 of the height
		// downward. For height 2, it starts 1 up and ends 0.4 below the pivot. The direction is
		// the pawn's local down.
		Vector3 rayCastFromPosition = transform.position + Vector3.up * m_characterSize.y * 0.5f;
		Boolean isGroundBelow = Physics.Raycast(rayCastFromPosition, transform.TransformDirection(-Vector3.up), out hit, m_characterSize.y * LENGTH_OF_GROUND_RAYCAST);
		if (!isGroundBelow) {
			MonoSingleton<AudioManager>.Instance.Stop ((int)AudioChannelList.PLAYER_FOOTSTEPS_CHANNEL);
		}
		return isGroundBelow;
	}

	public void Idle()
	{
		m_isWalking = false;
		m_playerModel.Idle();
	}

	public void IdleInGame()
	{
		m_isWalking = false;
		m_playerModel.IdleInGame ();
	}

	public void Falling()
	{
		MonoSingleton<AudioManager>.Instance.Stop ((int)AudioChannelList.PLAYER_FOOTSTEPS_CHANNEL);
		// Switches the model to physics-driven motion and spins it using the last frame's
		// movement.
		m_rigidBody.isKinematic = false;
		m_isWalking = false;
		m_falling = true;
		m_playerModel.Falling();

		m_rigidBody.AddTorque(m_deltaDisplacement * m_spinPower / Time.deltaTime, ForceMode.Impulse);
	}

	public void ShowLove(FollowController followController)
	{
		GameObject heart = Instantiate<GameObject>(m_heartAnim, followController.transform, false);
		heart.SetActive(true);
		StartCoroutine(DoShowLove(heart));
	}

	private IEnumerator DoShowLove(GameObject heart)
	{
		float elapsed = 0;

		heart.SetActive(true);
		// Jump leads to OnJumpFinished, so showing love also marks the pawn ready. The heart is
		// destroyed after HEART_DURATION.
		Jump();

		while (elapsed < HEART_DURATION)
		{
			elapsed += Time.deltaTime;
			yield return null;
		}

		heart.SetActive(false);
		Destroy(heart);
	}

	public void Jump()
	{
		m_isWalking = false;
		m_playerModel.Jump(OnJumpFinished);
	}

	public void Attack()
	{
		m_isWalking = false;
		m_playerModel.Attack();
	}

	private void ResetVelocity()
	{
		// m_rigidBody belongs to the model, so this returns the model to the container's origin
		// with no rotation.
		m_rigidBody.velocity = Vector3.zero;
		m_rigidBody.transform.localPosition = Vector3.zero;
		m_rigidBody.transform.localRotation = Quaternion.identity;
		m_rigidBody.isKinematic = true;
	}

	/// <summary>
	/// Runs on GameEvents.Reset and clears any turn in progress and the falling state.
	/// </summary>
	public void Reset()
	{
		ResetVelocity();
		IdleInGame ();
		m_allowRotation = false;
		m_lerpTime = 0f;
		m_falling = false;
		m_rigidBody.isKinematic = true;
	}

	public Transform GetTargetPlatform()
	{
		return m_targetPlatform;
	}

	public Vector3 GetPosition()
	{
		return transform.position;
	}

	public void SetupForThemeTransition(bool transitioning)
	{
		// During a theme transition the body is driven by physics with rotation frozen. Afterwards
		// it goes back to kinematic with no constraints.
		if(transitioning)
		{
			m_rigidBody.isKinematic = false;
			m_rigidBody.constraints = RigidbodyConstraints.FreezeRotation;
			return;
		}

		m_rigidBody.isKinematic = true;
		m_rigidBody.constraints = RigidbodyConstraints.None;
	}

	/// <summary>
	/// Highlight that there is key to unlock a new character
	/// </summary>
	public void ShowKeyFloatingOverHead()
	{
		// The key is parented to the model container. SetModel destroys every child there, so a
		// model swap also removes the key.
		m_overHeadKey = GameObject.Instantiate<GameObject>(m_keyOverHeadPrefab, m_modelContainer);
	}

	public void RemoveKeyFloatingOverHead()
	{
		// Unity's overloaded null check also treats an already destroyed key as absent.
		if(m_overHeadKey != null)
		{
			// Destroy takes effect at the end of the frame, so detaching first removes the key
			// from the hierarchy right away.
			m_overHeadKey.transform.parent = null;
			GameObject.Destroy(m_overHeadKey);
			m_overHeadKey = null;
		}
	}
}
