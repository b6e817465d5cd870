/*
 * Moves the map level through MapOptions, from the up and down buttons, a direct value or two
 * hotkey commands, and shows the current level. The label changes only when MapOptions raises
 * OnMapLevelChanged, and Start shows 0 before any change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapLevelPanel : MonoBehaviour
{
    int selectedLevel;

    public DrasavoText currentLevelText;

	void Awake()
    {
        MapOptions.OnMapLevelChanged += MapLevelSelected;
        InputManager.OnHotkeyPressed += ProcessCommand;
    }
    void OnDestroy()
    {
        MapOptions.OnMapLevelChanged -= MapLevelSelected;
        InputManager.OnHotkeyPressed -= ProcessCommand;
    }
    void ProcessCommand(string command)
    {
        // Other command strings are ignored, and these two must match the hotkey names exactly.
        switch (command)
        {
            case "Move up one level":
                MoveUpOneLevel();
                break;
            case "Move down one level":
                MoveDownOneLevel();
                break;
        }
    }
    void Start()
    {
        MapLevelSelected(0);
    }
    public void MoveUpOneLevel()
    {
        Debug.Log("Moving up one level!", gameObject);
        MapOptions.SetMapLevel(MapOptions.mapLevel + 1);
    }
    public void MoveDownOneLevel()
    {
        MapOptions.SetMapLevel(MapOptions.mapLevel - 1);
    }
    public void SetMapLevelDirectly(int level)
    {
        MapOptions.SetMapLevel(level);
    }
    void MapLevelSelected(int level)
    {
        currentLevelText.Text = level.ToString();
    }
}
