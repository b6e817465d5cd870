/*
 * Plays frame-by-frame animation for a placed map object whose tile is in the Animated category,
 * reading playback settings from the preset's Animation data. ReadyForNextFrame turns elapsed time
 * into a count of whole frame intervals, and NextFrame advances by that count and subtracts the
 * consumed time. The current frame is mirrored into the preset, and RefreshAnimation reloads state
 * whenever the preset raises OnAnimationValuesUpdated. Reaching the last frame can start a
 * randomized delay, stop a triggered one-shot play, or remove the object.
 */
using System;
using UnityEngine;

public class MapObjectAnimator : MonoBehaviour
{
    private DrasavoTilePresetBase myPreset;
    private DrasavoTileUpgrade myTile;
    private MapObjectUpgrade myObject;

    private float frameInterval;
    private float timeSinceLastFrame;

    private bool delayActive;
    private float delayTime;
    private float timeSinceLastPlay;

    private int currentImageFrame;
    private int noOfFrames;

    private bool animate;

    private Renderer myRenderer;
    private float frameRate;

    private bool markedForDeath;
    private bool loading;
    private int prevFrame;

    public void Initialize(DrasavoTilePresetBase preset)
    {
        myPreset = preset;
        myObject = GetComponent<MapObjectUpgrade>();
        myTile = LoadedTiles.GetTileForPreset(preset);

        // Tiles that are missing or not animated return before any subscription or registration,
        // leaving the fields at their defaults.
        if (myTile == null)
            return;

        if (myTile.Category != DrasavoTileUpgrade.TileCategory.Animated)
            return;

        if (MapPlacementOptions.playOnce)
            myPreset.Animation._playing = true;

        myPreset.Animation.OnAnimationValuesUpdated += RefreshAnimation;

        animate = myPreset.Animation._playing;
        noOfFrames = myTile.AnimationContent.Count;
        preset.Animation._noOfFrames = noOfFrames;
        currentImageFrame = 0;
        // The interval is seconds per frame, and a negative rate means reverse play, so its
        // absolute value is used. For example, -12 gives 1/12 ≈ 0.083 s.
        frameInterval = 1 / Mathf.Abs(preset.Animation._framesPerSecond);

        myRenderer = GetComponent<Renderer>();

        AnimationManager.RegisterAnimation(this);
        markedForDeath = false;

        SetFrame();

        // Only the length is stored here, and delayActive stays false, so the first play is not
        // delayed.
        if (myPreset.Animation._delay)
            delayTime = myPreset.Animation._delayTime;
    }

    public void TriggerAnimation(bool enable)
    {
        animate = enable;
    }

    public void RefreshAnimation()
    {
        animate = myPreset.Animation._playing;
        frameInterval = 1 / Mathf.Abs(myPreset.Animation._framesPerSecond);
        currentImageFrame = myPreset.Animation._currentFrame;

        SetVisibleState(true);
        SetFrame();
    }

    /// <summary>
    /// Reading this property accumulates Time.deltaTime, so each read changes state and it should
    /// be read once per frame.
    /// </summary>
    public int ReadyForNextFrame
    {
        get
        {
            // While a delay runs, only the delay clock advances. When it expires, the object is
            // shown again if the delay had hidden it.
            if (delayActive)
            {
                timeSinceLastPlay += Time.deltaTime;
                if (timeSinceLastPlay < delayTime)
                    return 0;
                else
                {
                    delayActive = false;
                    if (myPreset.Animation._deactivateOnDelay)
                        SetVisibleState(true);
                }
            }
            if (markedForDeath || !gameObject.activeSelf || !animate || !myObject.MyTile.TileIsVisible || myPreset.Animation._paused)
                return 0;
            timeSinceLastFrame += Time.deltaTime;
            // With an interval of 0.1 s and 0.25 s accumulated, this returns 2. NextFrame then
            // subtracts 0.2, leaving 0.05 toward the next frame.
            return Mathf.FloorToInt(timeSinceLastFrame / frameInterval);
        }
    }

    public void MarkForDeath()
    {
        markedForDeath = true;
    }

