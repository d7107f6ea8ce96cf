using Analytics.Model;
using Zenject;

public class TelemetryModelInstaller : MonoInstaller
{
	public override void InstallBindings()
	{
		// A single TelemetryModel is shared, so the event dispatcher PlatformLoader sets on it
		// later is seen by every user.
		base.Container.Bind<TelemetryModel>().AsSingle();
	}
}
