/*
 * Lets the user pick a colour from the screen and hands it to a callback. Initialize clears any
 * earlier session, sets the static flag, and one frame later subscribes to input and switches
 * placement mode after saving the previous modes. A left click reads the pixel under the cursor,
 * tears down through Cancel and then reports the colour. Cancel is the only teardown path, shared
 * by right click, the cancel input, a finished pick and OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColourEyedropper : MonoBehaviour
{
    public delegate void ColorEvent(Color color);
    private event ColorEvent OnColorSelected;

    private static bool eyedroppering;
    public static bool Eyedroppering { get { return eyedroppering; } }

    private MapOptions.ObjectPlacementType prevObjPlacement;
    private MapOptions.PlacementType prevPlacement;
    private bool initialized;
    public void Initialize(Action<Color> c)
    {
        OnColorSelected = new ColorEvent(c);

        // Cancel runs first so a repeated Initialize cannot leave earlier input handlers
        // subscribed.
        Cancel();

        eyedroppering = true;
        StartCoroutine(Setup());

        EverythingManager.OnUpdate += ManualUpdate;
    }

    private void ManualUpdate()
    {
        if (eyedroppering)
            CursorManager.SetCursor(CursorManager.CursorHovering.Eyedropper);
    }

    private IEnumerator Setup()
    {
        // Subscriptions wait a frame, so input raised in the frame Initialize is called is not
        // handled here.
        yield return null;
        InputManager.OnLeftClick += GetPixelColor;
        InputManager.OnRightClick += Cancel;
        InputManager.OnCancel += Cancel;


        prevObjPlacement = MapOptions.objectPlacementType;
        prevPlacement = MapOptions.placementType;

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Eyedropper, true);

        initialized = true;
    }


    void GetPixelColor()
    {
        Debug.Log("Get pixel colour");
        StartCoroutine(CalculatePixelColor());
    }

    private void Cancel()
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
        // initialized only becomes true at the end of Setup, so a Cancel before then skips
        // unsubscribing and restoring modes that were never saved.
        if (initialized)
        {
            InputManager.OnLeftClick -= GetPixelColor;
            InputManager.OnRightClick -= Cancel;
            InputManager.OnCancel -= Cancel;

            MapOptions.SetObjectPlacementType(prevObjPlacement, true);
            MapOptions.SetPlacementType(prevPlacement, false);

            initialized = false;
        }

        eyedroppering = false;
        EverythingManager.OnUpdate -= ManualUpdate;
    }

    IEnumerator CalculatePixelColor()
    {

        // Waiting for end of frame lets ReadPixels copy the fully rendered frame.
        yield return new WaitForEndOfFrame();

        var tex = GetScreenshot(false);

        // Mouse coordinates are truncated to whole pixels, e.g. (120.7, 48.2) reads texel (120,
        // 48).
        Color pixel = tex.GetPixel((int)Input.mousePosition.x, (int)Input.mousePosition.y);
        Cancel();
        yield return null;

        // The callback runs a frame after Cancel has restored the previous placement modes.
        OnColorSelected?.Invoke(pixel);
    }

    Texture2D GetScreenshot(bool argb32)
    {
        var rect = Camera.main.pixelRect;
        var tex = new Texture2D((int)rect.width, (int)rect.height, argb32 ? TextureFormat.ARGB32 : TextureFormat.RGB24, false);
        tex.ReadPixels(rect, 0, 0, false);
        tex.Apply(false);
        return tex;
    }

    private void OnDestroy()
    {
        Cancel();
    }



}
