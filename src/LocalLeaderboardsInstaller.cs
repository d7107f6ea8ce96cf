/*
 * Binds the serialized leaderboard settings asset and a single LocalLeaderboardsModel into the
 * Zenject container.
 */
using UnityEngine;
using Zenject;

public class LocalLeaderboardsInstaller : MonoInstaller
{
    [SerializeField]
    private LocalLeaderboardsSettingsSO _localLeaderboardsSettings;

    public override void InstallBindings()
    {
        Container.Bind<LocalLeaderboardsSettingsSO>()
            .FromInstance(_localLeaderboardsSettings)
            .AsSingle();
        // This single instance is the one LocalLeaderboardsAsyncLoader resolves and loads.
        Container.Bind<LocalLeaderboardsModel>().AsSingle();
    }
}
