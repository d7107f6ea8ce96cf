using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

public interface IFileStorage
{
    /// <summary>
    /// The file's text, or null when there is no such file.
    /// </summary>
    Task<string> LoadFileAsync(string fileName);
}

/// <summary>
/// Files under the persistent data folder.
/// </summary>
public class FileSystemFileStorage : IFileStorage
{
    public Task<string> LoadFileAsync(string fileName)
    {
        var path = Path.Combine(Application.persistentDataPath, fileName);
        return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
    }
}

/// <summary>
/// The saved files are plain JSON of the data types' fields.
/// </summary>
public static class JsonFileContent
{
    private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };

    public static T Parse<T>(string content) where T : new() => string.IsNullOrEmpty(content) ? new T() : JsonSerializer.Deserialize<T>(content, s_options);

    public static async Task<T> LoadAsync<T>(this IFileStorage fileStorage, string fileName) where T : new() => Parse<T>(await fileStorage.LoadFileAsync(fileName));
}
