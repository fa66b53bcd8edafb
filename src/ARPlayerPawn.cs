using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// ARPlayerPawn.
/// 
/// Describes the behaviour of the pawn in AR Game and holds
/// all the information about it.
/// </summary>
public class ARPlayerPawn : Core.Utils.BaseBehaviour
{
    // Constants
    //

    private const float LENGTH_OF_GROUND_RAYCAST = 0.7f;

    private const float CHANCE_OF_VOCAL_TURNING_SOUND = 0.33f;

    private const float CHANCE_OF_NO_TURNING_SOUND = 0.5f;

    private const float JUMP_TIME = 2.0f;

    private const float THROW_POWER = 0.015f;

    private const float THROW_POWER_SHORT = 0.12f;

    // Private Behaviours
    //

    [SerializeField]
    private PlayerInfo m_info;

    [SerializeField]
    private ARPlayerController m_controller;

    [SerializeField]
    private PlayerModelAccessor m_hostAccessor;

    [SerializeField]
    private PlayerModelAccessor m_clientAccessor;

    [SerializeField]
    private float m_spinPower;

    [SerializeField]
    private Transform m_modelContainer;

    [SerializeField]
    private float m_overallAnimSpeed = 1f;

    [SerializeField]
    private AnimationCurve m_animCurve;

    [SerializeField]
    private float m_jumpTurnSpeed;

    [SerializeField]
    private AudioSource m_audioSource;

    private float m_lerpTime = 0.0f;

    private Vector3 m_deltaDisplacement;

    private Vector3 m_lastPosition;

    private Rigidbody m_rigidBody;

    private Vector3 m_targetDirection;
    private Quaternion m_targetRotation;

    private bool m_gameOver;

    private Vector3 m_characterSize;

    private bool m_lastTurningSoundWasVocal = false;

    private PlayerModel m_playerModel;

    private PlayerModelAccessor m_currentAccessor;

