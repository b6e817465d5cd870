/*
 * Returns the first IPv4 address the local host name resolves to, or a fixed message string,
 * rather than null, when there is none.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using System.Net;
using System.Net.Sockets;

public class NetworkUtilities
{ 
    public static string GetLocalIPAddress()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (var ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }
        return "Could not find IP Address";
    }
}
