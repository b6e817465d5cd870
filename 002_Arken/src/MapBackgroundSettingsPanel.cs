/*
 * Edits the background colour and texture of the open map. OnEnable loads both into the controls
 * and subscribes to colour changes. Any colour change resets the texture dropdown to its first
 * option and applies that option. SetMapBackgroundAsDefault stores the current colour and texture
 * as the defaults for new maps.
 */
using UnityEngine;
using UnityEngine.Video;
public class MapBackgroundSettingsPanel : MonoBehaviour
{
    public ArkenColourSelector mapBGColourSelector;
    public ArkenDropdown mapBGTextureDropdown;
    private void OnEnable()
    {
        mapBGColourSelector.SetColour(MapOptions.backgroundColor);
        SetMapBGTextureDropdown();
        MapOptions.OnBGColorChanged += BackgroundColourChanged;
    }
    private void OnDisable()
    {
        MapOptions.OnBGColorChanged -= BackgroundColourChanged;
    }
    private void SetMapBGTextureDropdown()
    {
        // Options are matched by display text against the map's BackgroundTexture. When nothing
        // matches, the dropdown falls back to index 0.
        int value = 0;
        for (int i = 0; i < mapBGTextureDropdown.options.Count; i++)
        {
            if (mapBGTextureDropdown.options[i].text == MapManagerUpgrade.CurrentMap.BackgroundTexture)
            {
                value = i;
                break;
            }
        }
        mapBGTextureDropdown.value = value;
        mapBGTextureDropdown.RefreshShownValue();
    }
    public void SelectBackgroundColour()
    {
        // The third argument is a grey of 71/255 on each channel.
        mapBGColourSelector.SelectColour(MapOptions.SetBGColor, MapOptions.backgroundColor, new Color(71f / 255f, 71f / 255f, 71f / 255f));
    }
    private void BackgroundColourChanged(Color c)
    {
        mapBGTextureDropdown.value = 0;
        mapBGTextureDropdown.RefreshShownValue();
        SetMapBackgroundTexture(0);
    }
    public void SetMapBackgroundTexture(int val)
    {
        MapOptions.SetMapBGTexture(mapBGTextureDropdown.options[val].text);
    }
    public void SetMapBackgroundAsDefault()
    {
        ConfigFileManager.SetConfigVariable("NewMapDefaultMapBGColour", mapBGColourSelector.CurrentColor);
        ConfigFileManager.SetConfigVariable("NewMapDefaultMapTexture", mapBGTextureDropdown.options[mapBGTextureDropdown.value].text);
        PromptManager.TempPrompt("Default map background saved", 0f);
    }
}
