/*
 * Applies the loaded settings to the game, and binds into a container the caller passes the scenes
 * manager, each serialized scene set and the player, level and tool models as singletons. Init
 * reads the injected settings manager, so injection must be done and its settings set before Init
 * is called.
 */
using BeatSaber.Destinations;
using UnityEngine;
using Zenject;

/// <summary>
/// The init scene's systems: applies the loaded settings and binds the scenes manager, the scene sets it
/// opens (serialized assets) and what the first destination's scenes are built from.
/// </summary>
public class MainSystemInit : MonoBehaviour
{
    [SerializeField] private ScenesTransitionSetupData[] _scenesTransitionSetupData;

    [Inject] private readonly SettingsManager _settingsManager;

    public void Init(SettingsApplicatorSO settingsApplicator)
    {
        settingsApplicator.ApplySettings(_settingsManager.settings);
    }

    public void InstallBindings(DiContainer container, Destination initialDestination)
    {
        Debug.Log("[MainSystemInit] Installing bindings");
        container.Bind<GameScenesManager>().AsSingle();
        foreach (var setupData in _scenesTransitionSetupData)
        {
            // Binding by GetType() registers each asset under its concrete class, so code resolves
            // the set it needs by that class.
            container.Bind(setupData.GetType()).FromInstance(setupData).AsSingle();
        }
        container.Bind<PlayerDataFileModel>().AsSingle();
        container.Bind<PlayerDataModel>().AsSingle();
        container.Bind<BeatmapLevelsModel>().AsSingle();
        container.Bind<BeatmapLevelsEntitlementModel>().AsSingle();
        container.Bind<EnvironmentsListModel>().AsSingle();
        container.Bind<ColorSchemesSettings>().AsSingle();
        container.Bind<MissionObjectiveTypeCollection>().AsSingle();
        container.Bind<AudioClipAsyncLoader>().AsSingle();
        container.Bind<BeatmapDataLoader>().AsSingle();
        container.Bind<FadeInOutController>().AsSingle();
        container.Bind<TerminalController>().AsSingle();
        container.Bind<RecordingToolManager>().AsSingle();
    }
}
