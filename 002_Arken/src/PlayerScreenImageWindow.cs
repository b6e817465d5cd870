/*
 * Displays one still image, looping frame animation or video in a framed window on the player
 * screen, and sizes that window to fit the media. One of the three Initialize overloads picks the
 * mode. The image modes size the window through SetScale, which RefreshSize runs again after a
 * rotation. The video mode runs SetVideo, which waits for playback to start before it measures
 * anything. Update advances animation frames and matches the video volume to the UI volume on
 * every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;

public class PlayerScreenImageWindow : MonoBehaviour
{
    public RectTransform t;
    public RawImage img;
    public Image frame;
    public MediaPlayer myImgVideo;

    /// <summary>
    /// Frames that Update cycles through; only the list overload of Initialize sets this.
    /// </summary>
    List<DrasavoImage> animatedFrames;
    int _animatedFrameNo;
    bool _animated;
    bool _video;

    /// <summary>
    /// Time since the last frame change. It resets to zero on each change, so any time left over
    /// past the 1/30 s threshold is dropped.
    /// </summary>
    float _timeElapsed;

    public void Initialize(DrasavoImage image, Color frameColor)
    {
        img.texture = image.GetTexture(true);
        frame.color = frameColor;
        _animated = false;
        StartCoroutine(SetScale());
    }
    /// <summary>
    /// The list needs at least one frame, because frame 0 is shown at once and Update takes the
    /// index modulo the count.
    /// </summary>
    public void Initialize(List<DrasavoImage> animatedImage, Color frameColor)
    {
        _animated = true;
        animatedFrames = animatedImage;
        img.texture = animatedImage[0].GetTexture(true);
        frame.color = frameColor;
        StartCoroutine(SetScale());
    }

    /// <summary>
    /// Hides the RawImage and shows the MediaPlayer object instead; SetVideo sets the window size
    /// later, once the video reports its dimensions.
    /// </summary>
    public void Initialize(DrasavoVideo vid, Color frameColor)
    {
        _video = true;
        frame.color = frameColor;
        img.gameObject.SetActive(false);
        myImgVideo.gameObject.SetActive(true);

        StartCoroutine(SetVideo(vid));
    }

    void Update()
    {
        if (_animated)
        {
            _timeElapsed += Time.deltaTime;
            if (_timeElapsed >= 1f / 30f)
            {
                _timeElapsed = 0;
                // Wraps to frame 0 after the last frame; with 3 frames the index runs 0, 1, 2, 0.
                _animatedFrameNo = (_animatedFrameNo + 1) % animatedFrames.Count;
                img.texture = animatedFrames[_animatedFrameNo].GetTexture(true);
            }
        }

        if (_video)
        {
            // Control can be null before a video is opened, so the volume is set only once it
            // exists.
            if (myImgVideo.Control != null)
                myImgVideo.Control.SetVolume(UISoundManager.UIVolume);
        }
    }

    public void RefreshSize()
    {
        StartCoroutine(SetScale());
    }

    /// <summary>
    /// Does nothing without a texture; otherwise it measures one frame after the call that started
    /// it.
    /// </summary>
    IEnumerator SetScale()
    {
        if (img.texture == null)
            yield break;

        yield return null;
        float aspRatio = (float)img.texture.width / img.texture.height;


        // The limits swap when the window is turned by 90 or 270 degrees; an unrotated window
        // allows up to 2560 wide and 1440 tall.
        float maxX = t.eulerAngles.z % 180 == 0 ? 2560 : 1440;
        float maxY = t.eulerAngles.z % 180 == 0 ? 1440 : 2560;

        float minX = 1920;
        float minY = 1080;

        float scale = 1;

        // Landscape images scale by width, others by height, to land between the minimum and the
        // maximum. Example, unrotated 800x600: 800 clamps to 1920, scale 2.4, window 2020x1540
        // with the 100 px border.
        if (aspRatio > 1)
        {
            scale = Mathf.Clamp(img.texture.width, minX, maxX) / img.texture.width;
        }
        else
        {
            scale = Mathf.Clamp(img.texture.height, minY, maxY) / img.texture.height;
        }

        t.sizeDelta = new Vector2(img.texture.width * scale + 100, img.texture.height * scale + 100);
    }

    IEnumerator SetVideo(DrasavoVideo vid)
    {
        Debug.Log("Setting video");
        yield return null;

        vid.LoadVideo();
        myImgVideo.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, vid.VideoPath, true);

        // Each loop yields one frame at a time: first until buffering ends, then until playback
        // starts, then until a nonzero width appears, so the sizing below uses real dimensions.
        while (myImgVideo.Control.IsBuffering())
        {
            yield return null;
        }

        Debug.Log("Buffering complete");

        while (!myImgVideo.Control.IsPlaying())
        {
            yield return null;
        }
        Debug.Log("Playing complete");


        while (myImgVideo.Info.GetVideoWidth() == 0)
        {
            yield return null;
        }
        Debug.Log("Width acquired: " + myImgVideo.Info.GetVideoWidth());


        float aspRatio = (float)myImgVideo.Info.GetVideoWidth() / myImgVideo.Info.GetVideoHeight();

        // Fits the video between 400 px and half the parent's width, or 650 px tall for portrait
        // video. Example: 1920x1080 in a 1600 px parent clamps 1920 to 800, scale about 0.417,
        // window 808x458.
        float maxX = ((RectTransform)(transform.parent)).rect.width / 2f;
        float maxY = 650;

        float minX = 400;
        float minY = 400;

        float scale = 1;

        if (aspRatio > 1)
        {
            scale = Mathf.Clamp(myImgVideo.Info.GetVideoWidth(), minX, maxX) / myImgVideo.Info.GetVideoWidth();
        }
        else
        {
            scale = Mathf.Clamp(myImgVideo.Info.GetVideoHeight(), minY, maxY) / myImgVideo.Info.GetVideoHeight();
        }

        // Insets the video 6 px from each edge of the frame window.
        myImgVideo.GetComponent<RectTransform>().offsetMin = new Vector2(6, 6);
        myImgVideo.GetComponent<RectTransform>().offsetMax = new Vector2(-6, -6);
        t.sizeDelta = new Vector2(myImgVideo.Info.GetVideoWidth() * scale + 8, myImgVideo.Info.GetVideoHeight() * scale + 8);

        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
        // DeleteVideo runs only after playback has started and the window is sized.
        vid.DeleteVideo();
    }

}
