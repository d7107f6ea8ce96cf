/*
 * Describes each scene set that GameScenesManager can open. The asset holds the scene names set in
 * the editor. Each subclass's Init packs its arguments, in order, into one list of objects that
 * the opened scenes read. GameScenesManager binds the instance itself into the set's new
 * container, so scenes reach whatever Init stored. Some subclasses also raise a finish event, and
 * the health warning and shader warmup data carry a completion source, so the code that opened a
 * set can learn how it ended.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// A set of scenes that GameScenesManager opens together, and what Init gave them.
/// </summary>
public class ScenesTransitionSetupData : ScriptableObject
{
    /// <summary>
    /// With nothing serialized this stays an empty array. GameScenesManager then refuses to open
    /// the set, logs an error and returns null.
    /// </summary>
    [SerializeField] private string[] _scenes = Array.Empty<string>();

    /// <summary>
    /// Hands out the array itself, typed as a read-only list, so no copy is made.
    /// </summary>
    public IReadOnlyList<string> scenes => _scenes;

    /// <summary>
    /// This list is empty until an Init runs. Entries are read by position, so each scene must use
    /// the layout of its Init. For a standard level, index 1 is the beatmap key and index 2 is the
    /// level.
    /// </summary>
    public IReadOnlyList<object> sceneSetupData { get; private set; } = Array.Empty<object>();

    /// <summary>
    /// Because of params, a call with no arguments stores a new empty array rather than null. An
    /// array passed in directly is kept as it is, not copied.
    /// </summary>
    protected void SetSceneSetupData(params object[] data) => sceneSetupData = data;
}

public class AppInitScenesTransitionSetupData : ScenesTransitionSetupData
{
    public enum AppInitOverrideStartType
    {
        None,
        ReloadMenu
    }

    public class AppInitSceneSetupData
    {
        public readonly AppInitOverrideStartType appInitOverrideStartType;

        public AppInitSceneSetupData(AppInitOverrideStartType appInitOverrideStartType)
        {
            this.appInitOverrideStartType = appInitOverrideStartType;
        }
    }

    public void InitAsDefault() => SetSceneSetupData(new AppInitSceneSetupData(AppInitOverrideStartType.None));
}

public class MenuScenesTransitionSetupData : ScenesTransitionSetupData
{
    public void Init() => SetSceneSetupData();
}

public class StandardLevelScenesTransitionSetupData : ScenesTransitionSetupData
{
    /// <summary>
    /// Finish raises this with the set and the results. Listeners added after Finish don't hear
    /// that call, and with no listeners Finish does nothing.
    /// </summary>
    public event Action<StandardLevelScenesTransitionSetupData, LevelCompletionResults> didFinishEvent;

    /// <summary>
    /// beatmapKey comes in by ref but is stored by value. BeatmapKey is a struct, so boxing it into
    /// the object list copies it, and later changes to the caller's key don't reach the scenes.
    /// </summary>
    public void Init(string gameMode, ref BeatmapKey beatmapKey, BeatmapLevel beatmapLevel, OverrideEnvironmentSettings overrideEnvironmentSettings, ColorScheme overrideColorScheme, bool overrideLightshowColors, object gameplayModifiers, PlayerSpecificSettings playerSpecificSettings, object practiceSettings, EnvironmentsListModel environmentsListModel, AudioClipAsyncLoader audioClipAsyncLoader, SettingsManager settingsManager, GameplayAdditionalInformation gameplayAdditionalInformation, BeatmapDataLoader beatmapDataLoader, BeatmapLevelsEntitlementModel beatmapLevelsEntitlementModel, BeatmapLevelsModel beatmapLevelsModel)
    {
        SetSceneSetupData(gameMode, beatmapKey, beatmapLevel, overrideEnvironmentSettings, overrideColorScheme, overrideLightshowColors, gameplayModifiers, playerSpecificSettings, practiceSettings, environmentsListModel, audioClipAsyncLoader, settingsManager, gameplayAdditionalInformation, beatmapDataLoader, beatmapLevelsEntitlementModel, beatmapLevelsModel);
    }

    public void Finish(LevelCompletionResults levelCompletionResults) => didFinishEvent?.Invoke(this, levelCompletionResults);
}

public class MissionLevelScenesTransitionSetupData : ScenesTransitionSetupData
{
    public event Action<MissionLevelScenesTransitionSetupData, MissionCompletionResults> didFinishEvent;

    /// <summary>
    /// In this layout, missionObjectives sits at index 4, ahead of the color scheme at index 5.
    /// Mission scenes therefore read different positions from standard ones, and the key is copied
    /// in the same way.
    /// </summary>
    public void Init(string missionId, ref BeatmapKey beatmapKey, BeatmapLevel beatmapLevel, OverrideEnvironmentSettings overrideEnvironmentSettings, MissionObjective[] missionObjectives, ColorScheme overrideColorScheme, bool overrideLightshowColors, object gameplayModifiers, PlayerSpecificSettings playerSpecificSettings, EnvironmentsListModel environmentsListModel, AudioClipAsyncLoader audioClipAsyncLoader, SettingsManager settingsManager, GameplayAdditionalInformation gameplayAdditionalInformation, BeatmapDataLoader beatmapDataLoader, string backButtonText, BeatmapLevelsModel beatmapLevelsModel, object recordingToolData)
    {
        SetSceneSetupData(missionId, beatmapKey, beatmapLevel, overrideEnvironmentSettings, missionObjectives, overrideColorScheme, overrideLightshowColors, gameplayModifiers, playerSpecificSettings, environmentsListModel, audioClipAsyncLoader, settingsManager, gameplayAdditionalInformation, beatmapDataLoader, backButtonText, beatmapLevelsModel, recordingToolData);
    }

    public void Finish(MissionCompletionResults missionCompletionResults) => didFinishEvent?.Invoke(this, missionCompletionResults);
}

public class MultiplayerLevelScenesTransitionSetupData : ScenesTransitionSetupData
{
    /// <summary>
    /// In this layout, level data and the color scheme come right after the level, at indices 3 and
    /// 4, and practice settings come after the environments list, at index 8.
    /// </summary>
    public void Init(string gameMode, ref BeatmapKey beatmapKey, BeatmapLevel beatmapLevel, object beatmapLevelData, object colorScheme, object gameplayModifiers, PlayerSpecificSettings playerSpecificSettings, EnvironmentsListModel environmentsListModel, object practiceSettings, AudioClipAsyncLoader audioClipAsyncLoader, SettingsManager settingsManager, BeatmapDataLoader beatmapDataLoader, GameplayAdditionalInformation gameplayAdditionalInformation)
    {
        SetSceneSetupData(gameMode, beatmapKey, beatmapLevel, beatmapLevelData, colorScheme, gameplayModifiers, playerSpecificSettings, environmentsListModel, practiceSettings, audioClipAsyncLoader, settingsManager, beatmapDataLoader, gameplayAdditionalInformation);
    }
}

public class TutorialScenesTransitionSetupData : ScenesTransitionSetupData
{
    public enum TutorialEndStateType
    {
        Completed,
        Restart
    }

    public event Action<TutorialScenesTransitionSetupData, TutorialEndStateType> didFinishEvent;

    public void Init(PlayerSpecificSettings playerSpecificSettings, GameplayAdditionalInformation gameplayAdditionalInformation) => SetSceneSetupData(playerSpecificSettings, gameplayAdditionalInformation);

    /// <summary>
    /// Listeners get Completed or Restart. With no listeners the call does nothing.
    /// </summary>
    public void Finish(TutorialEndStateType endState) => didFinishEvent?.Invoke(this, endState);
}

public class CreditsScenesTransitionSetupData : ScenesTransitionSetupData
{
    public event Action<CreditsScenesTransitionSetupData> didFinishEvent;

    public void Init() => SetSceneSetupData();

    public void Finish() => didFinishEvent?.Invoke(this);
}

public class BeatmapEditorScenesTransitionSetupData : ScenesTransitionSetupData
{
    public void Init(bool goStraightToEditor, string projectPath, bool ignoreTempFolder, object startLevel) => SetSceneSetupData(goStraightToEditor, projectPath, ignoreTempFolder, startLevel);
}

public class StartupErrorSceneSetupData
{
    public readonly string titleLocalizationKey;
    public readonly string subtitleLocalizationKey;

    public StartupErrorSceneSetupData(string titleLocalizationKey, string subtitleLocalizationKey)
    {
        this.titleLocalizationKey = titleLocalizationKey;
        this.subtitleLocalizationKey = subtitleLocalizationKey;
    }
}

public class StartupErrorScenesTransitionSetupData : ScenesTransitionSetupData
{
    public void Init(StartupErrorSceneSetupData sceneSetupData) => SetSceneSetupData(sceneSetupData);
}

public class HealthWarningSceneSetupData
{
    /// <summary>
    /// Each data object gets its own completion source, so awaiting its Task waits only for this
    /// set. The task stays pending until something sets a result on the source.
    /// </summary>
    public readonly TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
}

public class HealthWarningScenesTransitionSetupData : ScenesTransitionSetupData
{
    public void Init(HealthWarningSceneSetupData sceneSetupData) => SetSceneSetupData(sceneSetupData);
}

public class ShaderWarmupSceneSetupData
{
    /// <summary>
    /// Works like the health warning data: one completion source per data object, pending until a
    /// result is set.
    /// </summary>
    public readonly TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
}

public class ShaderWarmupScenesTransitionSetupData : ScenesTransitionSetupData
{
    public void Init(ShaderWarmupSceneSetupData sceneSetupData) => SetSceneSetupData(sceneSetupData);
}
