/*
 * Keeps the user agent locale in step with the selected language. Initialize subscribes to
 * localization events and Dispose unsubscribes. Each event passes the language's serialized name
 * to the provider.
 */
using System;
using BGLib.Polyglot;
using Zenject;

namespace BeatSaber.AppInit
{
    public class MetaApiUserAgentLocaleUpdater : IInitializable, IDisposable, ILocalize
    {
        [Inject] private readonly MetaApiUserAgentProvider _metaApiUserAgentProvider;
        [Inject] private readonly LocalizationModel _localizationModel;

        public void Initialize()
        {
            _localizationModel.AddOnLocalizeEvent(this);
        }

        public void Dispose()
        {
            _localizationModel.RemoveOnLocalizeEvent(this);
        }

        public void OnLocalize(LocalizationModel localization)
        {
            _metaApiUserAgentProvider.SetLocale(localization.SelectedLanguage.ToSerializedName());
        }
    }
}
