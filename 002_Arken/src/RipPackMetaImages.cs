/*
 * Ctrl+Space walks the configured folder and saves each pack's image as a JPG named after the
 * pack.
 */
using System.IO;
using UnityEngine;

public class RipPackMetaImages : MonoBehaviour
{
    public string path;

    private void Update() {
        if(Input.GetKeyDown(KeyCode.Space) && InputManager.CtrlHeld) {
            Debug.Log("Ripping");
            RipImages(path);
            Debug.Log("Complete!");
        }
    }

    /// <summary>
    /// A folder with exactly one .rwmeta counts as a pack and is not searched further; with none or
    /// several, each subfolder is tried instead. Packs without an image are skipped silently.
    /// </summary>
    public void RipImages(string dir) {
        string[] files = Directory.GetFiles(dir, "*.rwmeta");

        if(files.Length == 1) {
            ArkenPackMeta pack = FilesManager.LoadFileDirect(files[0]) as ArkenPackMeta;

            if(pack.Image != null && pack.Image.GetTexture() != null ) {
                Texture2D packImage = pack.Image.GetTexture();
                File.WriteAllBytes(dir + "/" + pack.Name + ".jpg", packImage.EncodeToJPG());
                Debug.Log("Pack image ripped! " + pack.Name);
            }
        } else {
            string[] directories = Directory.GetDirectories(dir);
            foreach(string directory in directories) {
                RipImages(directory);
            }
        }
    }
}
