using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using Zenject;

/// <summary>
/// A stack of open scene sets over the init scene. Each set gets its own container under the one below it,
/// holding its setup data, so that its scenes can reach what they were given.
/// </summary>
public class GameScenesManager
{
    private const float kDefaultTransitionDuration = 0.35f;

    private readonly DiContainer _initContainer;
    private readonly List<(IReadOnlyList<string> scenes, DiContainer container)> _openSets = new List<(IReadOnlyList<string>, DiContainer)>();

    public GameScenesManager(DiContainer initContainer)
    {
        _initContainer = initContainer;
    }

    public DiContainer currentScenesContainer => _openSets.Count > 0 ? _openSets[^1].container : _initContainer;

    public IEnumerable<string> openScenes => _openSets.SelectMany(set => set.scenes);

    /// <summary>
    /// The init scene, loaded by the launcher, lies at the bottom of the stack and stays open.
    /// </summary>
    public void RegisterExternallyLoadedScene(string sceneName, AsyncOperationHandle<SceneInstance> handle)
    {
        _openSets.Insert(0, (new[] { sceneName }, _initContainer));
        Log($"Registered externally loaded scene {sceneName}");
    }

    public Task<DiContainer> PushScenesAsync(ScenesTransitionSetupData setupData) => Task.FromResult(Open(setupData, "Push"));

    public Task<DiContainer> ReplaceScenesAsync(ScenesTransitionSetupData setupData) => Task.FromResult(ReplaceScenes(setupData));

    public DiContainer ReplaceScenes(ScenesTransitionSetupData setupData)
    {
        Close(kDefaultTransitionDuration, 1);
        return Open(setupData, "Replace with");
    }

    public void PopScenes(float transitionDuration = kDefaultTransitionDuration)
    {
        Close(transitionDuration, 1);
    }

    /// <summary>
    /// Closes every set above the init scene and opens the given one.
    /// </summary>
    public void ClearAndOpenScenes(ScenesTransitionSetupData setupData, float transitionDuration, Action afterMinDurationCallback, Action<DiContainer> finishCallback, bool unloadAllScenes)
    {
        Close(transitionDuration, _openSets.Count);
        afterMinDurationCallback?.Invoke();
        var container = Open(setupData, "Clear and open");
        finishCallback?.Invoke(container);
    }

    /// <summary>
    /// Closes up to count sets from the top; the init scene at the bottom stays open.
    /// </summary>
    private void Close(float transitionDuration, int count)
    {
        for (var i = 0; i < count && _openSets.Count > 1; i++)
        {
            var (scenes, container) = _openSets[^1];
            _openSets.RemoveAt(_openSets.Count - 1);
            container.Dispose();
            Log($"Closed {string.Join(", ", scenes)} ({transitionDuration} s)");
        }
    }

    /// <summary>
    /// Gives null when the set names no scene to open.
    /// </summary>
    private DiContainer Open(ScenesTransitionSetupData setupData, string change)
    {
        if (setupData.scenes.Count == 0)
        {
            Debug.LogError($"[GameScenesManager] {setupData.GetType().Name} names no scene to open");
            return null;
        }
        var container = new DiContainer(currentScenesContainer);
        container.Bind<ScenesTransitionSetupData>().FromInstance(setupData);
        container.ResolveRoots();
        _openSets.Add((setupData.scenes, container));
        Log($"{change} {string.Join(", ", setupData.scenes)}");
        return container;
    }

    private static void Log(string message) => Debug.Log("[GameScenesManager] " + message);
}
