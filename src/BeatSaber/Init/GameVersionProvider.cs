using System;

namespace BeatSaber.Init
{
    /// <summary>
    /// The content version and build id, taken from the game assembly's version (major.minor.build and revision).
    /// </summary>
    public class GameVersionProvider
    {
        private static readonly Version s_assemblyVersion = typeof(GameVersionProvider).Assembly.GetName().Version;

        public static Version GetContentVersion() => new Version(s_assemblyVersion.Major, s_assemblyVersion.Minor, s_assemblyVersion.Build);

        public static int GetBuildId() => s_assemblyVersion.Revision;
    }
}
