using BeatSaber.Settings;

public class SettingsManager
{
    private SettingsManager()
    {
    }

    /// <summary>
    /// Set by the --customSettings option for the whole run.
    /// </summary>
    public static bool skipValidation { get; set; }

    public Settings settings { get; set; }

    public static SettingsManager CreateUninitialized() => new SettingsManager();
}

public static class HardwareCategories
{
    public const int kPC = 0;

    /// <summary>
    /// This build runs on PCs, and no editor overrides the category.
    /// </summary>
    public static int GetHardwareCategoryWithEditorOverride() => kPC;
}
