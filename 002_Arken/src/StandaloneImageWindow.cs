/*
 * Shows a tile's still image, looping animation or video thumbnail in a resizable window, with a
 * button that sends the item to the player screen. Initialize checks the item, picks the texture
 * and starts SetScale, which sizes the image and window to the texture. After that, window resizes
 * call SetNewImageScale to refit the image. Update cycles animation frames from the tile itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StandaloneImageWindow : MonoBehaviour
{
    public RawImage img;
    public DrasavoWindowUI window;
    public TextButton showToPlayersBtn;
    ContentItem myImg;

    int _animatedFrameNo;
    bool _animated;

    float _timeElapsed;

    public void Initialize(ContentItem item)
    {
        // A null item or null content closes the window with an alert instead of opening it.
        if (item == null)
        {
            PromptManager.AlertPrompt("Could not open this file. Contact the developers if this occurs regularly");
            Destroy(this.gameObject);
            return;
        }
        if (item.Content == null)
        {
            PromptManager.AlertPrompt("Could not open this file. Contact the developers if this occurs regularly");
            Destroy(this.gameObject);
            return;
        }

        myImg = item;

        // Removed again in OnDestroy, which also runs for the early Destroy below.
        window.OnWindowSizeChanged += SetNewImageScale;

        if (item.As<DrasavoTileUpgrade>().Content is DrasavoImage)
        {
            _animated = false;
            img.texture = item.As<DrasavoTileUpgrade>().ObjectContent.GetTexture(true);
        }
        else if (item.As<DrasavoTileUpgrade>().Content is List<DrasavoImage>)
        {
            img.texture = item.As<DrasavoTileUpgrade>().AnimationContent[0].GetTexture(true);
            _animated = true;
        }
        else if (item.As<DrasavoTileUpgrade>().Content is DrasavoVideo)
        {
            img.texture = item.As<DrasavoTileUpgrade>().Thumbnail.GetTexture(true);
        }

        // The button state is set once, when the window opens.
        showToPlayersBtn.interactable = DisplayManager.PlayerScreenActivated;

        if (!showToPlayersBtn.interactable)
        {
            showToPlayersBtn.gameObject.AddComponent<TooltipTextObject>().highlightText = "Player screen must be active to show content";
        }

        // Destroys the window if no texture was set above.
        if (img.texture == null)
        {
            PromptManager.TempPrompt("There is an issue with the selected media", 1.2f);
            Destroy(this.gameObject);
            return;
        }

        StartCoroutine(SetScale());
    }

    void Update()
    {
        if (_animated)
        {
            _timeElapsed += Time.deltaTime;
            if (_timeElapsed >= 1f / 30f)
            {
                _timeElapsed = 0;
                _animatedFrameNo = (_animatedFrameNo + 1) % myImg.As<DrasavoTileUpgrade>().AnimationContent.Count;
                img.texture = myImg.As<DrasavoTileUpgrade>().AnimationContent[_animatedFrameNo].GetTexture(true);
            }
        }
    }

    /// <summary>
    /// Here scale is a divisor: images within 1920x1080 keep their size, and larger ones shrink.
    /// Example 2000x1500: width gives about 1.04, but the height would still be 1440, so the second
    /// check uses 1500/1080 ≈ 1.39. That gives 1440x1080 and a 1640x1280 window.
    /// </summary>
    IEnumerator SetScale()
    {
        yield return null;
        float aspRatio = (float)img.texture.width / img.texture.height;
        float maxX = 1920;
        float maxY = 1080;

        float scale = 1;

        if(img.texture.width > maxX || img.texture.height > maxY)
        {
            if(aspRatio > 1)
            {
                scale = img.texture.width / maxX;
            }
            else
            {
                scale = img.texture.height / maxY;
            }
        }

        if(img.texture.height / scale > maxY)
        {
            scale = img.texture.height / maxY;
        }

        img.GetComponent<RectTransform>().sizeDelta = new Vector2(img.texture.width / scale, img.texture.height / scale);
        window.SetWindowSizeDirectly(new Vector2(img.texture.width / scale + 200, img.texture.height / scale + 200));
    }

    void SetNewImageScale()
    {
        Debug.Log("Setting new scale");

        // Fits the image inside the window minus 250 px per axis, scaling by whichever side is
        // tighter. Example: a 1250x850 window leaves 1000x600; a 1920x1080 image is wider than
        // that ratio, so 1000/1920 ≈ 0.52 gives 1000x562.5.
        float aspRatio = (float)img.texture.width / (float)img.texture.height;

        float menuX = window.GetComponent<RectTransform>().sizeDelta.x - 250;
        float menuY = window.GetComponent<RectTransform>().sizeDelta.y - 250;

        float scale = 1;

        if(aspRatio > menuX / menuY)
        {
            scale = menuX / img.texture.width;
        }
        else
        {
            scale = menuY / img.texture.height;
        }

        Debug.Log("Image scale: " + scale);

        img.GetComponent<RectTransform>().sizeDelta = new Vector2(img.texture.width * scale, img.texture.height * scale);
    }

    public void ShowContentToPlayers()
    {
        ShownContentManager.AddShowContent(myImg);
    }

    void OnDestroy()
    {
        window.OnWindowSizeChanged -= SetNewImageScale;
    }
}
