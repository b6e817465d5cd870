/*
 * Reads and writes this program's config.cfg in FilePathLocation.LocalPath as key=value lines held
 * in a string dictionary, and also patches the config.cfg files of other installed programs.
 * Initialize loads the file. The setters change only memory and mark dataChanged, and
 * WriteConfigVariables rewrites the whole file when something changed. Typed getters parse the
 * stored text and fall back to the caller's default when the key is missing, empty or unparsable.
 * GetVariable loads the file on first use, but the setters use the dictionary directly, so
 * Initialize or a get must have run first.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class ConfigFileManager
{
    static Dictionary<string, string> configData;
    static bool dataChanged = false;

    public static bool ConfigFileExists()
    {
        return File.Exists(FilePathLocation.LocalPath + "config.cfg");
    }

    public static void Initialize ()
    {
        configData = new Dictionary<string, string>();
        string path = FilePathLocation.LocalPath + "config.cfg";
        if (File.Exists(path)) {
            StreamReader sr = new StreamReader(path);
		    // Splitting on \n leaves a trailing \r on Windows line endings, and the Trim below
		    // removes it.
		    string[] data = sr.ReadToEnd().Split('\n');
            sr.Close();

            for(int i = 0; i < data.Length; i++) {
                string[] pair = data[i].Split('=');
                // Lines without exactly one '=' are skipped, so a line like a=b=c is not loaded.
                if(pair.Length != 2) continue;
                if(!configData.ContainsKey(pair[0])) {
                    configData.Add(pair[0].Trim(), pair[1].Trim());
                }
            }
        }
        dataChanged = false;
    }

    public static void WriteConfigVariables()
    {
        // Skips the write when nothing has changed since the load or the last write. The flag is
        // also cleared after a failed write.
        if(!dataChanged) return;
        string path = FilePathLocation.LocalPath + "config.cfg";

        try 
        {
            StreamWriter sw = new StreamWriter(path, false);
            foreach(string s in configData.Keys) {
                // A null value is written as an empty key=, which reads back as empty and
                // therefore gives the default.
                sw.WriteLine(string.Format("{0}={1}", s, configData[s] == null ? "" : configData[s].Trim()));
            }

            sw.Close();
        }
        catch 
        {
            PromptManager.TempPrompt("Could not write config file");
        }
        dataChanged = false;
    }


    public static void SetConfigVariable (string variable, string value)
    {
        if(!configData.ContainsKey(variable))
            configData.Add(variable, value);
        else 
            configData[variable] = value;
        dataChanged = true;
    }

    static Dictionary<string, Dictionary<string, string>> softwareConfigData = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Sets a variable in another program's config.cfg, in that program's install folder. The
    /// value is kept, so RewriteConfigFiles writes it again after the program is (re)installed.
    /// </summary>
    public static void SetConfigVariable(string software, string variable, string value)
    {
        if (!softwareConfigData.ContainsKey(software))
            softwareConfigData.Add(software, new Dictionary<string, string>());
        softwareConfigData[software][variable] = value;
        WriteSoftwareConfig(software);
    }

    public static void RewriteConfigFiles()
    {
        foreach (string software in softwareConfigData.Keys)
            WriteSoftwareConfig(software);
    }

    /// <summary>
    /// Nothing is written while the program's folder does not exist; other lines of its file are kept.
    /// </summary>
    static void WriteSoftwareConfig(string software)
    {
        string folder = InstallLocationManager.GetPath(software);
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;
        string path = folder + "config.cfg";
        try
        {
            // A key matches the first line whose text before the first '=', once trimmed, equals
            // it. For example, " volume = 3" is replaced by "volume=5", and keys with no matching
            // line are appended.
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            foreach (KeyValuePair<string, string> pair in softwareConfigData[software]) {
                int i = lines.FindIndex(l => l.Split('=')[0].Trim() == pair.Key);
                string line = pair.Key + "=" + pair.Value;
                if (i < 0) lines.Add(line);
                else lines[i] = line;
            }
            File.WriteAllLines(path, lines.ToArray());
        }
        catch (IOException e)
        {
            // Only IOException is caught here, so other exceptions reach the caller.
            Debug.Log("Could not write " + path + ": " + e.Message);
        }
    }

    public static bool VariableExists(string variable)
    {
        // Unlike GetVariable, these two do not load the file when it is not loaded yet. They just
        // report false or do nothing.
        if(configData == null) return false;
        return configData.ContainsKey(variable);
    }

    public static void DeleteVariable(string variable)
    {
        if(configData == null) return;
        if(configData.ContainsKey(variable)) {
            configData.Remove(variable);
            dataChanged = true;
        }
    }

    public static void SetConfigVariable(string variable, int value)
    {
        SetConfigVariable(variable, value.ToString());
    }

    public static void SetConfigVariable(string variable, float value)
    {
        // Float text depends on the current culture; the Color overload below does not use it.
        SetConfigVariable(variable, value.ToString());
    }

    public static void SetConfigVariable(string variable, bool value)
    {
        // Bools are stored as 1 or 0, and GetVariable(bool) reads back only these two texts.
        SetConfigVariable(variable, value ? "1" : "0");
    }

    public static void SetConfigVariable(string variable, Color value)
    {
        SetConfigVariable(variable, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.r, value.g, value.b, value.a));
    }

    public static string GetVariable(string variable)
    {
        if(configData == null)
            Initialize();
        

        if(configData.ContainsKey(variable))
            return configData[variable];
        return "";
    }

    public static string GetVariable(string variable, string defaultValue)
    {
        string val = GetVariable(variable);
        if(string.IsNullOrEmpty(val)) 
            return defaultValue;
        else 
            return val;
    }

    public static bool GetVariable(string variable, bool defaultValue)
    {
        string val = GetVariable(variable);
        if(string.IsNullOrEmpty(val))
            return defaultValue;
        else {
            // Any other text, such as true, gives the default.
            if(val == "0")
                return false;
            else if(val == "1")
                return true;
            else
                return defaultValue;
        }
    }

    public static int GetVariable(string variable, int defaultValue)
    {
        string val = GetVariable(variable);
        if(string.IsNullOrEmpty(val))
            return defaultValue;
        else {
            int result = 0;
            // TryParse rejects text like 12abc, which then gives the default.
            if(int.TryParse(val, out result))
                return result;
            else
                return defaultValue;
        }
    }

    public static float GetVariable(string variable, float defaultValue)
    {
        string val = GetVariable(variable);
        if(string.IsNullOrEmpty(val))
            return defaultValue;
        else {
            float result = 0;
            if(float.TryParse(val, out result))
                return result;
            else
                return defaultValue;
        }
    }

    public static Color GetVariable(string variable, Color defaultValue)
    {
        string val = GetVariable(variable);
        if(string.IsNullOrEmpty(val)) 
            return defaultValue;
        else {
            // Expects four comma-separated parts in invariant culture. For example, 1,0.5,0,1
            // gives Color(1, 0.5, 0, 1), while three parts or any unparsable part gives the
            // default.
            string[] token = val.Split(',');
            if(token.Length != 4)
                return defaultValue;
            else {
                try 
                {
                    return new Color(float.Parse(token[0], CultureInfo.InvariantCulture), float.Parse(token[1], CultureInfo.InvariantCulture), float.Parse(token[2], CultureInfo.InvariantCulture), float.Parse(token[3], CultureInfo.InvariantCulture));
                } 
                catch 
                {
                    return defaultValue;
                }
                
            }
        }
    }

    /// <summary>
    /// Generic form (GetVariable&lt;float&gt;(key, 0.5f)): hands on to the typed overload for bool,
    /// int, float, Color, Color32 and string; any other type gives the default.
    /// </summary>
    public static T GetVariable<T>(string variable, T defaultValue)
    {
        object value = defaultValue;

        // Dispatch is on the boxed default. Color32 goes through the Color overload and is
        // converted back. string is tested with typeof because a null default boxes to null and
        // matches no 'is' test.
        if (value is bool)
            value = GetVariable(variable, (bool)value);
        else if (value is int)
            value = GetVariable(variable, (int)value);
        else if (value is float)
            value = GetVariable(variable, (float)value);
        else if (value is Color)
            value = GetVariable(variable, (Color)value);
        else if (value is Color32)
            value = (Color32)GetVariable(variable, (Color)(Color32)value);
        else if (typeof(T) == typeof(string))
            value = GetVariable(variable, (string)value);

        return (T)value;
    }
}
