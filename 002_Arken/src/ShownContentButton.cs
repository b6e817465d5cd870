/*
 * Shows one entry in the list of content being shown to players and forwards its buttons and size
 * slider to ShownContentManager, which owns the matching window on the player screen. Initialize
 * fills in the label and thumbnail, and the other methods act on the manager's object for the same
 * ContentItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShownContentButton : MonoBehaviour
{
    public DrasavoText myText;
    public DrasavoSlider sizeSlider;

    public DrasavoUIRawImage contentImg;

    ContentItem myContent;

    public void Initialize(ContentItem content)
    {
        myContent = content;

        // For note media, the label adds the referenced content's name in italics inside brackets,
        // for example Map[<i>Forest</i>].
        string contentName = FilesManager.GetContentName(myContent.Content);
        string relativeContentPath = "";
        if (myContent.Content is DrasavoNoteFieldMedia)
        {
            relativeContentPath = FilesManager.GetContentName(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(myContent.As<DrasavoNoteFieldMedia>().RelativeContentPath));
        }

        // Starts at 1, the shown window's unscaled size.
        sizeSlider.value = 1;
        myText.Text = contentName + (string.IsNullOrEmpty(relativeContentPath) ? "" : string.Format("[<i>{0}</i>]", relativeContentPath));

        // If any step of reading the tile's thumbnail or first frame throws, the generic media
        // sprite is shown instead.
        try
        {
            if (content.As<DrasavoTileUpgrade>().Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                contentImg.texture = content.As<DrasavoTileUpgrade>().Thumbnail.GetLoadedTexture();
            }
            else
            {
                contentImg.texture = content.As<DrasavoTileUpgrade>().FirstFrame.GetTexture(true);
            }
        }
        catch 
        {
            contentImg.texture = TextureReference.instance.mediaFileSprite;
        }
    }

    public void Close()
    {
        ShownContentManager.StopShowingContent(myContent);
        UIUtilities.RefreshLayoutOneFrameDelay(this.transform.parent as RectTransform);
        Destroy(this.gameObject);
    }

    public void RotateContent()
    {
        // Turns the shown window 90 degrees and then recomputes its size, because SetScale swaps
        // its limits by rotation.
        ShownContentManager.GetShownContentObject(myContent).transform.Rotate(0, 0, 90);
        ShownContentManager.GetShownContentObject(myContent).GetComponent<PlayerScreenImageWindow>().RefreshSize();
    }

    public void MoveToTop()
    {
        // Brings the player-screen window to the front and moves this entry to the top of the
        // list, where new entries are also placed.
        ShownContentManager.GetShownContentObject(myContent).transform.SetAsLastSibling();
        this.transform.SetAsFirstSibling();
    }

    public void SetContentSize(float f)
    {
        ShownContentManager.SetContentSize(myContent, f);
    }
}
