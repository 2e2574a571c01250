internal class UdpConstants
{
    /// <summary>
    /// Shared by sender and receiver, as both bind to the same multicast port.
    /// </summary>
    public const int Port = 30000;
}
