/*
 * Supplies server addresses and ids for networking. A serialized asset holds the values set in the
 * editor. A wrapper swaps in another master server host and port, and reads every other interface
 * value through from the config it wraps. The asset's service environment, access token and remote
 * assets URL are not part of the interface, so they can be read only from the asset itself.
 */
using UnityEngine;

public interface INetworkConfig
{
    string graphQLUrl { get; }

    bool isDevServer { get; }

    ulong graphAppId { get; }

    string graphApiBaseUrl { get; }

    string masterServerHostName { get; }

    int masterServerPort { get; }
}

public class NetworkConfigSO : ScriptableObject, INetworkConfig
{
    /// <summary>
    /// The initializer applies to new assets, and a value saved in the asset replaces it.
    /// </summary>
    [SerializeField] private string _serviceEnvironment = "Production";
    [SerializeField] private string _graphQLUrl;
    [SerializeField] private bool _isDevServer;
    [SerializeField] private ulong _graphAppId;
    [SerializeField] private string _graphApiBaseUrl;
    [SerializeField] private string _graphAccessToken;
    [SerializeField] private string _masterServerHostName;
    [SerializeField] private int _masterServerPort;
    [SerializeField] private string _remoteAssetsBaseUrl;

    public string serviceEnvironment => _serviceEnvironment;

    public string graphQLUrl => _graphQLUrl;

    public bool isDevServer => _isDevServer;

    public ulong graphAppId => _graphAppId;

    public string graphApiBaseUrl => _graphApiBaseUrl;

    public string graphAccessToken => _graphAccessToken;

    public string masterServerHostName => _masterServerHostName;

    public int masterServerPort => _masterServerPort;

    public string remoteAssetsBaseUrl => _remoteAssetsBaseUrl;
}

/// <summary>
/// Another master server host and port over a network config; everything else comes from that config.
/// </summary>
public class CustomNetworkConfig : INetworkConfig
{
    /// <summary>
    /// This config is read on every forwarded access rather than copied, so later changes to it
    /// show through. A null config fails at the first forwarded read, not in the constructor.
    /// </summary>
    private readonly INetworkConfig _networkConfig;

    public CustomNetworkConfig(INetworkConfig networkConfig, string masterServerHostName, int masterServerPort)
    {
        _networkConfig = networkConfig;
        this.masterServerHostName = masterServerHostName;
        this.masterServerPort = masterServerPort;
    }

    /// <summary>
    /// The host and port are fixed at construction, unlike the members that are read through.
    /// </summary>
    public string masterServerHostName { get; }

    public int masterServerPort { get; }

    public string graphQLUrl => _networkConfig.graphQLUrl;

    public bool isDevServer => _networkConfig.isDevServer;

    public ulong graphAppId => _networkConfig.graphAppId;

    public string graphApiBaseUrl => _networkConfig.graphApiBaseUrl;
}
