/*
 * Moves a companion animal model that trails an IFollowTarget at a set distance. The animal may
 * start caged; when the player touches it, it is freed, slides toward the player and begins
 * following. Each frame, Update walks it forward toward the target's next platform and retargets
 * after passing that platform. After a gameplay failure it stops following. StoreState and Revert
 * save and restore a shallow copy of the follow state plus position so a continue can roll the
 * animal back. A Reset event destroys the animal.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

public class FollowController : BaseBehaviour, IFollowTarget
{
  private const float ANIMAL_MODEL_SCALE = .7f;
  private const float CAGED_ANIMAL_Y_POSITION = .1f;
  private const float CAGED_ANIMAL_Y_ROTATION = -90f;

  private const float SPEED = 5f;
  private const float LEASH_DISTANCE = .75f;

  [SerializeField]
  private Transform m_modelContainer;

  [SerializeField]
  private AnimationCurve m_spawnCurve;

  [System.Serializable]
  private class State
  {
    public IFollowTarget target;
    public Transform nextPlatform;
    public Vector3 position;
    public bool failedTooLong;
    public bool isCaged;
    public bool stopNext;
    public bool canFollow = true;

    public State Clone()
    {
      return MemberwiseClone() as State;
    }
  }




  private State m_state = new State();


  /// <summary>
  /// Stays null until StoreState runs or Revert builds its fallback snapshot.
  /// </summary>
  private State m_memento;

  private PlayerModel m_playerModel;
  /// <summary>
  /// Once the target is farther than m_distance plus LEASH_DISTANCE, walking starts, and it
  /// continues until the gap falls to m_distance.
  /// </summary>
  private float m_distance;



  private bool m_isWalking;


  private PlayerModelAccessor m_accessor;

  protected override void Awake()
  {
    base.Awake();

    GameEvents.Continue += HandleContinue;
    GameEvents.Reset += HandleReset;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();

    GameEvents.Continue -= HandleContinue;
    GameEvents.Reset -= HandleReset;
  }


  private void HandleReset()
  {
    Destroy(gameObject);
  }

  private void HandleContinue()
  {
    m_state.canFollow = true;
  }


  public string GetName()
  {
    return Core.Localisation.TextManager.Get(m_accessor.localisationKey);
  }

  /// <summary>
  /// Config has to run before Update can walk the animal, since it creates m_playerModel. A caged
  /// animal is raised, rotated, made a kinematic trigger and registered with TrailController.
  /// </summary>
  public void Config(IFollowTarget target, PlayerModelAccessor accessor, float distance, bool caged = false)
  {
    m_state.target = target;
    m_distance = distance;
    m_accessor = accessor;

    m_playerModel = Instantiate(accessor.playerModel, m_modelContainer, false);
    m_playerModel.transform.localScale = Vector3.one * ANIMAL_MODEL_SCALE;

    m_state.isCaged = caged;

    if (caged)
    {
      m_playerModel.transform.localPosition += Vector3.up * CAGED_ANIMAL_Y_POSITION;

      transform.localRotation = Quaternion.Euler(new Vector3(0, CAGED_ANIMAL_Y_ROTATION, 0));

      m_playerModel.SetTrigger(true);
      m_playerModel.SetKinematic(true);

      MonoSingleton<TrailController>.Instance.CreateCaged(this);
    }

    var mesh = m_playerModel.GetComponentInChildren<SkinnedMeshRenderer>();
    // Only the first material slot is kept on the skinned mesh.
    mesh.materials = new Material[] { mesh.materials[0] };
  }

  public void SetContainer(Transform container)
  {
    transform.SetParent(container);
  }


  public void SetTarget(IFollowTarget target)
  {
    m_state.target = target;
  }


  /// <summary>
  /// This needs a snapshot already taken by StoreState.
  /// </summary>
  public void SetPreviousTarget(IFollowTarget target)
  {
    m_memento.target = target;
  }


  public void StoreState()
  {
    m_memento = m_state.Clone();
    m_memento.position = transform.position;
  }


  public void Revert()
  {
    // With no snapshot after a too-long failure, a snapshot is built at the target's position and
    // the model is hidden. It reappears through ScaleUp once Update sees the target beyond the
    // leash distance.
    if (m_memento == null && m_state.failedTooLong)
    {
      m_memento = m_state.Clone();
      m_memento.position = m_memento.target.GetPosition();
      m_modelContainer.gameObject.SetActive(false);
    }

    // Cloning keeps the stored snapshot unchanged, so later edits to m_state do not affect it and
    // the same snapshot can be restored again.
    m_state = m_memento.Clone();
    transform.position = m_state.position;
    m_state.failedTooLong = false;
  }


  private void OnTriggerEnter(Collider other)
  {
    if (m_state.isCaged && other.tag == "Player")
    {
      var player = MonoSingleton<Gameplay>.Instance.GetPlayerPawn();
      var currentPlatform = player.GetTargetPlatform();


      player.ShowLove(this);

      // This point lies m_distance from the animal's current spot along the line toward the
      // player.
      var point = transform.position + (player.transform.position - transform.position).normalized * m_distance;

      m_state.failedTooLong = MonoSingleton<Gameplay>.Instance.WasTooLong();

      if (m_state.failedTooLong)
      {
        MonoSingleton<TrailController>.Instance.FakeWasFirst(this);
      }

      GameEvents.SendAnimalUnlockedEvent(this);



      // After the slide the animal faces the player and is uncaged. It follows only if gameplay
      // has not failed, heading for the platform the player was targeting when touched.
      TravelToLocation(point, () =>
      {
        transform.LookAt(player.transform.position);

        m_state.isCaged = false;
        m_state.canFollow = !MonoSingleton<Gameplay>.Instance.HasFailed();
        m_state.nextPlatform = currentPlatform;

        GameEvents.SendAnimalUnlockAnimCompleteEvent(this);
      });
    }
  }


  public void TravelToLocation(Vector3 location, System.Action callback = null)
  {
    StartCoroutine(DoTravelToLocation(location, callback));
  }

  /// <summary>
  /// This is a linear move over 0.15 seconds. On the last frame t/.15 can exceed 1, but
  /// Vector3.Lerp clamps it, so the move ends exactly at location.
  /// </summary>
  private IEnumerator DoTravelToLocation(Vector3 location, System.Action callback = null)
  {
    float t = 0f;
    Vector3 startPos = transform.position;
    while (t < .15f)
    {
      t += Time.deltaTime;

      transform.position = Vector3.Lerp(startPos, location, t / .15f);

      yield return null;
    }

    if (callback != null)
    {
      callback();
    }
  }



  /// <summary>
  /// The scale grows from zero along m_spawnCurve until the time of its last key. The curve needs
  /// at least one key.
  /// </summary>
  private IEnumerator ScaleUp()
  {
    Vector3 scale = transform.localScale;
    m_playerModel.SetKinematic(true);

    transform.localScale = Vector3.zero;

    m_modelContainer.gameObject.SetActive(true);

    float t = 0;
    float max = m_spawnCurve.keys[m_spawnCurve.length - 1].time;
    while (t < max)
    {
      transform.localScale = Vector3.one * m_spawnCurve.Evaluate(t);
      t += Time.deltaTime;
      yield return null;
    }
    transform.localScale = Vector3.one * m_spawnCurve.Evaluate(max);

  }

  protected override void Update()
  {
    // A null target gives a zero gap, so the follow branch is skipped and the animal idles.
    Vector3 diff = m_state.target == null ? Vector3.zero : m_state.target.GetPosition() - transform.position;

    if (m_state.canFollow && !m_state.isCaged && diff.magnitude > m_distance)
    {
      // While the model is hidden, the animal stays still inside the leash distance. Beyond it,
      // the model scales back in unless gameplay failed without being too long.
      if (m_modelContainer != null && !m_modelContainer.gameObject.activeInHierarchy)
      {
        if (diff.magnitude > m_distance + LEASH_DISTANCE)
        {
          var keepHidden = MonoSingleton<Gameplay>.Instance.HasFailed() && !MonoSingleton<Gameplay>.Instance.WasTooLong();

          if (!keepHidden)
          {
            StartCoroutine(ScaleUp());
          }
        }
        else
        {
          return;
        }

      }

      if (m_state.nextPlatform == null)
      {
        m_state.nextPlatform = m_state.target.GetTargetPlatform();
      }

      // The gap between the start and stop thresholds prevents flicker. With m_distance 1, walking
      // starts only beyond 1.75, then continues until the gap is 1 or less.
      if (diff.magnitude < m_distance + LEASH_DISTANCE && !m_isWalking)
      {
        return;
      }





      Vector3 prevPosition = transform.position;
      transform.position += transform.forward * Time.deltaTime * SPEED;


      // A negative dot product means the platform was ahead before this step and behind after it,
      // so the animal crossed it this frame.
      bool passedPlatform = Vector3.Dot(m_state.nextPlatform.position - prevPosition, m_state.nextPlatform.position - transform.position) < 0;


      if (passedPlatform)
      {
        if (MonoSingleton<Gameplay>.Instance.HasFailed())
        {
          // After a normal failure, the animal stops at the first platform it passes. After a
          // too-long failure, the first pass sets stopNext, and the second pass stops the animal
          // and returns before retargeting.
          if (!MonoSingleton<Gameplay>.Instance.WasTooLong() || m_state.stopNext)
          {
            m_state.canFollow = false;
            m_state.stopNext = false;

            if (MonoSingleton<Gameplay>.Instance.WasTooLong())
            {
              return;
            }

          }
          else
          {
            m_state.stopNext = true;
          }
        }



        m_state.nextPlatform = m_state.target.GetTargetPlatform();
      }

      if (!m_isWalking)
      {
        m_playerModel.Walk(false);
        m_isWalking = true;
      }

      // Facing the next platform makes the next frame's forward step head toward it.
      transform.LookAt(m_state.nextPlatform);
    }
    else if (m_isWalking)
    {
      m_isWalking = false;
      m_playerModel.IdleInGame();
    }
  }

  public Transform GetTargetPlatform()
  {
    return m_state.nextPlatform;
  }

  public Vector3 GetPosition()
  {
    return transform.position;
  }
}
