/*
 * Describes the first place the game goes: a target, argument strings, flags, and one untyped
 * parameters object. Typed accessors read that object as level start, mission or editor
 * parameters. An accessor returns null when the object is of another kind. RequiresShaderWarmup
 * tells which targets need shaders warmed up before their scenes open.
 */
namespace BeatSaber.Destinations
{
    public enum DestinationTarget
    {
        MainMenu,
        BeatmapEditor,
        StartupError,
        StandardLevel,
        LaunchTerminalStartup,
        Tutorial,
        Credits,
        MultiplayerLevel,
        MissionLevel,
        // Names that the init class uses for the targets above.
        GenericErrorScene = StartupError,
        RunCommand = LaunchTerminalStartup,
        GamePlayEntry = MainMenu
    }

    public static class DestinationTargetExtensions
    {
        public static bool RequiresShaderWarmup(this DestinationTarget target)
        {
            // True for six targets and false for BeatmapEditor, StartupError and
            // LaunchTerminalStartup. The aliases share their targets' values, so GamePlayEntry
            // gives true and RunCommand gives false.
            return target is DestinationTarget.MainMenu or DestinationTarget.StandardLevel or DestinationTarget.MultiplayerLevel
                or DestinationTarget.MissionLevel or DestinationTarget.Tutorial or DestinationTarget.Credits;
        }
    }

    /// <summary>
    /// Where the game goes first; the parameters object is read as the kind that its target needs.
    /// </summary>
    public class Destination
    {
        private readonly object _destinationParameters;

        public Destination(DestinationTarget stage, object destinationParameters = null, string[] arguments = null)
        {
            this.stage = stage;
            _destinationParameters = destinationParameters;
            // A null arguments value becomes an empty array, so arguments is never null.
            this.arguments = arguments ?? System.Array.Empty<string>();
        }

        public DestinationTarget stage { get; }

        public string[] arguments { get; }

        public bool shouldLoadHealthWarning { get; set; }

        public bool shouldLoadMenu { get; set; }

        public GameplayAdditionalInformation gameplayAdditionalInformation { get; set; }

        /// <summary>
        /// Because MissionDestinationParameters derives from LevelStartDestinationParameters,
        /// mission parameters are returned here as well.
        /// </summary>
        public LevelStartDestinationParameters levelStartParameters => _destinationParameters as LevelStartDestinationParameters;

        public MissionDestinationParameters missionDestinationParameters => _destinationParameters as MissionDestinationParameters;

        public BeatmapEditorDestinationParameters beatmapEditorDestinationParameters => _destinationParameters as BeatmapEditorDestinationParameters;
    }

    public enum GameMode
    {
        Solo,
        Party
    }

    public struct GameplayEnvironmentOverride
    {
        public bool overrideEnvironment;
        public string environment;
        public bool overrideColorScheme;
        public string colorScheme;
        public bool overrideLightshowColors;
    }

    public class LevelStartDestinationParameters
    {
        public BeatmapKey beatmapKey;
        public PlayerSpecificSettings customPlayerSpecificSettings;
        public GameplayEnvironmentOverride environmentOverride;
        public object gameplayModifiers;
        public object practiceSettings;
        public GameMode gameMode;
    }

    /// <summary>
    /// A mission is a level with objectives, so it carries the level's start parameters too.
    /// </summary>
    public class MissionDestinationParameters : LevelStartDestinationParameters
    {
        public MissionObjectiveParameters[] objectives;
    }

    public class MissionObjectiveParameters
    {
        public string type;
        public int referenceValue;

        /// <summary>
        /// The objective's type name is looked up in the given collection and paired with its
        /// reference value.
        /// </summary>
        public MissionObjective ToMissionObjective(MissionObjectiveTypeCollection collection) => new MissionObjective(collection.GetObjectiveType(type), referenceValue);
    }

    public class BeatmapEditorDestinationParameters
    {
        public string projectPath;
        public bool ignoreTempFolder;
        public object startLevel;
    }
}
