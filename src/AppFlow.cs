using System;
using System.Threading.Tasks;
using UnityEngine;

// Namespaces that the init class imports and that hold nothing it uses.
namespace AdditionalContentModel.Interfaces { }
namespace BeatmapCore { }
namespace Networking { }
namespace Networking.NetworkPlayerEntitlementsChecker { }
namespace Rendering { }

namespace BeatSaber.Localization
{
    /// <summary>
    /// Marks a constant that is a localization key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizationKeyAttribute : Attribute
    {
    }
}

/// <summary>
/// Thrown into the first destination's flow (for example by the health warning) to quit the game.
/// </summary>
public class AppQuitRequestedException : Exception
{
}

/// <summary>
/// Thrown into the first destination's flow to start the game again from the init scenes.
/// </summary>
public class AppRestartRequestedException : Exception
{
}

public interface IExperimentModel
{
}

public class NoExperimentModel : IExperimentModel
{
}

public interface IAnalyticsModel
{
}

public class NoAnalyticsModel : IAnalyticsModel
{
}

public static class UnityAsyncHelper
{
    /// <summary>
    /// Runs the task without waiting for it; its failure is logged instead of being lost.
    /// </summary>
    public static async void InvokeSafe<T1, T2, T3>(Func<T1, T2, T3, Task> func, T1 arg1, T2 arg2, T3 arg3)
    {
        try
        {
            await func(arg1, arg2, arg3);
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }
}