    /// <summary>
    /// Subscribes to the game events.
    /// </summary>
    protected override void Awake()
    {
        // The four subscriptions are static events, so each must be removed in OnDestroy or the
        // handlers keep firing on a destroyed pawn.
        base.Awake();
        GameEvents.StartARGame += HandleStartGame;
        GameEvents.ARPlayerRespawned += Respawn;
        NetworkEvents.GameOver += HandleNetworkGameOver;
        GameEvents.ARGameOver += HandleGameOver;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.StartARGame -= HandleStartGame;
        GameEvents.ARPlayerRespawned -= Respawn;
        NetworkEvents.GameOver -= HandleNetworkGameOver;
        GameEvents.ARGameOver -= HandleGameOver;

        // m_info must be set by Configure before destruction, since this dereferences it without a
        // null check.
        if (m_info.isLocal)
        {
            // Stop hinting the next platform
            ARManager.Instance.StopFindPlayerArrow(gameObject);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Start reads m_info and its active platform, so Configure has to run before the first
        // frame of this object.
        if (m_info.isLocal)
        {
            // Find the next platform
            var hintArrowMat = m_info.activePlatform.GetComponentInChildren<Renderer>().sharedMaterial;
            ARManager.Instance.StartFindPlayerArrow(gameObject, hintArrowMat);
        }
    }

    private void HandleGameOver(PlayerInfo playerInfo)
    {
        m_gameOver = true;
    }

    private void HandleNetworkGameOver(int id)
    {
        if (id == m_info.playerIndex)
        {
            // Send event so everyone can see the winner
            GameEvents.SendARGameOverEvent(m_info);
        }
    }

    public void Configure(PlayerInfo info)
    {
        m_info = info;

        transform.position = m_info.activePlatform.transform.position;
        transform.rotation = m_info.activePlatform.transform.rotation;

        m_controller.Configure(m_info);

        // In multiplayer the host flag picks the model; otherwise only a local controller gets the
        // host model and any other controller gets the client one.
        if (ARGameplay.s_gameType == ARGameplay.GameType.MULTIPLAYER)
        {
            m_currentAccessor = m_info.isHost
                                    ? m_hostAccessor
                                    : m_clientAccessor;
        }
        else
        {
            m_currentAccessor = m_controller is ARLocalPlayerController
                                    ? m_hostAccessor
                                    : m_clientAccessor;
        }

		// The model is parented to the container without keeping world position, so it sits at the
		// container's local origin.
		m_playerModel = Instantiate<PlayerModel>(m_currentAccessor.playerModel, m_modelContainer, false);
        m_playerModel.Configure(false, m_overallAnimSpeed);

        var playerObject = m_playerModel.gameObject;

		m_rigidBody = playerObject.GetComponent<Rigidbody>();
        // The body stays kinematic while walking and turning; only the falling paths switch
        // physics on.
        m_rigidBody.isKinematic = true;

        var boxCollider = playerObject.GetComponent<BoxCollider>();
        // The collider height later sets both the ground raycast origin and its length.
        m_characterSize = boxCollider.size;
    }

    private void HandleStartGame()
    {
        m_gameOver = false;
        m_info.isWaitingForGameStart = false;
    }

    private void TryStartJumping()
    {
        // A jump only starts from idle while not yet facing the platform; TryJump sets the facing
        // flag, so this fires once per platform.
        if (m_info.state == PlayerInfo.State.IDLE && !m_info.isFacingPlatform)
        {
            if(m_gameOver)
            {
				m_playerModel.Idle();
                return;
            }

            // With no next platform the pawn stays idle and keeps checking every frame.
            if(m_info.nextPlatform != null)
            {
				m_playerModel.Jump(null);
                PlayTurningSound();
                m_info.state = PlayerInfo.State.JUMPING;
            }
        }
    }

    private void TryStartScaling()
    {
        // Scaling is allowed while still turning, so input during the jump is not lost.
        if ((m_info.state == PlayerInfo.State.IDLE || m_info.state == PlayerInfo.State.JUMPING) && m_controller.CheckInput())
        {
            m_info.isScaling = true;

            if(ARGameplay.s_gameType == ARGameplay.GameType.MULTIPLAYER && m_info.isLocal)
            {
                NetworkMessenger.SendNetworkMessage(NetworkMessenger.PLANK_STARTED, new PlankMessage());
            }
        }
    }

    private void TryStartWalking()
    {
        // Walking waits until the bridge has finished dropping, and the state then becomes WALKING
        // so this starts the coroutine only once.
        if(m_info.state == PlayerInfo.State.DROPPING && m_info.activeBridge.GetState() != ARBridge.State.DROPPING)
        {
            StartCoroutine(WalkToPlatform());
        }
    }
    
    // turn towards plank if on wrong orientation...
    private void TryJump()
    {
        if (m_info.state == PlayerInfo.State.JUMPING)
        {
            // m_lerpTime grows by deltaTime times m_jumpTurnSpeed, so the turn ends after
            // JUMP_TIME / m_jumpTurnSpeed seconds; with a speed of 1 that is 2 s.
            m_lerpTime += Time.deltaTime * m_jumpTurnSpeed;
            m_targetDirection = new Vector3(m_info.nextPlatform.transform.position.x, transform.position.y, m_info.nextPlatform.transform.position.z) - transform.position;
            m_targetRotation = Quaternion.LookRotation(m_targetDirection, Vector3.up);

            // Lerping from the current rotation each frame eases in on top of the curve, so the
            // rotation is snapped exactly once the time is up.
            transform.rotation = Quaternion.Lerp(transform.rotation, m_targetRotation, m_animCurve.Evaluate(m_lerpTime));

            if (m_lerpTime >= JUMP_TIME)
            {
                m_lerpTime = 0.0f;
                m_targetDirection = new Vector3(m_info.nextPlatform.transform.position.x, transform.position.y, m_info.nextPlatform.transform.position.z) - transform.position;
                m_targetRotation = Quaternion.LookRotation(m_targetDirection, Vector3.up);

                transform.rotation = m_targetRotation;

                m_info.isFacingPlatform = true;
                m_info.state = PlayerInfo.State.IDLE;
				m_playerModel.IdleInGame();
            }
        }
    }

    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // m_info is null until Configure runs, and nothing moves before the game start event.
        if(m_info == null || m_info.isWaitingForGameStart)
        {
            return;
        }

        // The per-frame displacement is kept for the throw and spin impulses, which divide it by
        // deltaTime to get a velocity.
        m_deltaDisplacement = transform.position - m_lastPosition;
        m_lastPosition = transform.position;

        TryStartJumping();
        TryStartScaling();
        TryStartWalking();
        TryJump();
    }

