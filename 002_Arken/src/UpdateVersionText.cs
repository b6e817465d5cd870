/*
 * Reads an encrypted version file from the folder above Application.dataPath, decrypts it with the
 * constant key, and shows the result as "v." text on this GameObject's tooltip or TextMeshPro
 * label. The instance helper, GetVersion and GetToolkitVersion follow the same steps and store a
 * successful result in the static thisVersion. A missing file or any exception gives null.
 */
using MHLab.PATCH.Utilities;
using System;
using System.IO;
using TMPro;
using UnityEngine;

public class UpdateVersionText : MonoBehaviour
{
    public static string thisVersion;
    const string ENCRYPTION_STRING = "ENCRYPTION_KEY_PLACEHOLDER";
    private void Awake()
    {
        // A tooltip takes precedence, so the label is not touched even when a TextMeshProUGUI is
        // also present. A null version leaves the text ending in "v." with nothing after it.
        if (GetComponent<TooltipTextObject>())
        {
            GetComponent<TooltipTextObject>().SetHighlightText("Quavobex Toolkit. v." + UpdateText());
            return;
        }

        if (GetComponent<TextMeshProUGUI>())
        {
            GetComponent<TextMeshProUGUI>().text = "v." + UpdateText();
        }
    }

    string UpdateText()
    {
        string filePathAndName = "";

        filePathAndName = Directory.GetParent(Application.dataPath).FullName + "/version";

        try
        {
            if (!File.Exists(filePathAndName)) { return null; }

            // Line breaks are removed before decrypting so the decrypt call sees a single unbroken
            // string. thisVersion changes only when decryption returns without throwing.
            return thisVersion = Rijndael.Decrypt(File.ReadAllText(filePathAndName).Replace("\n", "").Replace("\r", ""), ENCRYPTION_STRING);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string GetVersion(string filePath)
    {
        try
        {
            if (!File.Exists(filePath)) { return null; }

            return thisVersion = Rijndael.Decrypt(File.ReadAllText(filePath).Replace("\n", "").Replace("\r", ""), ENCRYPTION_STRING);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string GetToolkitVersion
    {
        get
        {
            string filePathAndName = "";

            filePathAndName = Directory.GetParent(Application.dataPath).FullName + "/version";

            try
            {
                if (!File.Exists(filePathAndName)) { return null; }

                return thisVersion = Rijndael.Decrypt(File.ReadAllText(filePathAndName).Replace("\n", "").Replace("\r", ""), ENCRYPTION_STRING);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
