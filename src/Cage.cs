/*
 * A cage holding a rescuable animal at a platform. Configure must run first: it looks up the
 * animal's model data, spawns a following animal as a child and turns the cage toward the current
 * platform side. The next plank-hits-platform event plays the unlock animation, records the animal
 * as freed under its clientID and destroys the cage when the animation ends. On a continue, the
 * cage removes itself if that animal was already freed.
 */
using Core.Utils;
using UnityEngine;
using UI;

public class Cage : BaseBehaviour
{
    private const string ANIM_CAGEUNLOCK = "CageUnlock";

    [SerializeField]
    private UIAnimator m_anim;

    [SerializeField]
    private FollowController m_cagedControllerPrefab;

    private PlayerModelAccessor m_accessor;
    private PlayerModel m_cagedAnimalModel;

    protected override void Awake()
    {
        base.Awake();

        GameEvents.PlankHitPlatform += HandlePlankHitPlatform;
        GameEvents.Continue += HandleContinue;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameEvents.PlankHitPlatform -= HandlePlankHitPlatform;
        GameEvents.Continue -= HandleContinue;
    }

    private void HandleContinue()
    {
        // The freed flag is keyed per animal by clientID, the same key that ThrowCage writes.
        if (SaveDataManager.GetBool("caged_animal_unlock", m_accessor.clientID))
            Destroy(gameObject);
    }

    private void HandlePlankHitPlatform()
    {
        ThrowCage();
    }

    private void ThrowCage()
    {
        m_anim.PlayAnimation(ANIM_CAGEUNLOCK, () =>
        {
            Destroy(gameObject);
        });

        // The flag is saved right away rather than when the animation ends, so the unlock still
        // counts if the cage is destroyed before the animation completes.
        SaveDataManager.SetBool("caged_animal_unlock", m_accessor.clientID, true);
    }

    public void Configure(string animalID)
    {
        m_accessor = InventoryItemThemeManager.Instance.GetItemInformation(animalID) as PlayerModelAccessor;

        var cagedController = Instantiate(m_cagedControllerPrefab, transform, false);

        bool curSide = Gameplay.Instance.CurrentPlatformSide;
        // The platform side selects a rotation of +90 or −90 degrees about Y, so the cage faces
        // across the path from either side.
        transform.localRotation = Quaternion.Euler(new Vector3(0, curSide ? 90 : -90, 0));

        var gs = PlankGameSettingsManager.Instance.GetGameSettings();
        var gameplaySettings = gs.gameplaySettings;
        float spacing = gameplaySettings.platformAnimalSettings.spacing;
        // Jurassic worlds use their own animal spacing; every other world uses the default
        // spacing.
        if (WorldManager.Instance.GetWorldType() == WorldManager.World.JURASSIC)
        {
            spacing = gameplaySettings.platformAnimalSettings.spacingPrehistoric;
        }

        cagedController.Config(Gameplay.Instance.GetPlayerPawn(), m_accessor, spacing, true);
    }
}
