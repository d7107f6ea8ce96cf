// Plain stand-ins for the game systems outside the start-up code, which would outgrow all their callers
// (models that hold what they are given, renderer, terminal, feature flags, ...), and the serialized assets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeatSaber.Settings;
using UnityEngine;
using Zenject;

public class BeatmapLevelsModel
{
    public readonly List<BeatmapLevel> levels = new List<BeatmapLevel>();

    // The data of the levels that can be loaded, by level id.
    public readonly Dictionary<string, object> levelData = new Dictionary<string, object>();

    public BeatmapLevel GetBeatmapLevel(string levelId) => levels.FirstOrDefault(level => level.levelId == levelId);

    public Task<LoadBeatmapLevelDataResult> LoadBeatmapLevelDataAsync(string levelId, string levelDataVersion, CancellationToken cancellationToken)
    {
        return Task.FromResult(levelData.TryGetValue(levelId, out var data) ? new LoadBeatmapLevelDataResult(data, null) : new LoadBeatmapLevelDataResult(null, $"No data for level '{levelId}'"));
    }
}

public class BeatmapLevelsEntitlementModel
{
    public Task<string> GetLevelDataVersionAsync(string levelId, CancellationToken cancellationToken) => Task.FromResult("1");
}

public class EnvironmentInfoSO : ScriptableObject
{
    public string serializedName;
    public string environmentType;
}

public class EnvironmentsListModel
{
    public readonly List<EnvironmentInfoSO> environmentInfos = new List<EnvironmentInfoSO>();

    public EnvironmentInfoSO GetEnvironmentInfoBySerializedName(string serializedName) => environmentInfos.FirstOrDefault(info => info.serializedName == serializedName);
}

public class ColorSchemesSettings
{
    public readonly List<ColorScheme> colorSchemes = new List<ColorScheme>();

    public ColorScheme GetColorSchemeForId(string colorSchemeId) => colorSchemes.FirstOrDefault(scheme => scheme.colorSchemeId == colorSchemeId);
}

public class MissionObjectiveTypeCollection
{
    public readonly List<string> objectiveTypes = new List<string>();

    public string GetObjectiveType(string objectiveType) => objectiveTypes.Contains(objectiveType) ? objectiveType : throw new ArgumentException($"Unknown mission objective type '{objectiveType}'");
}

public class AudioClipAsyncLoader
{
}

public class BeatmapDataLoader
{
}

public class RecordingToolManager
{
}

public class TerminalController
{
    public void HandleLaunchParameters(string parameters) => Debug.Log($"[Terminal] Running: {parameters}");
}

public class FadeInOutController
{
    public void FadeOutInstant() => Debug.Log("[FadeInOutController] Faded out");
}

public class RenderingParamsSetupApplicator
{
}

public class SafeAreaRectChecker
{
    public class InitData
    {
        public InitData(bool reserveHeightAtCenterBottom)
        {
        }
    }
}

public class SettingsApplicatorSO : ScriptableObject
{
    public void ApplySettings(Settings settings) => Debug.Log($"[SettingsApplicator] Applied settings (custom server environment {(settings.customServer.useCustomEnvironment ? "on" : "off")})");
}

public class AppStaticSettingsSO : ScriptableObject
{
    public bool enableCustomLevels;
}

public class AppIdentificationSO : ScriptableObject
{
    public string appId;
}

public class AchievementSO : ScriptableObject
{
    public string achievementId;
}

public class AchievementIdsModelSO : ScriptableObject
{
    public AchievementSO[] achievementsIds = Array.Empty<AchievementSO>();
}

public class LocalLeaderboardsSettingsSO : ScriptableObject
{
    public string fileName = "LocalLeaderboards.json";
}

public class BeatmapCharacteristicCollectionSO : ScriptableObject
{
    public string[] serializedNames = Array.Empty<string>();
}

public class MockPlatformAdditionalContentModelInitialDataSO : ScriptableObject
{
}

public class MockPlatformAdditionalContentModel
{
    public MockPlatformAdditionalContentModel(MockPlatformAdditionalContentModelInitialDataSO initialData)
    {
    }
}

public class SteamPlatformAdditionalContentModel
{
}

public class MockBeatmapDataAssetFileModel
{
}

public class SteamBeatmapDataAssetFileModel
{
}

namespace HMRendering
{
    public class BloomPrePassRendererSO : ScriptableObject
    {
        public static bool useAsymmetricStereoBloomOffsets { get; set; }
    }
}

namespace BeatSaber.Haptics
{
    public class UnsupportedAdvancedHapticsPlayer
    {
    }
}

namespace BeatSaber.GraphQL
{
    public class GraphQLClientProvider
    {
        public GraphQLClientProvider(string endpoint, bool isDevServer)
        {
            this.endpoint = endpoint;
            this.isDevServer = isDevServer;
        }

        public string endpoint { get; }

        public bool isDevServer { get; }
    }

    public class GraphQLClientProviderInstallerSO : ScriptableObject
    {
        [Inject] private DiContainer _container;
        private string _endpoint;
        private bool _isDevServer;

        public void SetEndpoint(string endpoint, bool isDevServer)
        {
            _endpoint = endpoint;
            _isDevServer = isDevServer;
        }

        public void InstallBindings() => _container.Bind<GraphQLClientProvider>().FromInstance(new GraphQLClientProvider(_endpoint, _isDevServer)).AsSingle();
    }
}

namespace BeatSaber.FeatureFlags
{
    public interface IFeatureFlagService
    {
    }

    public class FeatureFlags
    {
    }

    public class FeatureFlagService : IFeatureFlagService
    {
        public readonly GraphQL.GraphQLClientProvider graphQLClientProvider;

        public FeatureFlagService(GraphQL.GraphQLClientProvider graphQLClientProvider)
        {
            this.graphQLClientProvider = graphQLClientProvider;
        }
    }

    public class MockFeatureFlagService : IFeatureFlagService
    {
    }
}

namespace BeatSaber.Analytics.Gameplay
{
    public interface IGameplayEventsDispatcher
    {
    }

    public class GameplayEventsDispatcher : IGameplayEventsDispatcher
    {
        public GameplayEventsDispatcher(FeatureFlags.IFeatureFlagService featureFlagService, OSCE.Analytics.AnalyticsManager analyticsManager, ulong graphAppId)
        {
        }
    }

    public class NoopGameplayEventsDispatcher : IGameplayEventsDispatcher
    {
    }
}
