using System.Net;
using System.Net.Sockets;
using UnityEngine;

internal class UdpSend : MonoBehaviour
{
    private IPEndPoint remoteEndPoint;
    private UdpClient client;

    private void Start()
    {
        remoteEndPoint = new IPEndPoint(new IPAddress(new byte[] { 224, 0, 0, 1 }), UdpConstants.Port);
        client = new UdpClient();
        // Sends out of the configured interface when one is set; otherwise the system picks.
        if (UdpConstants.Interface != null)
            client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, UdpConstants.Interface.GetAddressBytes());

        Debug.Log("Started UDP sender");
    }

    public void Send(Message message)
    {
        var data = message.Serialize();
        client.Send(data, data.Length, remoteEndPoint);
    }
}
