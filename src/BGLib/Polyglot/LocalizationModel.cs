/*
 * Holds the selected language and tells registered listeners each time it changes to a different
 * value; assigning the current language does nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace BGLib.Polyglot
{
    public enum Language
    {
        English,
        French,
        Spanish,
        German,
        Japanese,
        Korean
    }

    public static class LanguageExtensions
    {
        /// <summary>
        /// Indexed by the Language value, so this array's order must follow the enum's order. For
        /// example, German is 3, which gives "de".
        /// </summary>
        private static readonly string[] s_serializedNames = { "en", "fr", "es", "de", "ja", "ko" };

        public static string ToSerializedName(this Language language) => s_serializedNames[(int)language];
    }

    public interface ILocalize
    {
        void OnLocalize(LocalizationModel localization);
    }

    /// <summary>
    /// The selected language; its listeners are told when it changes.
    /// </summary>
    public class LocalizationModel
    {
        private readonly List<ILocalize> _listeners = new List<ILocalize>();
        private Language _selectedLanguage;

        public Language SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (_selectedLanguage == value)
                {
                    return;
                }
                _selectedLanguage = value;
                // Listeners are notified over a copy of the list, so a listener may add or remove
                // listeners during the call without breaking the loop.
                _listeners.ToList().ForEach(listener => listener.OnLocalize(this));
            }
        }

        public void AddOnLocalizeEvent(ILocalize listener) => _listeners.Add(listener);

        public void RemoveOnLocalizeEvent(ILocalize listener) => _listeners.Remove(listener);
    }
}
