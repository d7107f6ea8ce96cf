/*
 * Names the command-line options the game knows and gathers all five into kProgramArgumentOptions.
 * That list can be handed to a parser to pick the options out. A new option also has to be added
 * to it.
 */
using System.Collections.Generic;

namespace BeatSaber.Init
{
    public static class InitArguments
    {
        public const string kFPFCOption = "--fpfc";
        public const string kEditorModeOption = "--editor";
        public const string kRunCommandOption = "--runCommand";
        public const string kCustomSettingsOption = "--customSettings";
        public const string kAsymmetricStereoBloomOffsetsOption = "--asymmetricStereoBloomOffsets";

        public static readonly IEnumerable<string> kProgramArgumentOptions = new[] { kFPFCOption, kEditorModeOption, kRunCommandOption, kCustomSettingsOption, kAsymmetricStereoBloomOffsetsOption };
    }
}
