/*
 * Runs the new-map dialog. OnEnable fills the controls from saved defaults and subscribes to Enter
 * and to edits of the name field. The user then picks grid, colour, time, texture, shadow and
 * boundary settings. CreateMap checks the name before CreateMapConfirm builds a DrasavoMapUpgrade,
 * saves it with its meta file and loads it. SaveAsDefault and ResetDefaultSettings write the same
 * config keys that OnEnable reads, and the boundary preset chosen from a right-click menu becomes
 * a locked, blocking outline tile on the new map.
 */
using RuinerDefines;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NewMapPanel : MonoBehaviour
{
	public DrasavoInputField mapNameField;
	public DrasavoButton createMapBtn;
	public DrasavoButton noGridBtn;
	public DrasavoButton squareGridBtn;
	public DrasavoButton hexGridBtn;
	public DrasavoButton isoGridBtn;
	public DrasavoDropdown gridStyleDropdown;
	public DrasavoSlider gridOpacitySlider;
	public DrasavoColourSelector gridColorSelector;
	public DrasavoColourSelector mapBGColorSelector;
	public DrasavoSlider timeOfDaySlider;
	public DrasavoDropdown mapBGTextureDropdown;
	public DrasavoCheckbox useDropShadowsCheckbox;
	/// <summary>
	/// Grid choice: -1 means no grid, 1 hex and 2 iso; SetGridShapeButtons and SelectedGridType
	/// treat 0 and any other value as square.
	/// </summary>
	private int gridShape;
	private Color gridColor;
	private Color bgColor;
	/// <summary>
	/// Folder new maps are saved into; after OnEnable it always ends in "/" so file names can be
	/// appended directly.
	/// </summary>
	private string mapPath;
	/// <summary>
	/// Key into preDefinedSizes, or "None"; an empty value or one that is not a key gives the new
	/// map no boundary.
	/// </summary>
	private string currentPreDefinedOption = "None";
	public TextButton preDefinedMapSizeSelectionText;
	/// <summary>
	/// Width and height for each boundary preset, which SetPreDefinedBarrier halves, floors and
	/// scales into corners. The keys must exactly match the commands set in
	/// CreatePreDefinedSizeMenu, including names like "ANSI C Paper" whose menu labels are shorter.
	/// </summary>
	private Dictionary<string, Vector2> preDefinedSizes = new Dictionary<string, Vector2>()
	{
		{
			"32\" TV",
			new Vector2(28f, 16f)
		},
		{
			"40\" TV",
			new Vector2(35f, 20f)
		},
		{
			"43\" TV",
			new Vector2(38f, 22f)
		},
		{
			"50\" TV",
			new Vector2(44f, 25f)
		},
		{
			"55\" TV",
			new Vector2(48f, 27f)
		},
		{
			"60\" TV",
			new Vector2(53f, 30f)
		},
		{
			"65\" TV",
			new Vector2(57f, 32f)
		},
		{
			"70\" TV",
			new Vector2(61f, 34f)
		},
		{
			"75\" TV",
			new Vector2(66f, 37f)
		},
		{
			"80\" TV",
			new Vector2(70f, 40f)
		},
		{
			"85\" TV",
			new Vector2(75f, 42f)
		},
		{
			"A4 Paper",
			new Vector2(8f, 11f)
		},
		{
			"A3 Paper",
			new Vector2(11f, 16f)
		},
		{
			"A2 Paper",
			new Vector2(16f, 22f)
		},
		{
			"A1 Paper",
			new Vector2(22f, 31f)
		},
		{
			"A0 Paper",
			new Vector2(31f, 46f)
		},
		{
			"2A0 Paper",
			new Vector2(46f, 65f)
		},
		{
			"4A0 Paper",
			new Vector2(65f, 93f)
		},
		{
			"Letter Paper",
			new Vector2(8f, 10f)
		},
		{
			"Legal Paper",
			new Vector2(8f, 13f)
		},
		{
			"Ledger Paper",
			new Vector2(10f, 16f)
		},
		{
			"ANSI C Paper",
			new Vector2(16f, 21f)
		},
		{
			"ANSI D Paper",
			new Vector2(21f, 33f)
		},
		{
			"ANSI E Paper",
			new Vector2(33f, 34f)
		}
	};

	public void OnEnable()
	{
		mapPath = FilePathLocation.ReturnMapBasePath("", "");
		if (!mapPath.EndsWith("/"))
		{
			mapPath += "/";
		}
		// Each control reads its value from ConfigFileManager, with the second argument as the
		// fallback; these keys and fallbacks mirror the ones ResetDefaultSettings and
		// SaveAsDefault write.
		gridColor = ConfigFileManager.GetVariable("NewMapDefaultGridColour", Color.black);
		bgColor = ConfigFileManager.GetVariable("NewMapDefaultMapBGColour", (Color)new Color32(40, 40, 40, byte.MaxValue));
		gridColorSelector.SetColour(gridColor);
		mapBGColorSelector.SetColour(bgColor);
		gridOpacitySlider.value = 0.5f;
		gridShape = ConfigFileManager.GetVariable("NewMapDefaultGridShape", 0);
		SetGridShapeButtons();
		gridStyleDropdown.value = ConfigFileManager.GetVariable("NewMapDefaultGridMarking", 0);
		gridStyleDropdown.RefreshShownValue();
		gridOpacitySlider.value = ConfigFileManager.GetVariable("NewMapDefaultGridOpacity", 0.5f);
		timeOfDaySlider.value = ConfigFileManager.GetVariable("NewMapDefaultTimeOfDay", 12f);
		currentPreDefinedOption = ConfigFileManager.GetVariable("NewMapDefaultBarrierPreset", "None");
		// The texture default is stored as option text, matching SaveAsDefault, and
		// DropdownValueForString maps it back to a dropdown index.
		mapBGTextureDropdown.value = UIUtilities.DropdownValueForString(mapBGTextureDropdown, ConfigFileManager.GetVariable("NewMapDefaultMapTexture", "Grass1"));
		preDefinedMapSizeSelectionText.Text = currentPreDefinedOption;
		useDropShadowsCheckbox.isOn = ConfigFileManager.GetVariable("NewMapDefaultUseDropShadows", true);
		mapNameField.Select();
		// OnDisable removes both of these handlers, so a panel that is re-enabled does not handle
		// Enter or name edits twice.
		InputManager.OnEnter += EnterPressed;
		mapNameField.onValueChanged.AddListener(MapNameInputChanged);
	}

	/// <summary>
	/// Overwrites the saved defaults with built-in values, then runs OnDisable and OnEnable so the
	/// controls reload from them; OnDisable runs first so OnEnable does not add its handlers a
	/// second time.
	/// </summary>
	public void ResetDefaultSettings()
	{
		ConfigFileManager.SetConfigVariable("NewMapDefaultGridColour", Color.black);
		ConfigFileManager.SetConfigVariable("NewMapDefaultMapBGColour", (Color)new Color32(40, 40, 40, byte.MaxValue));
		ConfigFileManager.SetConfigVariable("NewMapDefaultGridShape", 0);
		ConfigFileManager.SetConfigVariable("NewMapDefaultGridMarking", 0);
		ConfigFileManager.SetConfigVariable("NewMapDefaultGridOpacity", 0.5f);
		ConfigFileManager.SetConfigVariable("NewMapDefaultTimeOfDay", 12f);
		ConfigFileManager.SetConfigVariable("NewMapDefaultBarrierPreset", "None");
		ConfigFileManager.SetConfigVariable("NewMapDefaultMapTexture", "Grass1");
		ConfigFileManager.SetConfigVariable("NewMapDefaultUseDropShadows", true);
		OnDisable();
		OnEnable();
	}

	private void SetGridShapeButtons()
	{
		noGridBtn.toggledOn = false;
		squareGridBtn.toggledOn = false;
		hexGridBtn.toggledOn = false;
		isoGridBtn.toggledOn = false;
		// Example: gridShape 0 or any unexpected value lights the square button, and -1 lights
		// only the no-grid button.
		switch (gridShape)
		{
		case -1:
			noGridBtn.toggledOn = true;
			break;
		default:
			squareGridBtn.toggledOn = true;
			break;
		case 1:
			hexGridBtn.toggledOn = true;
			break;
		case 2:
			isoGridBtn.toggledOn = true;
			break;
		}
		noGridBtn.RefreshButton();
		squareGridBtn.RefreshButton();
		hexGridBtn.RefreshButton();
		isoGridBtn.RefreshButton();
	}

	private void EnterPressed()
	{
		if (!TextBoxActive.isInTextbox)
		{
			CreateMap();
		}
	}

	/// <summary>
	/// Checks run in this order: empty name, the reserved name "new map" in any letter case, then
	/// an existing .rwmap with the same cleaned-up name. That last case asks the user and passes
	/// the answer to CreateMapConfirm; otherwise the map is created at once.
	/// </summary>
	public void CreateMap()
	{
		if (string.IsNullOrEmpty(mapNameField.text))
		{
			PromptManager.TempPrompt("You must enter a name for your map!", 1f);
		}
		else if (mapNameField.text.ToLower() == "new map")
		{
			PromptManager.TempPrompt("Your map can not be called 'New Map'", 1f);
		}
		else if (FilesManager.FileExists(mapPath + Utilities.AllowableFilenameString(mapNameField.text) + ".rwmap"))
		{
			PromptManager.YesNoPrompt("A map with the same name already exists at this location!\nWould you like to overwrite it?", CreateMapConfirm);
		}
		else
		{
			CreateMapConfirm(confirm: true);
		}
	}

	/// <summary>
	/// A false answer from the overwrite prompt changes nothing. The map keeps the raw typed name,
	/// while both files use the name passed through AllowableFilenameString, so the .rwmap and
	/// .rwmeta always share a base name.
	/// </summary>
	private void CreateMapConfirm(bool confirm)
	{
		if (!confirm)
		{
			return;
		}
		DrasavoMapUpgrade drasavoMapUpgrade = new DrasavoMapUpgrade(mapNameField.text);
		// The slider holds hours and the map takes a fraction of a day, so the default 12 becomes
		// 0.5.
		drasavoMapUpgrade.SetTimeOfDay(timeOfDaySlider.value / 24f);
		// With -1 the grid is turned off, though SelectedGridType still reports Square for it.
		drasavoMapUpgrade.SetGridEnabled(gridShape != -1);
		drasavoMapUpgrade.SetGridType(SelectedGridType);
		drasavoMapUpgrade.SetGridDisplay(SelectedGridDisplay);
		drasavoMapUpgrade.SetGridColour(gridColor);
		drasavoMapUpgrade.SetGridTransparency(gridOpacitySlider.value);
		drasavoMapUpgrade.SetBackgroundColour(bgColor);
		drasavoMapUpgrade.SetBackgroundTexture(mapBGTextureDropdown.options[mapBGTextureDropdown.value].text);
		drasavoMapUpgrade.DropShadowProperties.SetDropShadowEnabled(useDropShadowsCheckbox.isOn);
		// The boundary tile is added before the files are written, so it is saved with the map.
		SetPreDefinedBarrier(drasavoMapUpgrade);
		Debug.Log("No of tiles in map: " + drasavoMapUpgrade.AllTilesPlaced.Count);
		DrasavoMapMeta data = new DrasavoMapMeta(drasavoMapUpgrade, isAutosave: false);
		FilesManager.SaveFile(drasavoMapUpgrade, mapPath + Utilities.AllowableFilenameString(mapNameField.text) + ".rwmap");
		FilesManager.SaveFile(data, mapPath + Utilities.AllowableFilenameString(mapNameField.text) + ".rwmeta");
		// Where the open map's files were just overwritten, it is unloaded, so LoadMap opens the new
		// map in its place instead of taking it for the map already open.
		if (MapManagerUpgrade.CurrentMapMetaContent != null && MapManagerUpgrade.CurrentMapMetaContent.FullFilePath == mapPath + Utilities.AllowableFilenameString(mapNameField.text) + ".rwmeta")
		{
			MapManagerUpgrade.UnloadMap();
		}
		// The map opens through the library entry for the .rwmeta just saved; the name field is
		// then cleared so the next map starts blank.
		MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForFilepath(mapPath + Utilities.AllowableFilenameString(mapNameField.text) + ".rwmeta", false));
		CartographerContentSelectionMenu.RefreshDockState();
		CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingAssets);
		mapNameField.text = "";
	}

	private void MapNameInputChanged(string mapName)
	{
		// Keeps the create button disabled while the name is empty; CreateMap checks again, since
		// Enter reaches it directly.
		createMapBtn.interactable = !string.IsNullOrEmpty(mapName);
	}

	/// <summary>
	/// Only stores and shows the shape; it reaches a map when CreateMapConfirm runs.
	/// </summary>
	public void SetGridShape(int shape)
	{
		gridShape = shape;
		SetGridShapeButtons();
	}

	public void SelectGridColour()
	{
		// The selector hands the chosen colour to SetGridColour, which only updates the field used
		// at creation.
		gridColorSelector.SelectColour(SetGridColour, gridColor, gridColor);
	}

	private void SetGridColour(Color c)
	{
		gridColor = c;
	}

	public void SelectMapBGColour()
	{
		mapBGColorSelector.SelectColour(SetMapBGColor, bgColor, bgColor);
	}

	/// <summary>
	/// Choosing a background colour also moves the texture dropdown to its first option.
	/// </summary>
	private void SetMapBGColor(Color c)
	{
		bgColor = c;
		mapBGTextureDropdown.value = 0;
		mapBGTextureDropdown.RefreshShownValue();
	}

	/// <summary>
	/// Builds a locked, repeatable line tile that blocks light, movement, sound and vision, then
	/// either drops it or traces a closed rectangle from the chosen preset.
	/// </summary>
	private void SetPreDefinedBarrier(DrasavoMapUpgrade map)
	{
		DrasavoMapTileUpgradeBase barrier = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetRepeatable(true, 0.1f));
		barrier._brushType = MapOptions.PlacementType.Polygon;
		barrier._placementType = MapOptions.ObjectPlacementType.Line;
		barrier.TileInfo.SetLocked(true);
		barrier.TileInfo.Blocking._light = true;
		barrier.TileInfo.Blocking._movement = true;
		barrier.TileInfo.Blocking._sound = true;
		barrier.TileInfo.Blocking._vision = true;
		// An empty, "None" or unknown preset leaves barrier null, so no tile is added.
		if (string.IsNullOrEmpty(currentPreDefinedOption))
		{
			barrier = null;
		}
		else if (currentPreDefinedOption == "None")
		{
			barrier = null;
		}
		else
		{
			Vector2[] corners = new Vector2[4];
			if (!preDefinedSizes.ContainsKey(currentPreDefinedOption))
			{
				barrier = null;
			}
			else
			{
				// Each half-size is floored, so an odd size comes out one unit larger on the
				// negative side. Example for A4 Paper (8, 11): x gives -4 and 4, and y gives 5 and
				// floor(-5.5) = -6. The corners are (-4, 5), (4, 5), (-4, -6) and (4, -6), each
				// times 2.56.
				Vector2 size = preDefinedSizes[currentPreDefinedOption];
				corners[0] = new Vector2(Mathf.Floor((0f - size.x) / 2f), Mathf.Floor(size.y / 2f)) * 2.56f;
				corners[1] = new Vector2(Mathf.Floor(size.x / 2f), Mathf.Floor(size.y / 2f)) * 2.56f;
				corners[2] = new Vector2(Mathf.Floor((0f - size.x) / 2f), Mathf.Floor((0f - size.y) / 2f)) * 2.56f;
				// The points added next follow corners 0, 1, 3, 2 and then 0 again, so the line
				// goes round the edge and closes without crossing the rectangle diagonally.
				corners[3] = new Vector2(Mathf.Floor(size.x / 2f), Mathf.Floor((0f - size.y) / 2f)) * 2.56f;
				((DrasavoTilePresetRepeatable)barrier.TileInfo).AddPoint(new SVector2(corners[0]), 0);
				((DrasavoTilePresetRepeatable)barrier.TileInfo).AddPoint(new SVector2(corners[1]), 1);
				((DrasavoTilePresetRepeatable)barrier.TileInfo).AddPoint(new SVector2(corners[3]), 2);
				((DrasavoTilePresetRepeatable)barrier.TileInfo).AddPoint(new SVector2(corners[2]), 3);
				((DrasavoTilePresetRepeatable)barrier.TileInfo).AddPoint(new SVector2(corners[0]), 4);
			}
		}
		if (barrier != null)
		{
			map.AddTile(barrier);
		}
	}

	/// <summary>
	/// 1 gives Hex and 2 gives Iso; 0, -1 and any other value give Square.
	/// </summary>
	private MapOptions.GridType SelectedGridType
	{
		get
		{
			switch (gridShape)
			{
			default:
				return MapOptions.GridType.Square;
			case 1:
				return MapOptions.GridType.Hex;
			case 2:
				return MapOptions.GridType.Iso;
			case 0:
				return MapOptions.GridType.Square;
			}
		}
	}

	/// <summary>
	/// Dropdown index 1 gives Half, 2 gives Dot and 3 gives None; 0 and any other index give Full.
	/// </summary>
	private MapOptions.GridDisplay SelectedGridDisplay
	{
		get
		{
			switch (gridStyleDropdown.value)
			{
			default:
				return MapOptions.GridDisplay.Full;
			case 1:
				return MapOptions.GridDisplay.Half;
			case 2:
				return MapOptions.GridDisplay.Dot;
			case 3:
				return MapOptions.GridDisplay.None;
			case 0:
				return MapOptions.GridDisplay.Full;
			}
		}
	}

	/// <summary>
	/// Writes the current choices under the keys OnEnable reads; the texture is stored by option
	/// text so OnEnable can find it again.
	/// </summary>
	public void SaveAsDefault()
	{
		ConfigFileManager.SetConfigVariable("NewMapDefaultGridShape", gridShape);
		ConfigFileManager.SetConfigVariable("NewMapDefaultGridMarking", gridStyleDropdown.value);
		ConfigFileManager.SetConfigVariable("NewMapDefaultGridOpacity", gridOpacitySlider.value);
		ConfigFileManager.SetConfigVariable("NewMapDefaultGridColour", gridColor);
		ConfigFileManager.SetConfigVariable("NewMapDefaultMapBGColour", bgColor);
		ConfigFileManager.SetConfigVariable("NewMapDefaultTimeOfDay", timeOfDaySlider.value);
		ConfigFileManager.SetConfigVariable("NewMapDefaultBarrierPreset", currentPreDefinedOption);
		ConfigFileManager.SetConfigVariable("NewMapDefaultMapTexture", mapBGTextureDropdown.options[mapBGTextureDropdown.value].text);
		ConfigFileManager.SetConfigVariable("NewMapDefaultUseDropShadows", useDropShadowsCheckbox.isOn);
		PromptManager.TempPrompt("Default settings saved!", 0f);
	}

	private void OnDisable()
	{
		InputManager.OnEnter -= EnterPressed;
		mapNameField.onValueChanged.RemoveListener(MapNameInputChanged);
	}

	/// <summary>
	/// Removing the Enter handler again does no harm if OnDisable already removed it, because
	/// removing a delegate that is not subscribed leaves the event unchanged.
	/// </summary>
	private void OnDestroy()
	{
		InputManager.OnEnter -= EnterPressed;
	}

	/// <summary>
	/// ProcessMapSize listens to the shared RightClickButton2 event only while this menu is open;
	/// MenuClosed removes it so right-click menus elsewhere do not change the preset.
	/// </summary>
	public void ChangeDefaultMapBarrierSize()
	{
		CreatePreDefinedSizeMenu();
		RightClickButton2.OnButtonPressed += ProcessMapSize;
	}

	private void CreatePreDefinedSizeMenu()
	{
		// Entries given a null property have no command; every other command must be a
		// preDefinedSizes key or "None".
		RightClickMenu2 rightClickMenu = UIUtilities.RightClickMenu("Map boundary size");
		rightClickMenu.SetCustomButton("None", new RightClickProperty("None"));
		rightClickMenu.SetCustomButton("TV Sizes", null);
		rightClickMenu.SetCustomButton("TV Sizes|32\" TV", new RightClickProperty("32\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|40\" TV", new RightClickProperty("40\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|43\" TV", new RightClickProperty("43\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|50\" TV", new RightClickProperty("50\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|55\" TV", new RightClickProperty("55\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|60\" TV", new RightClickProperty("60\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|65\" TV", new RightClickProperty("65\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|70\" TV", new RightClickProperty("70\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|75\" TV", new RightClickProperty("75\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|80\" TV", new RightClickProperty("80\" TV"));
		rightClickMenu.SetCustomButton("TV Sizes|85\" TV", new RightClickProperty("85\" TV"));
		rightClickMenu.SetCustomButton("Imperial Paper", null);
		rightClickMenu.SetCustomButton("Imperial Paper|Letter Paper", new RightClickProperty("Letter Paper"));
		rightClickMenu.SetCustomButton("Imperial Paper|Legal Paper", new RightClickProperty("Legal Paper"));
		rightClickMenu.SetCustomButton("Imperial Paper|Ledger Paper", new RightClickProperty("Ledger Paper"));
		rightClickMenu.SetCustomButton("Imperial Paper|ANSI C", new RightClickProperty("ANSI C Paper"));
		rightClickMenu.SetCustomButton("Imperial Paper|ANSI D", new RightClickProperty("ANSI D Paper"));
		rightClickMenu.SetCustomButton("Imperial Paper|ANSI E", new RightClickProperty("ANSI E Paper"));
		rightClickMenu.SetCustomButton("Metric Paper", null);
		rightClickMenu.SetCustomButton("Metric Paper|A4 Paper", new RightClickProperty("A4 Paper"));
		rightClickMenu.SetCustomButton("Metric Paper|A3 Paper", new RightClickProperty("A3 Paper"));
		rightClickMenu.SetCustomButton("Metric Paper|A2 Paper", new RightClickProperty("A2 Paper"));
		rightClickMenu.SetCustomButton("Metric Paper|A1 Paper", new RightClickProperty("A1 Paper"));
		rightClickMenu.SetCustomButton("Metric Paper|A0 Paper", new RightClickProperty("A0 Paper"));
		rightClickMenu.SetCustomButton("Metric Paper|2A0 Paper", new RightClickProperty("2A0 Paper"));
		rightClickMenu.SetCustomButton("Metric Paper|4A0 Paper", new RightClickProperty("4A0 Paper"));
		rightClickMenu.OnMenuClosed += MenuClosed;
	}

	private void MenuClosed()
	{
		RightClickButton2.OnButtonPressed -= ProcessMapSize;
	}

	private void ProcessMapSize(RightClickProperty p)
	{
		// An empty command keeps the previous preset, but the label is refreshed either way.
		if (!string.IsNullOrEmpty(p.Command))
		{
			currentPreDefinedOption = p.Command;
		}
		preDefinedMapSizeSelectionText.Text = currentPreDefinedOption;
		Debug.Log("Pre-deined map size set: " + currentPreDefinedOption);
	}
}
