/*
 * Holds a touch client's name, IP address, connection flag and screen resolution. Equality uses
 * only name and IP, so a list can recognise the same client announced twice.
 */
using UnityEngine;

public class TouchClient 
{
    string _name;
    string _ipAddress;
    bool _connected;
    SVector2 _resolution;

    public TouchClient(string name, string ipAddress)
    {
        _name = name;
        _ipAddress = ipAddress;
        _connected = false;
        // The resolution stays at 1920x1080 until the client reports its own.
        _resolution = new SVector2(1920, 1080);
    }

    public string Name { get { return _name; } }
    public void Rename(string name) { _name = name; }
    public string IPAddress { get { return _ipAddress; } }
    public bool Connected { get { return _connected; } }
    public void SetConnected(bool val) { _connected = val; }
    public void SetResolution(SVector2 res) { _resolution = res; }
    public SVector2 Resolution { get { return _resolution; } }

    public static bool operator ==(TouchClient s1, TouchClient s2)
    {
        if (ReferenceEquals(s1, null))
        {
            return ReferenceEquals(s2, null);
        }
        if (ReferenceEquals(s2, null))
        {
            return false;
        }

        // Connection state and resolution are ignored. Because Rename changes _name, a renamed
        // client no longer equals a new one made with its old name.
        return s1._name == s2._name && s1.IPAddress == s2.IPAddress;
    }

    public static bool operator !=(TouchClient s1, TouchClient s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(System.Object obj)
    {
        if (ReferenceEquals(obj, null) || obj.GetType() != GetType())
        {
            return false;
        }

        return this == (TouchClient)obj;
    }

    public override int GetHashCode()
    {
        // Hashing the joined name and IP keeps the hash consistent with equality. Name "ab" with
        // IP "c" shares a hash with "a" and "bc", and equality still tells them apart.
        return (_name + _ipAddress).GetHashCode();
    }
}
