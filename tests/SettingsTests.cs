/*
 * Tests how settings files and installers shape the start: the custom server setting and its
 * validation, the defaults when files are missing, the data loaded from saved files, and custom
 * levels in streaming assets. Most cases write JSON into the run's data folder before Start. The
 * last case drives CustomLevelsSettingsAsyncInstaller on its own with a bare container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Zenject;

public class SettingsTests
{
    /// <summary>
    /// The host name is lower-cased. A port that is not a number gives 0, and a missing port gives
    /// 2328.
    /// </summary>
    [Theory]
    [InlineData("Example.Test:7777", "example.test", 7777)]
    [InlineData("example.test:abc", "example.test", 0)]
    [InlineData("Example.Test", "example.test", 2328)]
    public void CustomServerEnvironmentGivesACustomNetworkConfig(string hostName, string host, int port)
    {
        using var game = new GameRun();
        // Doubled braces in the interpolated string become literal JSON braces.
        game.Write("settings.json", $"{{\"customServer\": {{\"useCustomEnvironment\": true, \"hostName\": \"{hostName}\"}}}}");
        game.Start("--fpfc");

        var networkConfig = Assert.IsType<CustomNetworkConfig>(game.Resolve<INetworkConfig>());
        Assert.Equal((host, port), (networkConfig.masterServerHostName, networkConfig.masterServerPort));
        Assert.Equal("http://localhost/graphql", networkConfig.graphQLUrl);
        Assert.Contains($"Custom Server Environment: {host}:{port}, Production", game.log);
    }

    [Theory]
    [InlineData("--fpfc", typeof(NetworkConfigSO))]
    [InlineData("--customSettings", typeof(CustomNetworkConfig))]
    public void ValidationTurnsOffACustomEnvironmentWithoutHostUnlessSkipped(string option, Type networkConfigType)
    {
        using var game = new GameRun();
        // An empty hostName fails validation, so with only --fpfc the game falls back to
        // NetworkConfigSO. Adding --customSettings skips validation and keeps CustomNetworkConfig;
        // GameRun resets skipValidation to false on each construction.
        game.Write("settings.json", "{\"customServer\": {\"useCustomEnvironment\": true, \"hostName\": \"\"}}");
        game.Start("--fpfc", option);

        Assert.IsType(networkConfigType, game.Resolve<INetworkConfig>());
    }

    [Fact]
    public void MissingFilesGiveTheDefaults()
    {
        using var game = new GameRun().Start("--fpfc");

        Assert.IsType<NetworkConfigSO>(game.Resolve<INetworkConfig>());
        Assert.Contains("Network Service Environment: Production", game.log);
        // With no PlayerData.dat, the saved-player-data string bound under "SavedPlayerData" is
        // empty, and defaults such as the 1.8 player height apply.
        Assert.Equal("", game.context.Container.Resolve(typeof(string), "SavedPlayerData", false));
        Assert.Equal(1.8f, game.Resolve<PlayerDataModel>().playerData.playerSpecificSettings.playerHeight);
        Assert.Empty(game.Resolve<LocalLeaderboardsModel>().scoreTables);
        Assert.False(game.Resolve<CustomLevelsSettings>().customLevelsEnabled);
    }

    [Fact]
    public void AsyncInstallersBindSavedDataLeaderboardsCustomLevelsAndCharacteristics()
    {
        using var game = new GameRun();
        game.Write("PlayerData.dat", "{\"playerSpecificSettings\": {\"playerHeight\": 1.6}}");
        game.Write("LocalLeaderboards.json", "{\"Level1\": [300, 200]}");
        game.Write("CustomLevels/MyLevel/Info.dat", "{}");
        game.Start("--fpfc");

        Assert.Equal(1.6f, game.Resolve<PlayerDataModel>().playerData.playerSpecificSettings.playerHeight);
        // The file model's Load must agree with the model built at start, so both read the written
        // 1.6.
        Assert.Equal(1.6f, game.Resolve<PlayerDataFileModel>().Load().playerSpecificSettings.playerHeight);
        Assert.Equal(new[] { 300, 200 }, game.Resolve<LocalLeaderboardsModel>().scoreTables["Level1"]);
        Assert.True(game.Resolve<CustomLevelsSettings>().customLevelsEnabled);
        // Two custom level providers are expected once CustomLevels holds a level folder.
        Assert.Equal(2, game.Resolve<List<ICustomLevelProvider>>().Count);
        Assert.Contains("Standard", game.Resolve<BeatmapCharacteristicCollection>().serializedNames);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void CustomLevelsInStreamingAssetsNeedTheStaticSetting(bool enableCustomLevels, bool enabled)
    {
        using var game = new GameRun();
        game.Write("Streaming/CustomLevels/MyLevel/Info.dat", "{}");
        // streamingAssetsPath is static Unity state, pointed here at this run's folder, which
        // holds the level written above.
        Application.streamingAssetsPath = Path.Combine(game.dataPath, "Streaming");
        var container = new DiContainer();
        container.Bind<AppStaticSettingsSO>().FromInstance(new AppStaticSettingsSO { enableCustomLevels = enableCustomLevels });
        var installer = new CustomLevelsSettingsAsyncInstaller();
        // The async load has to finish before injection and binding, so Wait pumps frames until it
        // does. With the level folder present, the result follows enableCustomLevels.
        GameRun.Wait(installer.LoadBeforeInstallAsync(null, container));
        container.Inject(installer);
        installer.InstallBindings();

        Assert.Equal(enabled, container.Resolve<CustomLevelsSettings>().customLevelsEnabled);
    }
}
