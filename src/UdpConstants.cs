using System;
using System.Net;

internal class UdpConstants
{
    /// <summary>
    /// Shared by sender and receiver, as both bind to the same multicast port.
    /// </summary>
    public const int Port = 30000;

    /// <summary>
    /// The local interface that the group is sent and joined on, from MULTICAST_INTERFACE; null
    /// when unset, leaving the choice to the system.
    /// </summary>
    public static readonly IPAddress Interface = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MULTICAST_INTERFACE"))
        ? null
        : IPAddress.Parse(Environment.GetEnvironmentVariable("MULTICAST_INTERFACE"));
}
