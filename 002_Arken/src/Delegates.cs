/*
 * Declares the delegate types used for events and callbacks across the program: item, tile, note
 * and input notifications, registry value fetchers, and generic ActionEvent forms for one to three
 * arguments.
 */
using System.Collections.Generic;
using UnityEngine;
public delegate void ItemEvent(Item item);
public delegate void ItemTypeChanged(Item.ItemTypes type);
public delegate void TileTypeEvent(ArkenTile.TileType ttype);
public delegate void TileCategoryEvent(ArkenTileUpgrade.TileCategory tcategory);
public delegate void DirectionEvent(Vector2 val);
public delegate bool GoToGroupEvent(string name);
public delegate ArkenBaseMeta MetaEvent();
public delegate int IndexSwitchedEvent(int index);
public delegate void ItemSubItemEvent(MapPackTile item, MapPackTile subItem);
public delegate void NoteCategoryEvent(NoteCategory cat);
public delegate void NoteEvent(ArkenNote arkenNote);
public delegate void NoteHierarchyEvent(NoteHierarchyCategory cat);
public delegate void NoteDeceasedEvent(ArkenNote arkenNote, int deceased);
public delegate void NoteHealthChangedEvent(ArkenNote arkenNote, int health);
/// <summary>
/// These fetch delegates return a value; when several handlers are attached, invocation returns
/// only the last handler's result.
/// </summary>
public delegate int RegistryIntFetch();
public delegate string RegistryStringFetch();
public delegate bool RegistryBoolFetch();
public delegate float RegistryFloatFetch();
public delegate Vector3 RegistryVectorFetch();
public delegate void RegisterEvent();
public delegate void RegisterAreaEvent(List<ArkenTile> area);
public delegate bool RegistryBoolGet(ArkenTile tile);
/// <summary>
/// The optional parameter lets handlers be invoked with no argument, which passes default(T), such
/// as 0 for int or null for a class.
/// </summary>
public delegate void ActionEvent<T>(T val = default(T));
/// <summary>
/// The same name with a different number of type parameters declares a separate delegate type.
/// </summary>
public delegate void ActionEvent<T1, T2>(T1 val1, T2 val2);
public delegate void ActionEvent<T1, T2, T3>(T1 val1, T2 val2, T3 val3);
public delegate void RegisterMouseEvent(RaycastHit hit);
public delegate void ArkenWatermarkEvent(int id, Texture2D watermark);
public delegate void VoteEvent(bool free);
public delegate void VoteValueEvent(int val);
public delegate void ColorSelectionEvent(int pickerID, UnityEngine.Color color);
public delegate void InputTextSentEvent(int ID, string text);
public delegate void BeatmapTapEvent(float position, string message);
