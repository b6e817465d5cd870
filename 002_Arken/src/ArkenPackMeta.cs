/*
 * Describes a pack by name and creator, with its image and an official flag. An official hash ties
 * a given value to the pack's name and creator: SetOfficialHash stores an MD5-based number, and
 * Authorized recomputes it for a value and compares the two.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

[Serializable]
public class ArkenPackMeta
{
    private string _name;
    private string _creator;
    private ArkenImage _image;

    private bool _official;
    private int _officialHash;

    public ArkenPackMeta() { }

    public ArkenPackMeta(string name, string creator)
    {
        _name = name;
        _creator = creator;
    }

    public ArkenPackMeta(ArkenPack pack) : this(pack.Name, pack.User) { _image = pack.Image; }

    public string Name => _name;
    public string Creator => _creator;
    public ArkenImage Image => _image;

    public bool Official => _official;
    public int OfficialHash => _officialHash;

    /// <summary>
    /// Joins the name, a fixed marker, the creator, a second marker and the value, then takes the
    /// MD5 of the UTF-8 bytes. It reads the first four bytes as an int in the machine's byte order.
    /// Renaming the pack or changing its creator afterwards changes the result, so Authorized then
    /// fails for the same value.
    /// </summary>
    private int HashValue(string value)
    {
        string hc = _name + "<PACK_SALT_1>" + _creator + "<PACK_SALT_2>" + value;
        var md5 = System.Security.Cryptography.MD5.Create();
        var code = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(hc));
        return BitConverter.ToInt32(code, 0);
    }

    public void SetImage(ArkenImage image)
    {
        _image = image;
    }

    public void SetName(string name) { _name = name; }
    public void SetCreator(string creator) { _creator = creator; }
    public void SetOfficial(bool official) { _official = official; }
    /// <summary>Stores the hash of the value, so Authorized(value) holds afterwards.</summary>
    public void SetOfficialHash(string value) { _officialHash = HashValue(value); }

    public bool Authorized(string value)
    {
        return _officialHash == HashValue(value);
    }

    #region Overrides
    public static bool operator ==(ArkenPackMeta s1, ArkenPackMeta s2)
    {
        if (object.ReferenceEquals(s1, null))
        {
            return object.ReferenceEquals(s2, null);
        }

        if (object.ReferenceEquals(s2, null))
        {
            return false;
        }

        // Image, official flag and hash are ignored.
        return s1._name == s2._name && s1._creator == s2._creator;
    }

    public static bool operator !=(ArkenPackMeta s1, ArkenPackMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (ArkenPackMeta)obj;
    }

    public override int GetHashCode()
    {
        return (_name + _creator).GetHashCode();
    }

    public override string ToString()
    {
        // When name and creator are both null or empty this gives "User Generated Content";
        // otherwise it gives text such as "Weather, by Ann".
        if(string.IsNullOrEmpty(_name) && string.IsNullOrEmpty(_creator))
        {
            return "User Generated Content";
        }
        return string.Format("{0}, by {1}", _name, _creator);
    }
    #endregion
}
