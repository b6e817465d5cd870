/*
 * Drives the map overlay on the player screen, or the game master's copy of it when isGMSplash is
 * set. It manages a splash image over the map and a filter image whose shader parameters select a
 * filter and its strength. OnEnable applies the current MapOptions values and subscribes to
 * hotkeys, option-change events and map load events; OnDisable removes the same handlers. The
 * splash picture comes from the current map or, failing that, the global overlay image, and its
 * visibility is recomputed when options change and around map loads. Fades run as coroutines, and
 * any new fade or opacity change stops the running one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerScreen : MonoBehaviour
{
    public DrasavoUIRawImage splashImage;
    public DrasavoUIRawImage filterImage;
    public bool isGMSplash;


    private void ProcessHotkey(string hotkey)
    {
        switch(hotkey)
        {
            case "Enable Player Map Overlay":
                MapOptions.SetPlayerScreenOverlayActive(true);
                break;
            case "Disable Player Map Overlay":
                MapOptions.SetPlayerScreenOverlayActive(false);
                break;
            case "Fade in Player Map Overlay":
                // Stopping running coroutines first keeps two fades from fighting over the alpha.
                StopAllCoroutines();
                StartCoroutine(FadeInPlayerScreen());
                break;
            case "Fade out Player Map Overlay":
                StopAllCoroutines();
                StartCoroutine(FadeOutPlayerScreen());
                break;
            case "Player Map Filter: None":
                MapOptions.SetPlayerMapFilter(0);
                break;
            case "Player Map Filter: Greyscale":
                MapOptions.SetPlayerMapFilter(1);
                break;
            case "Player Map Filter: Sepia":
                MapOptions.SetPlayerMapFilter(2);
                break;
            case "Player Map Filter: Underwater":
                MapOptions.SetPlayerMapFilter(3);
                break;
            case "Player Map Filter: Night Vision":
                MapOptions.SetPlayerMapFilter(4);
                break;
                
        }
    }

    private void OnEnable()
    {

        SetSplashImage();
        SetSplashImageActive(MapOptions.playerMapOverlayActive);

        SetImageFilter(MapOptions.playerMapFilter);
        SetImageFilterStrength(MapOptions.playerMapFilterStrength);

        InputManager.OnHotkeyPressed += ProcessHotkey;

        MapOptions.OnPlayerFilterEnabledChanged += SetImageFilterEnabled;
        MapOptions.OnPlayerFilterChanged += SetImageFilter;

        MapOptions.OnPlayerSplashActiveChanged += SetSplashImageActive;
        // The general and the GM-only visibility events both reuse SetSplashImageActive, which
        // reads the current options itself.
        MapOptions.OnPlayerSplashActiveForGMChanged += SetSplashImageActive;
        MapOptions.OnPlayerSplashChanged += SetSplashImage;
        MapOptions.OnPlayerSplashOpacityChanged += SetSplashImageOpacity;
        MapOptions.OnPlayerFilterStrengthChanged += SetImageFilterStrength;
        MapManagerUpgrade.OnMapPreLoad += MapPreLoad;
        MapManagerUpgrade.OnMapLoaded += MapLoaded;
    }

    private void OnDisable()
    {
        InputManager.OnHotkeyPressed -= ProcessHotkey;

        MapOptions.OnPlayerFilterEnabledChanged -= SetImageFilterEnabled;
        MapOptions.OnPlayerFilterChanged -= SetImageFilter;

        MapOptions.OnPlayerSplashActiveChanged -= SetSplashImageActive;
        MapOptions.OnPlayerSplashActiveForGMChanged -= SetSplashImageActive;
        MapOptions.OnPlayerSplashChanged -= SetSplashImage;
        MapOptions.OnPlayerSplashOpacityChanged -= SetSplashImageOpacity;
        MapOptions.OnPlayerFilterStrengthChanged -= SetImageFilterStrength;
        MapManagerUpgrade.OnMapPreLoad -= MapPreLoad;
        MapManagerUpgrade.OnMapLoaded -= MapLoaded;
    }

    /// <summary>
    /// Before a new map loads, the splash is refreshed for it. When the overlay is set to show
    /// during loading, it is shown whenever a texture exists, and on the GM copy only if the
    /// overlay is also visible for the GM. MapLoaded then reapplies the normal visibility rule.
    /// </summary>
    private void MapPreLoad(DrasavoMapUpgrade u)
    {
        SetSplashImage();

        if(MapOptions.playerMapOverlayVisibleWhenMapLoading)
        {
            if(isGMSplash)
            {
                if(MapOptions.playerMapOverlayVisibleForGM)
                {
                    splashImage.gameObject.SetActive(splashImage.texture != null);
                }
            }
            else
            {
                splashImage.gameObject.SetActive(splashImage.texture != null);
            }
        }
    }

    private void MapLoaded(DrasavoMapUpgrade u)
    {
        if (MapOptions.playerMapOverlayVisibleWhenMapLoading)
        {
            SetSplashImageActive(MapOptions.playerMapOverlayActive);
        }
    }

    /// <summary>
    /// Visibility is read from MapOptions. The GM copy shows when the overlay is visible for the GM
    /// and active, the player copy shows when the overlay is active, and either needs a texture
    /// loaded; every other case hides it.
    /// </summary>
    public void SetSplashImageActive(bool splashActive)
    {
        bool active = MapOptions.playerMapOverlayActive;

        if (isGMSplash && MapOptions.playerMapOverlayVisibleForGM) //GM is in control so we can show this image
        {
            splashImage.gameObject.SetActive(active && splashImage.texture != null);
        }
        else if (!isGMSplash && MapOptions.playerMapOverlayActive)
        {
            splashImage.gameObject.SetActive(active && splashImage.texture != null);
        }
        else
        {
            splashImage.gameObject.SetActive(false);
        }
    }

    private void SetSplashImage()
    {
        // Prefers the current map's own splash screen, falling back to the global overlay image
        // when no map is loaded or the map has none.
        if (MapManagerUpgrade.CurrentMap == null)
        {
            SetSplashImage(MapOptions.playerMapOverlayImg);
        }
        else
        {
            if (MapManagerUpgrade.CurrentMap.PlayerSplashScreen == null)
            {
                SetSplashImage(MapOptions.playerMapOverlayImg);
            }
            else
            {
                SetSplashImage(MapManagerUpgrade.CurrentMap.PlayerSplashScreen);
            }
        }
    }

    public void SetSplashImage(string imagePath)
    {
        // Made fully transparent first, so every early return below leaves any previous texture
        // invisible.
        splashImage.color = new Color(1, 1, 1, 0);

        if (string.IsNullOrEmpty(imagePath))
        {
            return;
        }

        // The file must exist under the data path. Its library entry is then looked up under the
        // same relative path with the .rwfile extension, and a missing entry, empty content or
        // missing first frame stops here.
        if (!FilesManager.FileExists(FilePathLocation.dataPath + imagePath))
        {
            return;
        }

        ContentItem c = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(imagePath.ReplaceExtension(".rwfile"));

        if (c == null)
        {
            return;
        }

        if (c.Content == null)
        {
            return;
        }

       
        if(c.As<DrasavoTileUpgrade>().FirstFrame == null)
        {
            return;
        }

        // The texture comes from the content's first frame. Visibility is decided next, and only
        // then is the configured overlay opacity applied.
        splashImage.texture = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(imagePath.ReplaceExtension(".rwfile")).As<DrasavoTileUpgrade>().FirstFrame.GetTexture(true, false);
        SetSplashImageActive(true);

        splashImage.color = new Color(1, 1, 1, MapOptions.playerMapOverlayOpacity);
    }

    public void SetSplashImageOpacity(float val)
    {
        splashImage.color = new Color(1, 1, 1, val);
        // Stops any running fade so it cannot overwrite the opacity just set.
        StopAllCoroutines();
    }

    IEnumerator FadeInPlayerScreen()
    {
        float startFade = splashImage.color.a;
        // i advances by frame time from 0 to 1, so the fade starts from the current alpha and
        // lasts about one second; for example, starting at alpha 0.4, the alpha is 0.7 half a
        // second in.
        for (float i = 0; i < 1; i += Time.deltaTime)
        {
            splashImage.color = new Color(1, 1, 1, Mathf.Lerp(startFade, 1, i));
            yield return null;
        }
    }

    IEnumerator FadeOutPlayerScreen()
    {
        float startFade = splashImage.color.a;
        // Same timing as the fade-in, heading to zero alpha instead.
        for (float i = 0; i < 1; i += Time.deltaTime)
        {
            splashImage.color = new Color(1, 1, 1, Mathf.Lerp(startFade, 0, i));
            yield return null;
        }
    }

    void SetImageFilterEnabled(bool val)
    {
        filterImage.gameObject.SetActive(val);
    }

    public void SetImageFilter(int value)
    {
        // Passes the index as a float to the filter material's _FilterMode property; the strength
        // below goes to _FilterStrength the same way.
        filterImage.material.SetFloat("_FilterMode", value);
    }

    public void SetImageFilterStrength(float value)
    {
        filterImage.material.SetFloat("_FilterStrength", value);
    }
}
