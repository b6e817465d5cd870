/*
 * Holds the serializable World record and the UI and static state for choosing a world.
 * WorldManager restores the last selected world from config at start, and SelectWorld stores and
 * announces any later choice. WorldButton labels one world and raises its own selection event.
 * SelectedWorldPanel shows the chosen world's name, creator, image and description, and saves the
 * world file after each image or description edit.
 */
using UnityEngine;
using System.IO;
using System;
using UnityEngine.UI;

[Serializable]
public class World
{
    string _name, _pack, _creationDate, _creator;
    string _description;

    DrasavoImage _worldImg;

    public World(string name)
    {
        _name = name;
        _pack = "";
        // Formatted with the current culture's short date pattern and stored as text.
        _creationDate = DateTime.Now.ToShortDateString();
        _creator = AccountManager.currentUser;
    }

    /// <summary>
    /// The private setters have empty bodies, so values change only through the constructor and the
    /// Set methods.
    /// </summary>
    public string Name
    {
        get { return _name; }
        private set { }
    }

    public string CreationDate
    {
        get { return _creationDate; }
        private set { }
    }

    public string Creator
    {
        get { return _creator; }
        private set { }
    }

    public string Description
    {
        get { return _description; }
        private set { }
    }

    public void SetDescription(string description)
    {
        _description = description;
    }

    public DrasavoImage WorldImage
    {
        get { return _worldImg; }
    }

    public void SetWorldImg(DrasavoImage image)
    {
        _worldImg = image;
    }

    public override string ToString()
    {
        return _name;
    }
}

public class SelectedWorldPanel : MonoBehaviour
{
    ContentItem selectedWorld;

    public DrasavoText worldNameText;
    public DrasavoText creatorText;
    public RawImage worldImage;
    public DrasavoInputField worldDescriptionInput;

    public void Initialize(ContentItem world)
    {
        selectedWorld = world;
        // The item's content must be a World; otherwise w is null and the reads below throw.
        World w = selectedWorld.Content as World;

        worldNameText.Text = w.Name;
        creatorText.Text = LocalisationManager.Translation("By") + ": " + w.Creator;

        SetWorldImage();

        worldDescriptionInput.text = w.Description;

        UIUtilities.RefreshLayoutOneFrameDelay(this.GetComponent<RectTransform>());
    }

    public void SelectWorldImage()
    {
        FilesManager.SingleImageSelection(ConfirmWorldImage, "Select a world image");
    }

