// Plain stand-in for the OculusStudios.Platform SDK (its Steam and mocked platforms), a sign-in service
// that is not available here: the platform starts from the init params, logs through the logger it is
// given, ticks, gives an access token for the signed-in user, and shuts down when disposed.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace OculusStudios.Platform.Core
{
    public interface IPlatformLogger
    {
        void LogError(string message);

        void LogInfo(string message);

        void LogVerbose(string message);

        void LogSensitive(string message);

        void LogWarning(string message);
    }

    public interface IPlatformUser
    {
        Task<string> GetXPlatformAccessTokenAsync(bool forceRefresh);
    }

    public interface IPlatform
    {
        IPlatformUser user { get; }

        void Tick(float deltaTime);
    }

    public class PlatformInitParams
    {
        public string appId;
        public string graphApiUrl;
        public ulong graphAppId;
        public HashSet<string> achievementIdDefinitions;
        public Action<UnityWebRequest> metaApiUserAgentConfigureHeaders;
        public IPlatformLogger logger;
    }

    public class StandInPlatform : IPlatform, IPlatformUser, IDisposable
    {
        private readonly IPlatformLogger _logger;
        private readonly string _accessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        private int _ticks;

        public StandInPlatform(PlatformInitParams initParams)
        {
            if (string.IsNullOrEmpty(initParams.appId))
            {
                throw new ArgumentException("The platform needs an app id");
            }
            _logger = initParams.logger;
            _logger.LogInfo($"Signed in {Environment.UserName} to app {initParams.appId}");
        }

        public IPlatformUser user => this;

        public Task<string> GetXPlatformAccessTokenAsync(bool forceRefresh) => Task.FromResult(_accessToken);

        public void Tick(float deltaTime)
        {
            if (_ticks++ == 0)
            {
                _logger.LogVerbose($"Ticking, first frame of {deltaTime:0.000} s");
            }
        }

        public void Dispose() => _logger.LogInfo($"Shut down after {_ticks} ticks");
    }

    public static class MockedPlatformFactory
    {
        public static Task<IPlatform> CreateAsync(PlatformInitParams initParams) => Task.FromResult<IPlatform>(new StandInPlatform(initParams));
    }
}

namespace OculusStudios.Platform.Steam
{
    public static class SteamPlatformFactory
    {
        public static Task<Core.IPlatform> CreateAsync(Core.PlatformInitParams initParams) => Task.FromResult<Core.IPlatform>(new Core.StandInPlatform(initParams));
    }
}
