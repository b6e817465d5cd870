/*
 * Installs a content pack by reading one binary pack file into a DrasavoPack, recreating its
 * install folder, writing a DrasavoPackMeta there, and writing each content list as binary files
 * in its own subfolder. UnpackPack runs the whole sequence and calls the Unpack helpers in a fixed
 * order, passing each the same meta and base path. Each helper stamps its items with the pack's
 * creator, writes them, and reports one step per item to the Launcher's load bar. UnpackPack
 * raises the load bar's maximum by the pack's content count before any item is written.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using System;

public class DrasavoLibrary : MonoBehaviour
{
    public static PackInfoManager packInfoManager;

    /// <summary>
    /// Returns the meta written for the pack, after first calling the Launcher's completion
    /// callbacks with it.
    /// </summary>
    public static DrasavoPackMeta UnpackPack(string packFile)
    {
        BinaryFormatter b = new BinaryFormatter();
        // ContentFileBinder is set as the formatter's binder, so it takes part in mapping the type
        // names stored in the pack file to types while it is read.
        b.Binder = new ContentFileBinder();
        FileStream f = new FileStream(packFile, FileMode.Open);
        f.Position = 0;

        try
        {
            DrasavoPack pack = (DrasavoPack)b.Deserialize(f);
			f.Close();
			f.Dispose();
			

			Debug.Log(pack.Name);
			// Any earlier install under the same user-and-name key is removed, so files from an
			// older import of this pack do not stay beside the new ones.
			if (Directory.Exists(InstallLocationManager.PackPath(pack.User + pack.Name)))
			{
				MHLab.PATCH.FileManager.DeleteDirectory(InstallLocationManager.PackPath(pack.User + pack.Name));
			}
				
			Directory.CreateDirectory(InstallLocationManager.PackPath(pack.User + pack.Name));
			
			Launcher.instance.loadBar.AddToMaxValue(pack.AllContentCount);
			Debug.Log("Path: " + InstallLocationManager.PackPath(pack.User + pack.Name));
			// The meta file's name is the pack name plus ".rwmeta", joined straight onto the pack
			// path string.
			f = new FileStream(InstallLocationManager.PackPath(pack.User + pack.Name)+pack.Name + ".rwmeta", FileMode.Create);
			f.Position = 0;

			DrasavoPackMeta meta = new DrasavoPackMeta(pack);
			b.Serialize(f, meta);
			
			f.Close();

			string packBasePath = InstallLocationManager.PackPath(pack.User + pack.Name);
			// Every helper gets the same meta, so every item written is stamped with the same
			// creator.
			DrasavoLibrary.UnpackSongs(meta, pack.AllSongs, packBasePath);
			DrasavoLibrary.UnpackAmbience(meta, pack.AllAmbient, packBasePath);
			DrasavoLibrary.UnpackSFX(meta, pack.AllSFX, packBasePath);
			DrasavoLibrary.UnpackTiles(meta, pack.AllDrasavoTiles, packBasePath);
			DrasavoLibrary.UnpackSoundscapePresets(meta, pack.AllSoundscapePresets, packBasePath);
			DrasavoLibrary.UnpackCartographerPresets(meta, pack.AllCartographerPresets, packBasePath);
			
			pack = null;
			Launcher.instance.OnLoadbarUpdate(1, "Unpacking complete!");
			Launcher.instance.OnPackImportComplete(meta);
			return meta;
        }
        catch (Exception e)
        {
            // The exception is logged and thrown again, so the caller sees the failure and the
            // completion callbacks are skipped.
            Debug.LogError(e.Message + ": " + e.InnerException + "\n" + e.StackTrace);
			throw e;
        }
    }

    public static void UnpackSongs(DrasavoPackMeta m, List<Song> songs, string packBasePath)
    {
        Debug.Log("Unpacking Songs");

		string path = packBasePath + "/Songs/";
		if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // Each song gives two files with the same base name: the serialized song (.rwfile) and a
        // DrasavoSongMeta (.rwmeta). FileMode.Create overwrites, so if two songs share a safe
        // name, the later one replaces the earlier.
        foreach (Song s in songs)
        {
            s.SetCreator(m.Creator);
			string sName = SafeName(s.Name);
			BinaryFormatter b = new BinaryFormatter();
            FileStream f = new FileStream(path + sName + ".rwfile", FileMode.Create);
            f.Position = 0;
            b.Serialize(f, s);
			f.Close();
			f.Dispose();

			DrasavoSongMeta meta = new DrasavoSongMeta(s, m.Creator);
			f = new FileStream(path + sName + ".rwmeta", FileMode.Create);
			f.Position = 0;
			b.Serialize(f, meta);
			f.Close();
            
            // Reports one step per item, to match the count added to the load bar's maximum in
            // UnpackPack.
            Launcher.instance.OnLoadbarUpdate(1, "Song: " + s.Name);
        }
    }

    public static void UnpackAmbience(DrasavoPackMeta m, List<AmbientEffect> effects, string packBasePath)
    {
        Debug.Log("Unpacking Ambience");

		string path = packBasePath + "/Ambience/";
		if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        foreach (AmbientEffect s in effects)
        {
            s.SetCreator(m.Creator);
			BinaryFormatter b = new BinaryFormatter();
            FileStream f = new FileStream(path + SafeName(s.Name) + ".rwfile", FileMode.Create);
            f.Position = 0;
            b.Serialize(f, s);
			f.Close();
			f.Dispose();

			DrasavoAmbientMeta meta = new DrasavoAmbientMeta(s, m.Creator);
			f = new FileStream(path + SafeName(s.Name) + ".rwmeta", FileMode.Create);
			f.Position = 0;
			b.Serialize(f, meta);
			f.Close();
            
            Launcher.instance.OnLoadbarUpdate(1, "Ambience: " + s.Name);
        }
    }
    
    public static void UnpackSFX(DrasavoPackMeta m, List<SoundEffect> effects, string packBasePath)
    {
        Debug.Log("Unpacking SFX");

		string path = packBasePath + "/SFX/";
		if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        foreach (SoundEffect s in effects)
        {
            s.SetCreator(m.Creator);
			// The same separator-to-dash swap that SafeName does, written out inline.
			string sName = s.Name.Replace('\\', '-');
			sName = sName.Replace('/', '-');
			BinaryFormatter b = new BinaryFormatter();
            FileStream f = new FileStream(path + sName + ".rwfile", FileMode.Create);
            f.Position = 0;
            b.Serialize(f, s);
			f.Close();
			f.Dispose();

			DrasavoSFXMeta meta = new DrasavoSFXMeta(s, m.Creator);
			f = new FileStream(path + sName + ".rwmeta", FileMode.Create);
			f.Position = 0;
			b.Serialize(f, meta);
			f.Close();
            
            Launcher.instance.OnLoadbarUpdate(1, "SFX: " + s.Name);
        }
    }

    public static void UnpackTiles(DrasavoPackMeta m, List<DrasavoTile> tiles, string packBasePath)
    {
        Debug.Log("Unpacking Tiles");
        string path = packBasePath + "/Tiles/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

		foreach (DrasavoTile s in tiles)
		{
			s.SetCreator(m.Creator);
			string sName = s.Name.Replace('/', '-');
			sName = sName.Replace('\\', '-');
			BinaryFormatter b = new BinaryFormatter();
			// The tile's type name is added to the file name, so two tiles with the same name but
			// different types get separate files.
			FileStream f = new FileStream(path + sName + Enum.GetName(typeof(DrasavoTile.TileType), s.Type) + ".rwfile", FileMode.Create);
			f.Position = 0;
			b.Serialize(f, s);
			f.Close();
			f.Dispose();
            
			DrasavoTileMeta meta = new DrasavoTileMeta(s);
			// The meta file name takes the type from meta.Type, while the .rwfile name takes it
			// from s.Type.
			f = new FileStream(path + sName + Enum.GetName(typeof(DrasavoTile.TileType), meta.Type) + ".rwmeta", FileMode.Create);
			f.Position = 0;
			b.Serialize(f, meta);
			f.Close();

			Launcher.instance.OnLoadbarUpdate(1, "Tile: " + s.Name);
		}
    }

    public static void UnpackSoundscapePresets(DrasavoPackMeta m, List<SoundscapePreset> presets, string packBasePath)
    {
        Debug.Log("Unpacking Sound Presets");

		string path = packBasePath + "/SPresets/";
		if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // Presets are written only as .rwfile, with no matching .rwmeta file.
        foreach (SoundscapePreset p in presets)
        {
            p.SetCreator(m.Creator);
            Debug.Log("Unpacking: " + p.Name);
			BinaryFormatter b = new BinaryFormatter();
            FileStream f = new FileStream(path + SafeName(p.Name) + ".rwfile", FileMode.Create);
            f.Position = 0;
            b.Serialize(f, p);
			f.Close();
			f.Dispose();

			Launcher.instance.OnLoadbarUpdate(1, "SFX Preset: " + p.Name);
		}
    }

	public static void UnpackCartographerPresets(DrasavoPackMeta m, List<CartographerPreset> presets, string packBasePath)
	{
		Debug.Log("Unpacking Tile Presets");

		string path = packBasePath + "/CPresets/";
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}

		foreach (CartographerPreset p in presets)
		{
			p.SetCreator(m.Creator);
            // Forward slashes in the name are replaced in the preset itself, so the serialized
            // preset carries the changed name; backslashes are replaced only in the file name
            // below.
            p.SetName(p.Name.Replace('/', '-'));
			BinaryFormatter b = new BinaryFormatter();
			// The file name puts the category first, so presets with the same name in different
			// categories do not overwrite each other.
			FileStream f = new FileStream(path + SafeName(p.Category+"-"+p.Name) + ".rwfile", FileMode.Create);
			f.Position = 0;
			b.Serialize(f, p);
			f.Close();
			f.Dispose();

			Launcher.instance.OnLoadbarUpdate(1, "Cartographer Preser: " + p.Name);
		}
	}

	/// <summary>
	/// Replaces both path separators with dashes, so a name cannot add folders to the output path;
	/// for example "Drums/Loop\1" becomes "Drums-Loop-1".
	/// </summary>
	private static string SafeName(string name)
	{
		return name.Replace('/', '-').Replace('\\', '-');
	}
}
