/*
 * Shows how many caged animals have been freed out of all the world's locations, as "freed/total".
 * The count is rebuilt at Start, after remote game settings update, and when Refresh is called.
 * When platform animals are disabled, the container is hidden and the text becomes "0/0". The
 * default world shows an animal icon; any other world shows the dinosaur icon.
 */
using Core.Utils;
using UnityEngine;
using UnityEngine.UI;
using Evrario.Utils;

public class CagedAnimalCounter : BaseBehaviour
{
    [SerializeField]
    private Text m_text;

    [SerializeField]
    private GameObject m_container;

    [SerializeField]
    private GameObject m_animalIcon;

    [SerializeField]
    private GameObject m_dinosaurIcon;

    protected override void Awake()
    {
        base.Awake();

        EvrarioEvents.GameSettingsUpdated += HandleGameSettingsUpdated;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        EvrarioEvents.GameSettingsUpdated -= HandleGameSettingsUpdated;
    }

    private void HandleGameSettingsUpdated()
    {
        Configure();
    }

    protected override void Start()
    {
        base.Start();

        Configure();
    }

    private void Configure()
    {
        var gameplaySettings = PlankGameSettingsManager.Instance.GetGameSettings().gameplaySettings;

        int total = 0;
        int freed = 0;

        m_container.SetActive(gameplaySettings.usePlatformAnimals);

        if (gameplaySettings.usePlatformAnimals)
        {
            foreach (var location in WorldManager.Instance.GetLocations())
            {
                var id = location.animalID;

                // The freed flag is read per location's animal ID, the same key Cage writes when
                // it unlocks.
                if (SaveDataManager.GetBool("caged_animal_unlock", id))
                {
                    freed++;
                }
                // Every location counts toward the total, freed or not; for example, 2 freed out
                // of 5 locations reads "2/5".
                total++;
            }
        }

        m_text.text = freed + "/" + total;

        var isAnimal = WorldManager.Instance.GetWorldType() == WorldManager.World.DEFAULT;

        m_animalIcon.SetActive(isAnimal);
        m_dinosaurIcon.SetActive(!isAnimal);


    }

    public void Refresh()
    {
        Configure();
    }
}