    #region Falling functions

    /// <summary>
    /// Throws the player character.
    /// </summary>
    public void ThrowForward()
    {
        m_rigidBody.isKinematic = false;
        // Displacement over deltaTime is the walking velocity, so a too-long plank sends the pawn
        // on in the direction it was walking.
        m_rigidBody.AddForce(m_deltaDisplacement * THROW_POWER / Time.deltaTime, ForceMode.Impulse);
        m_rigidBody.AddTorque(m_deltaDisplacement * m_spinPower / Time.deltaTime, ForceMode.Impulse);
    }

    private void PlayTurningSound()
    {
        Core.Audio.AudioClipReference clipToPlay;

        // Vocal and non-vocal clips alternate strictly, starting with a vocal one.
        if (!m_lastTurningSoundWasVocal)
             clipToPlay = m_currentAccessor.turningSounds.GetRandom();
        else      
            clipToPlay = m_currentAccessor.nonVocalTurningSounds.GetRandom();

        m_audioSource.PlayOneShot(clipToPlay.audioClip);

        // Alternate between vocal and non vocal turning sounds
        m_lastTurningSoundWasVocal = !m_lastTurningSoundWasVocal;
    }

    /// <summary>
    /// Handles the end of the walking phase
    /// depending on whether the bridge was too short and too long
    /// </summary>
    private void HandleEndOfWalk()
    {
		// Stops the looping walk sound started in WalkToPlatform.
		m_audioSource.Stop();

        // if bridge is not too short nor too long, I'm at my next platform
        if (m_info.plankLengthState == ARBridge.Result.MADE_IT)
        {
			m_info.state = PlayerInfo.State.IDLE;
			m_info.isFacingPlatform = false;
			m_info.activeBridge = null;
			// On success the next platform becomes the active one and is cleared, so
			// TryStartJumping waits for a new platform.
			m_info.activePlatform = m_info.nextPlatform;
			m_info.nextPlatform = null;
        }
        else
        {
            m_audioSource.PlayOneShot(AudioClips.INGAME_ANIMAL_FALLS.audioClip);
            m_audioSource.PlayOneShot(m_currentAccessor.fallingSounds.GetRandom().audioClip);
            m_info.state = PlayerInfo.State.FALLING;

			m_playerModel.Falling();

            // if bridge is too short, player is thrown into the abyss
            if (m_info.plankLengthState != ARBridge.Result.TOO_LONG)
            {
                // if bridge is too short I have to check whether there is ground
                // below me, because if there is not I am "thrown" by physics
                // into the abyss
                if (CheckForGroundBelowMe())
                {
                    // Midpoint between the platforms; for example platforms at x 0 and x 4 give x
                    // 2.
                    Vector3 pos = 
                        m_info.activePlatform.transform.position + 
                        (m_info.nextPlatform.transform.position - m_info.activePlatform.transform.position) / 2.0f;

                    ThrowIntoTheAbyss(pos);
                }
            }
            // if bridge is too long, player flops forward into the abyss
            else
            {
                ThrowForward();
            }
        }
    }

    private void Respawn(PlayerInfo playerInfo)
    {
        // Every pawn gets the respawn event, so only the matching player reacts.
        if(playerInfo == m_info)
        {
            // Snap back to previous platform
            transform.position = m_info.activePlatform.transform.position;
            m_info.state = PlayerInfo.State.IDLE;

            // Assumes a bridge exists; respawn only makes sense after a failed crossing.
            Destroy(m_info.activeBridge.gameObject);
            m_info.activeBridge = null;

			m_playerModel.IdleInGame();
            ResetVelocity();
        }
    }

