/*
 * Loads the AppInit scene additively through Addressables and waits for its SceneContext to finish
 * installing. It then unloads its own bootstrap scene and passes the loaded scene and its handle
 * to GameScenesManager. Failures are only logged.
 */
using System;
using UnityEngine;
using Zenject;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public class GameLoader : MonoBehaviour
{
    private SceneContext _context;
    private AsyncOperationHandle<SceneInstance> _handle;

    public const string kInitSceneAssetLabel = "AppInit";

    protected async void Start()
    {
        try
        {
            var appInitHandle = Addressables.LoadSceneAsync(kInitSceneAssetLabel, LoadSceneMode.Additive, true);
            await appInitHandle.Task;

            var context = FindFirstObjectByType<SceneContext>();
            _context = context;
            _handle = appInitHandle;
            // Installation may already be finished when the await resumes, so checking
            // HasInstalled avoids waiting for an event that has already fired.
            if (context.HasInstalled)
            {
                HandleSceneContextPostInstall();
            }
            else
            {
                context.PostInstall += HandleSceneContextPostInstall;
            }
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    private void HandleSceneContextPostInstall()
    {
        SceneManager.UnloadSceneAsync(gameObject.scene);
        // Unsubscribing makes the handler run only once; on the direct-call path there is nothing
        // to remove.
        _context.PostInstall -= HandleSceneContextPostInstall;
        _context.Container.Resolve<GameScenesManager>().RegisterExternallyLoadedScene(_handle.Result.Scene.name, _handle);
    }
}
