/*
 * Gets player data in two ways. A file model reads the saved file through file storage and parses
 * it, waiting on the read. Another model parses a string that the container supplies under the
 * SavedPlayerData id. In both, a missing or empty file gives default data, because the read turns
 * null into an empty string and parsing an empty string makes a new object. The leaderboards model
 * swaps its empty table dictionary for the parsed file once it is loaded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

public class PlayerData
{
    public PlayerSpecificSettings playerSpecificSettings = new PlayerSpecificSettings();
}

/// <summary>
/// The saved player data file; without one, the defaults.
/// </summary>
public class PlayerDataFileModel
{
    public const string kPlayerDataFileName = "PlayerData.dat";

    private readonly IFileStorage _fileStorage;

    public PlayerDataFileModel(IFileStorage fileStorage)
    {
        _fileStorage = fileStorage;
    }

    public static async Task<string> LoadAsStringAsync(IFileStorage fileStorage) => await fileStorage.LoadFileAsync(kPlayerDataFileName) ?? string.Empty;

    /// <summary>
    /// Blocks the calling thread on .Result. With FileSystemFileStorage the task is already
    /// complete, so this returns at once.
    /// </summary>
    public PlayerData Load() => JsonFileContent.Parse<PlayerData>(LoadAsStringAsync(_fileStorage).Result);
}

/// <summary>
/// The player data that the init scene loaded, parsed.
/// </summary>
public class PlayerDataModel
{
    public PlayerDataModel([Inject(Id = "SavedPlayerData")] string savedPlayerData)
    {
        playerData = JsonFileContent.Parse<PlayerData>(savedPlayerData);
    }

    public PlayerData playerData { get; }
}

/// <summary>
/// The saved local score tables, by leaderboard id.
/// </summary>
public class LocalLeaderboardsModel
{
    private readonly LocalLeaderboardsSettingsSO _settings;
    private readonly IFileStorage _fileStorage;

    public LocalLeaderboardsModel(LocalLeaderboardsSettingsSO settings, IFileStorage fileStorage)
    {
        _settings = settings;
        _fileStorage = fileStorage;
    }

    /// <summary>
    /// This stays empty until LoadAsync finishes. A missing or empty file then gives a new empty
    /// dictionary instead of null.
    /// </summary>
    public Dictionary<string, int[]> scoreTables { get; private set; } = new Dictionary<string, int[]>();

    public async Task LoadAsync()
    {
        scoreTables = await _fileStorage.LoadAsync<Dictionary<string, int[]>>(_settings.fileName);
        Debug.Log($"[LocalLeaderboardsModel] Loaded {scoreTables.Count} score tables");
    }
}
