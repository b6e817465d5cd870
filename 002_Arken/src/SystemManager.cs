using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Holds the game system the item editor works on and saves or loads it as
/// MyAssets/Misc/Systems/&lt;name&gt;.rwsystem.
/// </summary>
public static class SystemManager
{
    public static SystemStats currentSystem = new SystemStats("New System");

    public static event System.Action<SystemStats> OnSystemLoaded;

    public static string SystemFilePath(string system)
    {
        return FilePathLocation.miscPath + "Systems/" + Utilities.AllowableFilenameString(system) + ".rwsystem";
    }

    /// <summary>
    /// Writes the current system under the given name.
    /// </summary>
    public static void SaveSystemToFile(string system)
    {
        string path = SystemFilePath(system);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (FileStream fs = new FileStream(path, FileMode.Create))
        {
            new BinaryFormatter().Serialize(fs, currentSystem);
        }
    }

    /// <summary>
    /// Makes the saved system of that name the current one and tells the editor; returns false,
    /// keeping the current system, when there is no such file.
    /// </summary>
    public static bool LoadSystemFromFile(string system)
    {
        SystemStats loaded = File.Exists(SystemFilePath(system)) ? FilesManager.LoadFileDirect(SystemFilePath(system)) as SystemStats : null;
        if (loaded == null)
            return false;
        currentSystem = loaded;
        OnSystemLoaded?.Invoke(loaded);
        return true;
    }
}