    /// <summary>
    /// Image picker callback; anything other than exactly one file is ignored.
    /// </summary>
    void ConfirmWorldImage(string[] files)
    {
        Debug.Log("Files selected: " + files.Length);
        if (files.Length != 1)
            return;

        DrasavoImage newImage = new DrasavoImage();
        Debug.Log("Class created");
        // LoadImage resizes the texture to the image's own dimensions, so the 10x10 starting size
        // does not last.
        Texture2D texture = new Texture2D(10, 10);
        Debug.Log("Image created");
        texture.LoadImage(File.ReadAllBytes(files[0]));
        Debug.Log("Image loaded! New image size: " + texture.width + " - " + texture.height);
        newImage.SetTexture(texture);
        // Stores both the live texture and a PNG encoding of it, and then the world file is saved
        // so the change persists.
        newImage.SetTexRAW(texture.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
        Debug.Log("Texture set: " + newImage.GetTexture(true).width + " - " + newImage.GetTexture(true).height);

        (selectedWorld.Content as World).SetWorldImg(newImage);
        Debug.Log("World image set! " + (selectedWorld.Content as World).WorldImage);
        SetWorldImage();

        FilesManager.SaveFile(selectedWorld);
    }

    void SetWorldImage()
    {
        Debug.Log("Setting world image in UI");
        World w = selectedWorld.Content as World;
        Debug.Log("World image: " + w.WorldImage);
        if (w.WorldImage != null)
        {
            Debug.Log("World image is not null");
            worldImage.texture = w.WorldImage.GetTexture(true);
            worldImage.color = Color.white;

            float imageScale = 1;
            // The height check runs second and keeps the smaller of the two scales, so a wide and
            // tall image stays within both limits.
            if (worldImage.texture.width > 1100)
            {
                imageScale = 1100f / w.WorldImage.GetTexture(true).width;
            }

            if (worldImage.texture.height > 650)
            {
                imageScale = Mathf.Min(imageScale, 650f / w.WorldImage.GetTexture(true).height);
            }

            // Scale starts at 1, so images are never enlarged. Example 2200x650: width gives 0.5,
            // height is within the limit, so the result is 1100x325.
            worldImage.rectTransform.sizeDelta = new Vector2(worldImage.mainTexture.width * imageScale, worldImage.mainTexture.height * imageScale);
            worldImage.gameObject.SetActive(true);
        }
        else
        {
            Debug.Log("World image is null");
            worldImage.texture = null;
            worldImage.gameObject.SetActive(false);
        }

        UIUtilities.RefreshLayoutOneFrameDelay(this.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Saves the whole world file on every call.
    /// </summary>
    public void DescriptionChanged(string newDesc)
    {
        (selectedWorld.Content as World).SetDescription(newDesc);
        FilesManager.SaveFile(selectedWorld);
    }

    public void SaveFile()
    {
        FilesManager.SaveFile(selectedWorld);
    }
}

public class WorldButton : MonoBehaviour
{
    ContentItem content;

    public ContentItemEvent OnWorldSelected;

    public void Initialize(ContentItem world)
    {
        content = world;

        // Adds the active marker when this world equals the current world, compared with ==.
        if (WorldManager.CurrentWorld != null)
            GetComponent<DrasavoTextImageButton>().Text = (world.Content as World).Name + (WorldManager.CurrentWorld == content ? " - ACTIVE WORLD" : "");
        else
            GetComponent<DrasavoTextImageButton>().Text = (world.Content as World).Name;
    }

    public ContentItem MyWorld
    {
        get { return content; }
    }

    public void Selected()
    {
        OnWorldSelected?.Invoke(content);
    }
}

public class WorldManager
{
    static ContentItem selectedWorld;

    public static event ContentItemEvent OnWorldSelected;

    /// <summary>
    /// Removes the LastSelectedWorld entry, then restores from LastWorldSelected, a path relative
    /// to the data path.
    /// </summary>
    public static void Initialize()
    {
        ConfigFileManager.DeleteVariable("LastSelectedWorld");

        string worldPath = ConfigFileManager.GetVariable("LastWorldSelected", "");
        if (!string.IsNullOrEmpty(worldPath)) 
        {
            // A path under the legacy worlds location is rewritten to the current worlds location
            // before loading.
            if ((FilePathLocation.dataPath + worldPath).Contains(FilePathLocation.ReturnLegacyWorldsPath("", "")))
            {
                worldPath = worldPath.Replace(FilePathLocation.ReturnLegacyWorldsPath("", ""), FilePathLocation.ReturnWorldsPath("", "")).Substring(FilePathLocation.dataPath.Length);
            }

            // Restoring goes through SelectWorld, so OnWorldSelected fires here for handlers
            // already subscribed.
            SelectWorld(new ContentItem(FilePathLocation.dataPath + worldPath, FilesManager.LoadFileRelativePath(worldPath), false));
            return;
        }

        selectedWorld = null;
    }

    public static ContentItem CurrentWorld
    {
        get { return selectedWorld; }
        private set { }
    }

    public static void SelectWorld(ContentItem world)
    {
        Debug.Log("Selecting world: " + world);
        // A null world, or one without content, is ignored and the previous selection is kept.
        if (world == null)
            return;

        if (world.Content == null)
            return;

        selectedWorld = world;

        // Saved so that Initialize can restore this choice at the next start.
        ConfigFileManager.SetConfigVariable("LastWorldSelected", world.FilePath);

        OnWorldSelected?.Invoke(world);
    }
}
