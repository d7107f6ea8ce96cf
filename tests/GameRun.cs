/*
 * Runs one isolated game start for a test. The constructor sends Console output to an in-memory
 * log, points persistent data at a fresh temp folder, and resets the static state that earlier
 * runs may have changed. Dispose restores the console and deletes the folder. Write any files and
 * set remoteAssetsUrl before calling Start, which hands the arguments to the host. Resolve and
 * openScenes read from the context that Start stores, so they only work after it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BGLib.AppFlow.Initialization;
using BGLib.DotnetExtension.CommandLine;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// One start of the game through the host, in a new data folder, with its log.
/// </summary>
public sealed class GameRun : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _log = new StringWriter();

    public GameRun()
    {
        Console.SetOut(_log);
        Application.persistentDataPath = dataPath;
        Environment.SetEnvironmentVariable("XR_RUNTIME_JSON", null);
        SettingsManager.skipValidation = false;
        Addressables.ClearResourceLocators();
        remoteAssetsUrl = new Uri(dataPath).AbsoluteUri;
        Write("catalog.json", "{\"RemoteLevels\": \"levels/remote.bundle\"}");
    }

    /// <summary>
    /// Auto-property initializers run before the constructor body, so this folder already exists
    /// when the constructor reads dataPath.
    /// </summary>
    public string dataPath { get; } = Directory.CreateTempSubdirectory().FullName;

    public string remoteAssetsUrl { get; set; }

    public string log => _log.ToString();

    public AsyncSceneContext context { get; private set; }

    public GameRun Start(params string[] arguments)
    {
        CustomizableEnvironmentCommandLineArgsProvider.customCommandLineArgs = arguments;
        context = GameHost.Start(remoteAssetsUrl);
        return this;
    }

    public T Resolve<T>() => context.Container.Resolve<T>();

    public string openScenes => string.Join(" > ", Resolve<GameScenesManager>().openScenes);

    public void Write(string fileName, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dataPath, fileName)));
        File.WriteAllText(Path.Combine(dataPath, fileName), content);
    }

    public static void Wait(Task task)
    {
        // This pumps host frames until the task completes. GetResult then rethrows any exception
        // the task ended with.
        GameHost.RunFrames(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        Directory.Delete(dataPath, true);
    }
}
