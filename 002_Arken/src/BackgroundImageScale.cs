/*
 * Sizes a raw image to a fixed 16:9 frame that covers its parent, and can swap its texture among
 * the files in a BackgroundImages folder under the data path. Start keeps the inspector texture as
 * the base image, and Update resizes every frame. The next and previous methods move an index
 * through the folder's files before ShowCurrentBGImage loads the chosen one, where index -1 stands
 * for the base image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundImageScale : RawImage
{
    RectTransform myRect;
    public Texture2D baseImage;

    float imageRatio = 16f / 9f;
    int currentBGImage = -1;

    protected override void Start()
    {
        // Captured before any swap so that index -1 can restore it later.
        baseImage = texture as Texture2D;
        myRect = GetComponent<RectTransform>();
        base.Start();
    }

    void Update()
    {
        RectTransform parentRect = (RectTransform)transform.parent;

        // Compares the screen's aspect, not the parent's. On a 4:3 screen with a 1000x750 parent,
        // 1.33 < 1.78, so the size becomes 1333x750 and the image overflows sideways.
        if ((float)Screen.width / (float)Screen.height < imageRatio)
        {
            myRect.sizeDelta = new Vector2(parentRect.sizeDelta.y * imageRatio, parentRect.sizeDelta.y);
        }
        else
        {
            myRect.sizeDelta = new Vector2(parentRect.sizeDelta.x, parentRect.sizeDelta.x / imageRatio);
        }
    }

    void NextBGImage()
    {
        string folder = Application.dataPath + "/BackgroundImages";
        bool folderExists = FilesManager.DirectoryExists(folder);
        Debug.Log("Path exists: " + folderExists.ToString());
        if (!FilesManager.DirectoryExists(folder)) return;

        List<string> files = IEnumerableExtension.ToList(FilesManager.GetFiles(folder));
        Debug.Log("File count: " + files.Count.ToString());

        if (files.Count > 0)
        {
            // With three files the index runs -1, 0, 1, 2 and then wraps back to -1, the base
            // image. With no files the index stays where it is.
            currentBGImage++;
            if (currentBGImage >= files.Count)
            {
                currentBGImage = -1;
            }
        }

        ShowCurrentBGImage(files);
    }

    void PrevBGImage()
    {
        string folder = Application.dataPath + "/BackgroundImages";
        bool folderExists = FilesManager.DirectoryExists(folder);
        Debug.Log("Path exists: " + folderExists.ToString());
        if (!FilesManager.DirectoryExists(folder)) return;

        List<string> files = IEnumerableExtension.ToList(FilesManager.GetFiles(folder));
        Debug.Log("File count: " + files.Count.ToString());

        if (files.Count > 0)
        {
            currentBGImage--;
            // Going back from -1 reaches -2, which wraps to the last file, so three files give -1,
            // 2, 1, 0, -1.
            if (currentBGImage <= -2)
            {
                currentBGImage = files.Count - 1;
            }
        }

        ShowCurrentBGImage(files);
    }

    void ShowCurrentBGImage(List<string> files)
    {
        Debug.Log("Current BG image no.: " + currentBGImage.ToString());

        if (currentBGImage == -1)
        {
            Debug.Log("Setting image as base");
            texture = baseImage;
            return;
        }

        Debug.Log("Setting image as loaded texture");
        // LoadImage replaces the 4x4 placeholder size with the size of the decoded file.
        Texture2D loaded = new Texture2D(4, 4);
        loaded.LoadImage(System.IO.File.ReadAllBytes(files[currentBGImage]));
        texture = loaded;
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
    }
}
