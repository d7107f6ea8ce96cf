/*
 * Advances the platform on every Zenject tick by Unity's frame delta time.
 */
using OculusStudios.Platform.Core;
using Zenject;

public class PlatformUpdater : ITickable
{
	private IPlatform platform;

	public PlatformUpdater(IPlatform platform)
	{
		this.platform = platform;
	}

	public void Tick()
	{
		platform?.Tick(UnityEngine.Time.deltaTime);
	}
}
