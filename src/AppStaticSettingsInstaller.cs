/*
 * Registers the Inspector-assigned app static settings asset with dependency injection as one
 * shared singleton.
 */
using Zenject;
using UnityEngine;

public class AppStaticSettingsInstaller : MonoInstaller
{
    [SerializeField]
    private AppStaticSettingsSO _appStaticSettings;

    public override void InstallBindings()
    {
        Container.Bind<AppStaticSettingsSO>().FromScriptableObject(_appStaticSettings).AsSingle();
    }
}
