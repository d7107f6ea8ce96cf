/*
 * Decides whether custom levels exist by looking for at least one subfolder of CustomLevels under
 * a root path. Each subclass chooses its root: persistent data or streaming assets. The check runs
 * synchronously and is returned as an already completed task. The two settings classes carry the
 * custom levels flag and the characteristic names read from their asset.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public interface ICustomLevelProvider
{
    Task<bool> AreCustomLevelsAvailableAsync();
}

/// <summary>
/// Reports levels when the CustomLevels folder under its root holds at least one level folder.
/// </summary>
public abstract class FolderCustomLevelProvider : ICustomLevelProvider
{
    public const string kCustomLevelsFolderName = "CustomLevels";

    protected abstract string rootPath { get; }

    public Task<bool> AreCustomLevelsAvailableAsync()
    {
        var folder = Path.Combine(rootPath, kCustomLevelsFolderName);
        // Only subfolders count. A missing CustomLevels folder, or one holding only files such as
        // song.dat, gives false.
        return Task.FromResult(Directory.Exists(folder) && Directory.EnumerateDirectories(folder).Any());
    }
}

public class FileSystemCustomLevelProvider : FolderCustomLevelProvider
{
    protected override string rootPath => Application.persistentDataPath;
}

public class StreamingAssetsCustomLevelProvider : FolderCustomLevelProvider
{
    protected override string rootPath => Application.streamingAssetsPath;
}

public class CustomLevelsSettings
{
    public readonly bool customLevelsEnabled;

    public CustomLevelsSettings(bool customLevelsEnabled)
    {
        this.customLevelsEnabled = customLevelsEnabled;
    }
}

public class BeatmapCharacteristicCollection
{
    public readonly string[] serializedNames;

    public BeatmapCharacteristicCollection(BeatmapCharacteristicCollectionSO collection)
    {
        serializedNames = collection.serializedNames;
    }
}
