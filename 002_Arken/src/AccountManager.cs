/*
 * Holds the signed-in user, the secret returned at sign-in, and a token with its validity flag as
 * static state, and raises an event when each of these changes. A sign-in goes through the
 * two-argument SetUser, which marks the user valid, and Logout clears all three user fields.
 * Initialize reads the stored DPS base folder and the token from ConfigFileManager, and the
 * setters write them back there. Those values reach disk only when
 * ConfigFileManager.WriteConfigVariables runs later. The admin checks compare the lower-cased user
 * name with a fixed list of names.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Security.Cryptography;
public class AccountManager : MonoBehaviour
{

    public static string currentUser = "";
    /// <summary>The secret the sign-in server answered with; sent as "userpass" on product checks.</summary>
    public static string currentPassword = "";
    /// <summary>True once the sign-in server accepted the user, until Logout.</summary>
    public static bool validUser = false;

    public static event StringEvent OnValidUserLogin;
    public static event VoidEvent OnLogOut;

    public static event StringEvent OnSyrinscapeTokenChanged;
    public static event BoolEvent OnSyrinscapeTokenValid;

    /// <summary>
    /// Only changes the name: validUser keeps its value and OnValidUserLogin is not raised.
    /// </summary>
    public static void SetUser(string user)
    {
        currentUser = user;
    }

    /// <summary>
    /// A sign-in the server accepted: keeps the user and its secret and tells the listeners.
    /// </summary>
    public static void SetUser(string user, string secret)
    {
        currentUser = user;
        currentPassword = secret;
        validUser = true;
        if (OnValidUserLogin != null)
            OnValidUserLogin(user);
    }

    public static void Logout()
    {
        currentUser = "";
        currentPassword = "";
        validUser = false;
        if (OnLogOut != null)
            OnLogOut();
    }

    /// <summary>
    /// True when the lower-cased name is one of six fixed account names and
    /// AdminSettings.simulatePlayer is off. currentUser must not be null, because ToLower is called
    /// on it.
    /// </summary>
    public static bool AdminUser
    {
        get
        {
            return ((currentUser.ToLower() == "staffone" ||
                currentUser.ToLower() == "stafftwo" ||
                currentUser.ToLower() == "staffthree" ||
                currentUser.ToLower() == "stafffour" ||
                currentUser.ToLower() == "stafffive" ||
                currentUser.ToLower() == "staffsix") && !AdminSettings.simulatePlayer);
        }
    }

    /// <summary>
    /// Uses the same name list as AdminUser but ignores simulatePlayer, and logs the user each time
    /// it is read.
    /// </summary>
    public static bool AdminUserAccount
    {
        get
        {
            Debug.Log("Current user: " + currentUser);
            return (currentUser.ToLower() == "staffone" ||
                currentUser.ToLower() == "stafftwo" ||
                currentUser.ToLower() == "staffthree" ||
                currentUser.ToLower() == "stafffour" ||
                currentUser.ToLower() == "stafffive" ||
                currentUser.ToLower() == "staffsix");
        }
    }

    static string _dpsBaseFolder;

    public static void Initialize()
    {
        // A missing or empty key yields null here, whereas UnlinkDPS leaves an empty string.
        _dpsBaseFolder = ConfigFileManager.GetVariable("DPSBaseFolder", (string)null);
        _syrinscapeToken = ConfigFileManager.GetVariable("SyrinscapeToken", "");
    }

    static string _syrinscapeToken = "";

    public static void SetSyrinscapeToken(string token)
    {
        // Null becomes an empty string. The validity flag is kept apart and is not reset here.
        _syrinscapeToken = token ?? "";
        ConfigFileManager.SetConfigVariable("SyrinscapeToken", _syrinscapeToken);
        if (OnSyrinscapeTokenChanged != null)
            OnSyrinscapeTokenChanged(_syrinscapeToken);
    }

    public static string SyrinscapeToken
    {
        get
        {
            return _syrinscapeToken;
        }
        private set {}
    }

    static bool _syrinscapeTokenValid = false;
    public static void SetSyrinscapeTokenValid(bool valid)
    {
        _syrinscapeTokenValid = valid;
        if (OnSyrinscapeTokenValid != null)
            OnSyrinscapeTokenValid(valid);
    }

    public static bool ValidSyrinscapeToken
    {
        get
        {
            return _syrinscapeTokenValid;
        }
        private set {}
    }

    public static void SetDPSBaseFolder(string folder)
    {
        // For example, C:\Games\Lib becomes C:/Games/Lib/. folder must be non-null and non-empty,
        // because its last character is read by index.
        _dpsBaseFolder = folder.Replace('\\', '/');
        if (_dpsBaseFolder[_dpsBaseFolder.Length - 1] != '/') {
            _dpsBaseFolder += "/";
        }
        ConfigFileManager.SetConfigVariable("DPSBaseFolder", _dpsBaseFolder);
    }

    public static void UnlinkDPS()
    {
        _dpsBaseFolder = "";
        ConfigFileManager.DeleteVariable("DPSBaseFolder");
    }

    public static string DPSBaseFolder
    {
        get {
            return _dpsBaseFolder; 
        }
        private set {}
    }
}