    public void NextFrame(int noOfFramesToAdvance)
    {
        try
        {
            if (markedForDeath || myPreset.Animation == null || myRenderer == null)
                return;

            // A prevFrame of -1 marks a finished one-shot play. Resetting it to the direction's
            // starting index keeps the next play's first advance from looking like a wrap.
            if (prevFrame != -1)
                prevFrame = currentImageFrame;
            else
                prevFrame = myPreset.Animation._framesPerSecond < 0 ? noOfFrames - 1 : 0;

            // Subtracting rather than zeroing carries the leftover time into the next interval.
            timeSinceLastFrame -= frameInterval * noOfFramesToAdvance;

            if (myPreset.Animation._framesPerSecond < 0) //reverse animation option
            {
                currentImageFrame -= noOfFramesToAdvance;
                // In reverse play with 5 frames, going from frame 1 back by 3 gives -2, which
                // wraps to 3.
                if (currentImageFrame < 0)
                    currentImageFrame += noOfFrames;

                // For a triggered play, a wrap means the sequence has finished, so the frame is
                // pinned to the last index, which sets off the end-of-play block below.
                if (myPreset.Animation._triggered && prevFrame < currentImageFrame)
                    currentImageFrame = noOfFrames - 1;
            }
            else
            {
                currentImageFrame = (currentImageFrame + noOfFramesToAdvance) % noOfFrames;

                // With 5 frames, going from frame 3 forward by 3 wraps to 1. Because 3 > 1, a
                // triggered play lands on frame 4 and ends.
                if (myPreset.Animation._triggered && prevFrame > currentImageFrame)
                    currentImageFrame = noOfFrames - 1;
            }

            myPreset.Animation._currentFrame = currentImageFrame;
            SetFrame();

            // End-of-cycle handling runs whenever the last index is shown, in either direction.
            if (currentImageFrame == noOfFrames - 1)
            {
                if (myPreset.Animation._delay)
                {
                    delayActive = true;
                    timeSinceLastPlay = 0;
                    // With a delay time of 4 and a variance of 0.25, the next delay is picked from
                    // 3 to 5 seconds.
                    delayTime = UnityEngine.Random.Range(myPreset.Animation._delayTime - myPreset.Animation._delayTime * myPreset.Animation._delayVariance
                        , myPreset.Animation._delayTime + myPreset.Animation._delayTime * myPreset.Animation._delayVariance);
                    myPreset.Animation.TriggerUpdate();

                    if (myPreset.Animation._deactivateOnDelay)
                        SetVisibleState(false);
                }
                if (myPreset.Animation._triggered)
                {
                    myPreset.Animation._playing = false;
                    // Setting prevFrame to -1 makes the next NextFrame reset prevFrame to the
                    // starting index for the current direction.
                    prevFrame = -1;
                    myPreset.Animation.TriggerUpdate();
                }
                if (myPreset.Animation._destroyAfterOnePlay)
                {
                    // The object is deactivated first, then the preset is told it was deleted and
                    // the object is condemned.
                    myObject.gameObject.SetActive(false);
                    myPreset.Deleted();
                    myObject.Condemn(false);
                }
            }
        }
        catch(Exception e)
        {
            Debug.Log("Animation error!");
            Debug.Log("Preset: " + myPreset);
            Debug.Log("Renderer: " + myRenderer);
            Debug.Log("Object: " + myObject);
            Debug.Log("My image: " + LoadedTiles.GetTileForPreset(myPreset));
            Debug.Log("My image content type: " + LoadedTiles.GetTileForPreset(myPreset).Content.GetType());
            Debug.Log("My gameobject: " + myObject.gameObject);
            throw e;
        }
    }

    private void SetVisibleState(bool val)
    {
        try
        {
            myRenderer.enabled = val;
            myObject.TempSetDropShadow(val);

            // Blocking objects also switch their collider and report the change to the map at
            // their position and radius, on the map level.
            if (myObject.MyTile.TileInfo.Blocking.BlocksAnything)
            {
                myObject.GetComponent<Collider2D>().enabled = val;
                MapManagerUpgrade.MapChanged(myPreset.Position.ToVector2(), UIUtilities.ObjectTrueRadius(myObject.gameObject), myPreset.MapLevel);
            }

            if(myPreset.HasLight)
            {
                if(myObject.GetComponentInChildren<ZippyLights2D>() != null)
                    myObject.GetComponentInChildren<ZippyLights2D>().SetHidden(!val);
            }
        }
        catch(Exception e)
        {
            Debug.Log("Set visible state crash!");
            Debug.Log("My renderer: " + myRenderer);
            Debug.Log("My object: " + myObject);
            Debug.Log("My tile info: " + myObject.MyTile.TileInfo);
            Debug.Log("My collider: " + myObject.GetComponent<Collider2D>());
            Debug.Log("My preset: " + myPreset);
            throw e;
        }

    }

    private void SetFrame()
    {
        // Only content that is a list of images is animated, and other content leaves the
        // displayed image unchanged.
        if (!(myTile.Content is System.Collections.Generic.List<DrasavoImage>))
            return;

        // The clamp keeps the index within the frame list even when a refreshed or wrapped value
        // falls outside it.
        currentImageFrame = Mathf.Clamp(currentImageFrame, 0, (myTile.AnimationContent.Count - 1));

        // Tileable presets set the "_TiledTex" material texture, sprites swap their sprite, line
        // renderers use the tiled texture, and other renderers use the plain texture.
        if (myPreset is DrasavoTilePresetTileable)
        {
            myRenderer.material.SetTexture("_TiledTex", myTile.AnimationContent[currentImageFrame].GetTiledTexture());
        }
        else
        if (myRenderer is SpriteRenderer)
        {
            ((SpriteRenderer)myRenderer).sprite = myTile.AnimationContent[currentImageFrame].GetTiledSprite();

            if (myPreset.HasDropShadow)
            {
                // The drop shadow is refreshed after each sprite swap so it follows the new
                // sprite.
                myObject.UpdateDropShadow();
            }
        }
        else
        if (myRenderer is LineRenderer)
        {
            myRenderer.material.mainTexture = myTile.AnimationContent[currentImageFrame].GetTiledTexture();
        }
        else
        {
            myRenderer.material.mainTexture = myTile.AnimationContent[currentImageFrame].GetTexture(true, false);
        }

        // This runs each time frame 1 is shown while animating, not only during the first cycle.
        if (currentImageFrame == 1 && animate)
        {
            myPreset.SetAnimationStarted();
        }
    }

    private void OnDestroy()
    {
        AnimationManager.RemoveAnimation(this);
        myPreset.Animation.OnAnimationValuesUpdated -= RefreshAnimation;
    }
}