    /// <summary>
    /// returns true if there is ground below us, false otherwise
    /// </summary>
    public bool CheckForGroundBelowMe()
    {
        RaycastHit hit;
        // The ray starts half a character height up and reaches 0.7 of the height, so it ends 0.2
        // of the height below the feet.
        var rayOrigin = transform.position + Vector3.up * m_characterSize.y * 0.5f;
        bool isGroundHit =
            Physics.Raycast(rayOrigin, transform.TransformDirection(Vector3.down), out hit, m_characterSize.y * LENGTH_OF_GROUND_RAYCAST);

        if (!isGroundHit)
        {
            // stop playing the walking sound
            m_audioSource.Stop();
        }
        return isGroundHit;
    }

    private void ResetVelocity()
    {
        m_rigidBody.velocity = Vector3.zero;
        // Resets the model, not the pawn, to the container origin, undoing any drift from the
        // physics fall.
        m_rigidBody.transform.localPosition = Vector3.zero;
        m_rigidBody.transform.localRotation = Quaternion.identity;
        m_rigidBody.isKinematic = true;
    }

    /// <summary>
    /// throws the player into the abyss in the direction of where the
    /// plank should have ended (the mid point between the two platforms)
    /// </summary>
    /// <param name="midpoint">midpoint between the platforms
    /// we will be throwing the player towards this point</param>
    public void ThrowIntoTheAbyss(Vector3 midpoint)
    {
        Vector3 throwDir = (midpoint - transform.position).normalized;
        
        m_rigidBody.isKinematic = false;
        m_rigidBody.AddForce(throwDir * THROW_POWER_SHORT, ForceMode.Impulse);
        m_info.state = PlayerInfo.State.FALLING;
        m_rigidBody.AddTorque(m_deltaDisplacement * m_spinPower / Time.deltaTime, ForceMode.Impulse);
    }
    #endregion

    #region Walking functions

    /// <summary>
    /// This functions moves the pawn to the end of the bridge
    /// after waiting a certain amount of time.
    /// </summary>
    private IEnumerator WalkToPlatform()
    {
        float timer = 0.0f;

        // Cache old values
        m_info.state = PlayerInfo.State.WALKING;
        m_audioSource.Play();
		m_playerModel.Walk(false);

        Vector3 bridgeStart = transform.position;
        Vector3 bridgeEnd;

        switch (m_info.plankLengthState)
        {
            case ARBridge.Result.TOO_SHORT:
            case ARBridge.Result.TOO_LONG:
                // A failed plank walks the pawn along the platform direction for the bridge length
                // plus one unit, scaled by the parent.
                bridgeEnd = bridgeStart +
                            (m_info.nextPlatform.transform.position - m_info.activePlatform.transform.position).normalized * ((m_info.activeBridge.transform.localScale.y + 1) * transform.parent.localScale.y);
                break;
            default:
                bridgeEnd = m_info.nextPlatform.transform.position;
                break;
        }

        // Keeps the walk level so the pawn does not climb or sink towards the platform origin.
        bridgeEnd.y = bridgeStart.y;
        // The walk time follows the bridge scale, not the distance travelled; a scale of 8 at
        // speed 4 takes 2 s.
        var walkDuration = m_info.activeBridge.transform.localScale.y / m_info.walkSpeed;

        do
        {
            // Clamping the timer makes the last step land exactly on bridgeEnd.
            timer = Mathf.Min(timer + Time.deltaTime, walkDuration);

            var timerPercentage = timer / walkDuration;

            if (m_info.state != PlayerInfo.State.FALLING)
            {
                transform.position = Vector3.Lerp(bridgeStart, bridgeEnd, timerPercentage);
            }

            //Throw into the abyss if character is over the edge
            if (m_info.plankLengthState == ARBridge.Result.TOO_SHORT && !CheckForGroundBelowMe())
            {
				m_rigidBody.isKinematic = false;
                m_info.state = PlayerInfo.State.FALLING;

                m_audioSource.Stop();
				m_playerModel.Falling();

				m_rigidBody.AddTorque(m_deltaDisplacement * m_spinPower / Time.deltaTime, ForceMode.Impulse);
                yield break;
            }

            yield return null;
        } while (timer < walkDuration);

        HandleEndOfWalk();
    }

    #endregion Walking functions
}
