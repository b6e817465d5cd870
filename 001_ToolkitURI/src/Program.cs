/*
 * Registers the QuavobexMT URL scheme under HKEY_CLASSES_ROOT when run with no arguments, so that
 * opening such a link runs this executable with the link as its first argument. It then creates a
 * "Registered" marker file beside the executable. When run with an argument, it writes a partly
 * decoded form of that link to URI.txt instead. Registry failures are caught and printed.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace ToolkitURI
{
    class Program
    {
        static void Main(string[] args)
        {
            // A launch through the registered scheme always passes the link here, so it skips
            // registration.
            if (args.Length > 0)
            {
                LogURI(args[0]);
                return;
            }
            try
            {
                Console.WriteLine("Beginning!");
                if (!KeyExists(Registry.ClassesRoot, "QuavobexMT"))
                {
                    Registry.ClassesRoot.CreateSubKey("QuavobexMT");
                }
                RegistryKey AF_Key = Registry.ClassesRoot.OpenSubKey("QuavobexMT", true);
                // An empty "URL Protocol" value is what marks this key as a URL scheme handler for
                // the Windows shell.
                AF_Key.SetValue("URL Protocol", "", RegistryValueKind.String);
                Console.WriteLine("Key: " + AF_Key);
                if (!KeyExists(AF_Key, "shell"))
                {
                    AF_Key.CreateSubKey("shell");
                }
                AF_Key = AF_Key.OpenSubKey("shell", true);
                Console.WriteLine("key: " + AF_Key);
                if (!KeyExists(AF_Key, "open"))
                {
                    AF_Key.CreateSubKey("open");
                }
                AF_Key = AF_Key.OpenSubKey("open", true);
                Console.WriteLine("key: " + AF_Key);
                if (!KeyExists(AF_Key, "command"))
                {
                    AF_Key.CreateSubKey("command");
                }
                AF_Key = AF_Key.OpenSubKey("command", true);
                Console.WriteLine("key: " + AF_Key);

                // The command key's default value is the launch command, and the shell replaces %1
                // with the full link.
                AF_Key.SetValue("", AppContext.BaseDirectory + "ToolkitURI.exe \"%1\"");

                File.Create(AppContext.BaseDirectory + "Registered");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error! " + e.Message);
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match, but a miss is harmless because CreateSubKey opens
        /// an existing key.
        /// </summary>
        private static bool KeyExists(RegistryKey key, string keyName)
        {
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                if (subKeyName == keyName) {
                    return true;
                }
            }
            return false;
        }

        private static void LogURI(string data)
        {
            // Only %20 and %7C are decoded, so any other escape stays in the saved text.
            data = data.Replace("%20", " ");
            data = data.Replace("%7C", "|");
            // Drops everything up to the first colon, which is the scheme name, so
            // "QuavobexMT:a%20b" saves "a b". With no colon, IndexOf gives -1 and the whole string
            // is kept. Each launch overwrites the file.
            File.WriteAllText(AppContext.BaseDirectory + "URI.txt", data.Substring(data.IndexOf(':') + 1));
        }
    }
}
