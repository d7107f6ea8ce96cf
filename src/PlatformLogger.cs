/*
 * Routes platform log calls to Unity's console, prefixing each line with a category; info and
 * verbose lines add [I] or [V], e.g. "[Steam][I] ready".
 */
using OculusStudios.Platform.Core;
using UnityEngine;

public class PlatformLogger : IPlatformLogger
{
	private string logPrefix = string.Empty;

	public PlatformLogger(string logPrefix)
	{
		this.logPrefix = logPrefix;
	}

	public void LogError(string message)
	{
		Debug.LogError("[" + logPrefix + "] " + message);
	}

	public void LogInfo(string message)
	{
		Debug.Log("[" + logPrefix + "][I] " + message);
	}

	public void LogVerbose(string message)
	{
		Debug.Log("[" + logPrefix + "][V] " + message);
	}

	/// <summary>
	/// Sensitive messages are discarded.
	/// </summary>
	public void LogSensitive(string message)
	{
	}

	public void LogWarning(string message)
	{
		Debug.LogWarning("[" + logPrefix + "] " + message);
	}
}
