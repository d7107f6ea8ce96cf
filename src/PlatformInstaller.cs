/*
 * Registers the platform-layer services in a Zenject container from values gathered before
 * installation: the platform instance, feature flags, the gameplay events dispatcher, and the
 * analytics, additional-content and beatmap-data-asset file models. The useMock flag switches
 * feature flags, additional content and beatmap data between mock and Steam bindings. Whether an
 * analytics manager is present picks a real or a no-op gameplay dispatcher. A feature flag service
 * is bound in both modes before the dispatcher getter resolves it.
 */
using Zenject;

public class PlatformInstaller : Installer<PlatformInstaller.Arguments, PlatformInstaller>
{
	/// <summary>
	/// Immutable bundle of inputs, set once in the constructor and read only by InstallBindings and
	/// its helpers.
	/// </summary>
	public class Arguments
	{
		public readonly bool useMock;

		public readonly OSCE.Analytics.AnalyticsManager analyticsManager;

		public readonly OculusStudios.Platform.Core.IPlatform platform;

		public readonly MockPlatformAdditionalContentModelInitialDataSO mockPlatformAdditionalContentModelInitialData;

		public readonly ulong graphAppId;

		public readonly BeatSaber.GraphQL.GraphQLClientProviderInstallerSO graphQLClientProviderInstaller;

		public Arguments(bool useMock, OSCE.Analytics.AnalyticsManager analyticsManager, OculusStudios.Platform.Core.IPlatform platform, MockPlatformAdditionalContentModelInitialDataSO mockPlatformAdditionalContentModelInitialData, ulong graphAppId, BeatSaber.GraphQL.GraphQLClientProviderInstallerSO graphQLClientProviderInstaller)
		{
			this.useMock = useMock;
			this.analyticsManager = analyticsManager;
			this.platform = platform;
			this.mockPlatformAdditionalContentModelInitialData = mockPlatformAdditionalContentModelInitialData;
			this.graphAppId = graphAppId;
			this.graphQLClientProviderInstaller = graphQLClientProviderInstaller;
		}
	}

	private readonly Arguments _arguments;

	public PlatformInstaller(Arguments arguments)
	{
		_arguments = arguments;
	}

	public override void InstallBindings()
	{
		Container.BindInterfacesAndSelfTo<PlatformUpdater>().AsSingle();
		// The existing platform object is registered both as IPlatform and as IDisposable, so the
		// container's disposal handling reaches it and PlatformUpdater can receive it.
		Container.Bind(typeof(OculusStudios.Platform.Core.IPlatform), typeof(System.IDisposable)).FromInstance(_arguments.platform).AsSingle();
		// The ScriptableObject installer needs this container injected before its own
		// InstallBindings runs, since it binds into that container.
		Container.Inject(_arguments.graphQLClientProviderInstaller);
		_arguments.graphQLClientProviderInstaller.InstallBindings();
		if (!_arguments.useMock)
		{
			Container.BindInterfacesAndSelfTo<BeatSaber.FeatureFlags.FeatureFlags>().AsSingle();
			Container.BindInterfacesAndSelfTo<BeatSaber.FeatureFlags.FeatureFlagService>().AsSingle();
		}
		else
		{
			Container.BindInterfacesAndSelfTo<BeatSaber.FeatureFlags.MockFeatureFlagService>().AsSingle();
		}
		// Unity's object-to-bool conversion is false for a null or destroyed manager, as in mock
		// mode where the loader never creates one, so the no-op dispatcher is bound.
		if (_arguments.analyticsManager)
		{
			// The getter receives the IFeatureFlagService from whichever feature flag binding was
			// chosen above and builds the dispatcher once.
			Container.BindInterfacesTo<BeatSaber.Analytics.Gameplay.GameplayEventsDispatcher>().FromResolveGetter(delegate(BeatSaber.FeatureFlags.IFeatureFlagService featureFlagService)
			{
				return new BeatSaber.Analytics.Gameplay.GameplayEventsDispatcher(featureFlagService, _arguments.analyticsManager, _arguments.graphAppId);
			}).AsSingle();
		}
		else
		{
			Container.BindInterfacesAndSelfTo<BeatSaber.Analytics.Gameplay.NoopGameplayEventsDispatcher>().AsSingle();
		}
		BindAnalyticsModel();
		BindAdditionalContentModel();
		BindBeatmapDataAssetFileModel();
	}

	private void BindAnalyticsModel()
	{
		// The mock flag has no effect here: both modes get NoAnalyticsModel.
		Container.Bind<IAnalyticsModel>().To<NoAnalyticsModel>().AsSingle();
	}

	private void BindBeatmapDataAssetFileModel()
	{
		if (_arguments.useMock)
		{
			Container.BindInterfacesAndSelfTo<MockBeatmapDataAssetFileModel>().AsSingle();
		}
		else
		{
			Container.BindInterfacesAndSelfTo<SteamBeatmapDataAssetFileModel>().AsSingle();
		}
	}

	private void BindAdditionalContentModel()
	{
		if (_arguments.useMock)
		{
			BindMockPlatformAdditionalContentModel();
		}
		else
		{
			Container.BindInterfacesAndSelfTo<SteamPlatformAdditionalContentModel>().AsSingle();
		}
	}

	private void BindMockPlatformAdditionalContentModel()
	{
		// Exposes the serialized initial data asset so MockPlatformAdditionalContentModel can have
		// it injected.
		Container.Bind<MockPlatformAdditionalContentModelInitialDataSO>().FromScriptableObject(_arguments.mockPlatformAdditionalContentModelInitialData).AsSingle();
		Container.BindInterfacesAndSelfTo<MockPlatformAdditionalContentModel>().AsSingle();
	}
}
