using System.IO;
using Core.Utils;
using Evrario.Utils;
using Newtonsoft.Json;
using PlankServerObjects;
using UnityEngine;

/// <summary>
/// Holds the game's settings: the defaults shipped in Resources/Settings/PlankGameSettings, with
/// the JSON file named by SettingsFile (in place of the remote-settings server) merged over them.
/// Listeners hear GameSettingsUpdated once the scene has started.
/// </summary>
public class PlankGameSettingsManager : MonoSingleton<PlankGameSettingsManager>
{
    private const string DEFAULTS_PATH = "Settings/PlankGameSettings";

    /// <summary>Path of the optional settings file; set by the host before the scene starts.</summary>
    public static string SettingsFile { get; set; }

    private PlankGameSettings m_settings;

    protected override void Init()
    {
        m_settings = JsonConvert.DeserializeObject<PlankGameSettings>(Resources.Load<TextAsset>(DEFAULTS_PATH).text);

        if (!string.IsNullOrEmpty(SettingsFile))
        {
            JsonConvert.PopulateObject(File.ReadAllText(SettingsFile), m_settings);
        }

        m_settings.abGroup = ABGameSettings.Instance.GetCurrentGroupID();
    }

    protected override void Start()
    {
        base.Start();
        EvrarioEvents.SendGameSettingsUpdated();
    }

    public PlankGameSettings GetGameSettings()
    {
        return m_settings;
    }
}
