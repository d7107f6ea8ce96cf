/*
 * Adds a container-built BeatmapCharacteristicCollection to the base bindings for the asset under
 * the "AllBeatmapCharacteristicsCollection" key. The static loader reads that same key, so code
 * outside injection gets the same asset.
 */
using BGLib.AppFlow.Initialization;
using UnityEngine.ResourceManagement.AsyncOperations;
using Zenject;

public class BeatmapCharacteristicAsyncInstaller : ScriptableObjectReferenceAsyncInstaller<BeatmapCharacteristicCollectionSO>
{
    protected override string assetRuntimeKey => "AllBeatmapCharacteristicsCollection";

    public override void InstallBindings()
    {
        base.InstallBindings();

        Container.Bind<BeatmapCharacteristicCollection>().AsSingle();
    }
    
    public static AsyncOperationHandle<BeatmapCharacteristicCollectionSO> LoadCharacteristicCollectionAsync()
    {
        return LoadAsync("AllBeatmapCharacteristicsCollection");
    }
}
