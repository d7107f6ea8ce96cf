/*
 * Holds the small data types that level setup passes to its scenes: level and color scheme
 * identifiers, a data load result, environment overrides, per-player settings, and the end results
 * of levels and missions. Classes that take values in a constructor keep them in readonly fields,
 * while the key, the override settings and the player settings can be changed after they are made.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The plain data that a level destination carries to its scenes.
/// </summary>
public struct BeatmapKey
{
    public string levelId;

    /// <summary>
    /// A default key has a null id, so ToString gives null for it.
    /// </summary>
    public override string ToString() => levelId;
}

public class BeatmapLevel
{
    public readonly string levelId;

    public BeatmapLevel(string levelId)
    {
        this.levelId = levelId;
    }
}

public class LoadBeatmapLevelDataResult
{
    public readonly object beatmapLevelData;
    public readonly string errorMessage;

    public LoadBeatmapLevelDataResult(object beatmapLevelData, string errorMessage)
    {
        this.beatmapLevelData = beatmapLevelData;
        this.errorMessage = errorMessage;
    }

    /// <summary>
    /// Success rests only on the message. A result with null data and no message counts as success,
    /// and one with both data and a message counts as an error.
    /// </summary>
    public bool isError => errorMessage != null;
}

public class ColorScheme
{
    public readonly string colorSchemeId;

    public ColorScheme(string colorSchemeId)
    {
        this.colorSchemeId = colorSchemeId;
    }
}

public class OverrideEnvironmentSettings
{
    public bool overrideEnvironments { get; set; }

    public Dictionary<string, EnvironmentInfoSO> environmentInfosByType { get; } = new Dictionary<string, EnvironmentInfoSO>();

    /// <summary>
    /// The indexer overwrites, so a second call for the same environment type replaces the earlier
    /// entry instead of throwing as Add would.
    /// </summary>
    public void SetEnvironmentInfoForType(string environmentType, EnvironmentInfoSO environmentInfo) => environmentInfosByType[environmentType] = environmentInfo;
}

public class PlayerSpecificSettings
{
    /// <summary>
    /// This initializer is kept when saved JSON names no height, because parsing starts from a new
    /// object that already holds 1.8.
    /// </summary>
    public float playerHeight = 1.8f;
}

[Flags]
public enum PlaymodeOptions
{
    /// <summary>
    /// As a flags enum, zero stands for no option set.
    /// </summary>
    None = 0
}

public class GameplayAdditionalInformation
{
    public GameplayAdditionalInformation(object gameplaySession, bool isPractice, bool isReplay, PlaymodeOptions playmodeOptions)
    {
    }
}

public class LevelCompletionResults
{
    public enum LevelEndStateType
    {
        Incomplete,
        Cleared,
        Failed
    }

    public readonly LevelEndStateType levelEndStateType;

    public LevelCompletionResults(LevelEndStateType levelEndStateType)
    {
        this.levelEndStateType = levelEndStateType;
    }
}

public class MissionCompletionResults
{
}

public class MissionObjective
{
    public readonly string type;
    public readonly int referenceValue;

    public MissionObjective(string type, int referenceValue)
    {
        this.type = type;
        this.referenceValue = referenceValue;
    }
}
