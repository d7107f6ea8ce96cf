/*
 * Creates the platform during app startup and hands it to a PlatformInstaller that is added to the
 * installer registry. On the real path it finds or creates the analytics manager, passes the Meta
 * API user agent to both analytics and the platform parameters, builds the Steam platform, starts
 * the analytics dispatcher setup and reports the load time. The platform, analytics manager and
 * logging category are kept in fields so the installer arguments and the error logs can read them
 * afterwards. Any exception in this chain is treated as fatal and quits the application.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using BeatSaber.GraphQL;
using OSCE.Analytics;
using BeatGames.Analytics;
using BGLib.AppFlow.Initialization;
using UnityEngine;
using Zenject;
using OculusStudios.MetaNetworking.Utils;

public class PlatformLoader : AsyncLoader
{
	[SerializeField]
	private AppIdentificationSO _appIdentification;

	[SerializeField]
	private MainSettingsAsyncLoader _mainSettingsAsyncLoader;

	[SerializeField]
	private AchievementIdsModelSO _achievementIdsModel;

	[SerializeField]
	private MockPlatformAdditionalContentModelInitialDataSO _mockPlatformAdditionalContentModelInitialData;

	[SerializeField]
	private GraphQLClientProviderInstallerSO _graphQLClientProviderInstaller;

	private OculusStudios.Platform.Core.IPlatform _platform;

	private string _loggingCategory;

	private AnalyticsManager _analyticsManager;

	public override SynchronizationStep synchronizationStep => SynchronizationStep.PreInstall;

	protected override async Task LoadInternalAsync(IInstallerRegistry registry, DiContainer container, CancellationToken cancellationToken)
	{
		// Cleared first so no earlier platform reference is reused; useMock is fixed to false
		// here, so the Steam path is taken.
		_platform = null;
		bool useMock = false;
		try
		{
			await InitializePlatformAsync(useMock, container);
			// The endpoint is set before the installer is registered, because PlatformInstaller
			// calls this asset's InstallBindings.
			_graphQLClientProviderInstaller.SetEndpoint(_mainSettingsAsyncLoader.networkConfig.graphQLUrl, _mainSettingsAsyncLoader.networkConfig.isDevServer);
			PlatformInstaller installer = new PlatformInstaller(new PlatformInstaller.Arguments(useMock, _analyticsManager, _platform, _mockPlatformAdditionalContentModelInitialData, _mainSettingsAsyncLoader.networkConfig.graphAppId, _graphQLClientProviderInstaller));
			registry.AddInstaller(installer);
		}
		catch (Exception exception)
		{
			// If the exception occurs before _loggingCategory is assigned, the null category
			// concatenates as empty and the prefix reads "[]".
			UnityEngine.Debug.Log("[" + _loggingCategory + "] Platform failed to initialize with the following exception: ");
			UnityEngine.Debug.LogException(exception);
			UnityEngine.Debug.Log("[" + _loggingCategory + "] Not being able to initialize the platform is a fatal error, quitting.");
			Application.Quit();
		}
	}

	private async Task InitializePlatformAsync(bool useMock, DiContainer container)
	{
		UnityEngine.Debug.Log("[PlatformLoader] Initializing platform...");
		if (useMock)
		{
			await InitializeMockedPlatformAsync();
			return;
		}
		Stopwatch stopwatch = Stopwatch.StartNew();
		_analyticsManager = FindOrCreateAnalyticsManager();
		_analyticsManager.SetGraphApiBaseUrl(_mainSettingsAsyncLoader.networkConfig.graphApiBaseUrl);
		IMetaApiUserAgentProvider metaApiUserAgentProvider = container.Resolve<IMetaApiUserAgentProvider>();
		_analyticsManager.SetMetaApiUserAgentProvider(metaApiUserAgentProvider);
		OculusStudios.Platform.Core.PlatformInitParams parameters = GetPlatformInitParams();
		// The provider's header setter is passed as a delegate, so the platform applies the same
		// user agent header that analytics uses.
		parameters.metaApiUserAgentConfigureHeaders = metaApiUserAgentProvider.SetHeader;
		_loggingCategory = "Steam";
		parameters.logger = new PlatformLogger(_loggingCategory);
		_platform = await OculusStudios.Platform.Steam.SteamPlatformFactory.CreateAsync(parameters);
		UnityEngine.Debug.Log("[" + _loggingCategory + "] Platform was initialized successfully.");
		Analytics.Model.TelemetryModel telemetryModel = container.Resolve<Analytics.Model.TelemetryModel>();
		// The returned work is not awaited, so the stopwatch below does not wait for the token
		// fetch or the dispatcher setup.
		UnityAsyncHelper.InvokeSafe(InitializeAnalyticsEventsDispatcherAsync, telemetryModel, _platform, _analyticsManager);
		stopwatch.Stop();
		telemetryModel.SendAppLoadingEvent("platform_loaded", (int)stopwatch.ElapsedMilliseconds);
	}

	private OculusStudios.Platform.Core.PlatformInitParams GetPlatformInitParams()
	{
		return new OculusStudios.Platform.Core.PlatformInitParams
		{
			appId = _appIdentification.appId,
			graphApiUrl = _mainSettingsAsyncLoader.networkConfig.graphApiBaseUrl,
			graphAppId = _mainSettingsAsyncLoader.networkConfig.graphAppId,
			achievementIdDefinitions = _achievementIdsModel.achievementsIds.Select(x => x.achievementId).ToHashSet()
		};
	}

	private async Task InitializeMockedPlatformAsync()
	{
		_loggingCategory = "Mocked Platform";
		OculusStudios.Platform.Core.PlatformInitParams parameters = GetPlatformInitParams();
		parameters.logger = new PlatformLogger(_loggingCategory);
		_platform = await OculusStudios.Platform.Core.MockedPlatformFactory.CreateAsync(parameters);
		UnityEngine.Debug.Log("[" + _loggingCategory + "] Platform was initialized successfully.");
	}

	private static AnalyticsManager FindOrCreateAnalyticsManager()
	{
		AnalyticsManager analyticsManager = AnalyticsManager.Instance;
		// Unity's == also treats a destroyed instance as null; the replacement lives on a
		// GameObject that survives scene loads.
		if (analyticsManager == null)
		{
			GameObject gameObject = new GameObject("AnalyticsManager");
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			analyticsManager = gameObject.AddComponent<AnalyticsManager>();
		}
		return analyticsManager;
	}

	private static async Task InitializeAnalyticsEventsDispatcherAsync(Analytics.Model.TelemetryModel telemetry, OculusStudios.Platform.Core.IPlatform platform, AnalyticsManager analyticsManager)
	{
		string xPlatformAccessToken = await platform.user.GetXPlatformAccessTokenAsync(false);
		// Telemetry events get a dispatcher only after the access token has arrived.
		AnalyticsEventsDispatcher eventDispatcher = new AnalyticsEventsDispatcher(analyticsManager, xPlatformAccessToken);
		telemetry.SetEventDispatcher(eventDispatcher);
	}
}
