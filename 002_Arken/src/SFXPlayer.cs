/*
 * Plays a single sound by creating a oneOffSFXObject and passing it a ContentItem with -1 as the
 * second argument.
 */
using UnityEngine;

public class SFXPlayer : MonoBehaviour
{
    public static void PlaySFX(ContentItem item)
    {
        GameObject playlist = Instantiate(GameObjectReference.instance.oneOffSFXObject);
        playlist.GetComponent<OnceOffSFXPlay>().Initialize(item, -1);
    }

    public static void PlaySFXDirectly(string filePath)
    {
        Debug.Log("Playing file directly: " + filePath);
        // Looks up the .rwfile entry for the relative path and gives up unless it holds
        // DrasavoAudio.
        ContentItem assetMeta = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(filePath, ".rwfile"));
        if (!(assetMeta.Content is DrasavoAudio))
        {
            return;
        }
        DrasavoAudio assetFile = assetMeta.As<DrasavoAudio>();
        
        GameObject playlist = Instantiate(GameObjectReference.instance.oneOffSFXObject);
        // Plays the file found at dataPath plus the relative path, loaded directly.
        playlist.GetComponent<OnceOffSFXPlay>().Initialize(new ContentItem(FilePathLocation.dataPath + filePath, FilesManager.LoadFile(FilePathLocation.dataPath + filePath, false)), -1);
    }
}
