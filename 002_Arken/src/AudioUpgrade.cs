/*
 * Migrates legacy Songs, Ambience and SFX audio into each pack's Audio folder on a background
 * thread, then rebuilds legacy soundscape presets as playlists, ambience presets and SFX palettes.
 * UpgradeAudio checks for legacy content, opens the load bar and starts PerformUpgrade.
 * PerformUpgrade first deletes the old Audio folders, then copies and converts files, and finally
 * closes the bar and shows an alert through ThreadDispatcher. All state sits in static fields
 * shared between the main thread and the worker thread. Cancelling only sets endThread, which the
 * worker checks between folders and files, so the current file operation always finishes before
 * the upgrade stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

public class AudioUpgrade : MonoBehaviour
{
    /// <summary>
    /// Holds the packs to process; UpgradeAudio fills it with one entry whose creator and name are
    /// both empty.
    /// </summary>
    private static List<DrasavoPackMeta> packs;
    private static LoadBarPrompt loadbar;
    private static Thread upgradeThread;
    /// <summary>
    /// Set by ThreadAbort and read by the worker at each step boundary.
    /// </summary>
    private static bool endThread;

    public static void UpgradeAudio()
    {
        // The upgrade proceeds if any of the three legacy folders exists under the base pack path,
        // or if the user is an admin, in which case the folder check is bypassed.
        if (!(FilesManager.DirectoryExists(FilePathLocation.ReturnPackPath("", "") + "Songs") ||
              FilesManager.DirectoryExists(FilePathLocation.ReturnPackPath("", "") + "Ambience") ||
              FilesManager.DirectoryExists(FilePathLocation.ReturnPackPath("", "") + "SFX") ||
              AccountManager.AdminUser))
        {
            PromptManager.TempPrompt("No legacy audio detected!", 1);
            return;
        }

        // The static flag survives between runs, so without this reset a cancelled earlier run
        // would make this one stop at once.
        endThread = false;

        packs = new List<DrasavoPackMeta>();
        packs.Add(new DrasavoPackMeta("", ""));
        // The bar starts with packs.Count + 2 as its maximum, which is 3 for the single pack.
        // UpgradeContent later raises the maximum by the number of legacy .rwmeta files it finds.
        loadbar = PromptManager.LoadbarPrompt("Upgrading audio files", packs.Count + 2);

        // UpgradeAudio returns straight away; all file work happens on this thread.
        upgradeThread = new Thread(PerformUpgrade);
        upgradeThread.Start();

        // The handler removes itself when it fires, and PerformUpgrade also removes it when the
        // work ends.
        InputManager.OnCancel += ThreadAbort;
    }

    private static void PerformUpgrade()
    {
        // Deleting before copying means the Audio folder is rebuilt only from legacy files.
        DeleteContent();
        UpgradeContent();

        // These steps run even after a cancel, because the two calls above just return early, so
        // the completion alert still appears.
        loadbar.SetPercentage(1);
        // The load bar may already have been aborted by a cancel, hence the null checks before
        // closing it on the main thread.
        ThreadDispatcher.AddTask(() =>
        {
            if (loadbar != null && loadbar.gameObject != null) loadbar.Abort();
            loadbar = null;
            PromptManager.AlertPrompt("Audio upgrade complete!");
        });
        
        InputManager.OnCancel -= ThreadAbort;
    }

    /// <summary>
    /// The worker thread is not stopped here. The flag makes it return at its next check, and the
    /// bar is closed immediately.
    /// </summary>
    private static void ThreadAbort()
    {
        endThread = true;
        if (loadbar.gameObject != null) loadbar.Abort();
        InputManager.OnCancel -= ThreadAbort;
    }

    private static void DeleteContent()
    {
        if (endThread) return;

        foreach (DrasavoPackMeta meta in packs)
        {
            // Each loop iteration captures its own meta, so every queued status text names the
            // right pack.
            ThreadDispatcher.AddTask(() => { loadbar.SetStatusText("Removing old assets: " + meta.Name); });
            loadbar.AddCurrentValue(1);
            // Only the pack's Audio/ folder is removed, which is the destination of the later
            // copies.
            if (FilesManager.DirectoryExists(FilePathLocation.ReturnPackPath(meta.Creator, meta.Name) + "Audio/"))
                FilePathLocation.RecursiveDelete(FilePathLocation.ReturnPackPath(meta.Creator, meta.Name) + "Audio/");
            if (endThread) return;
        }

        ThreadDispatcher.AddTask(() => { loadbar.SetStatusText("All content deleted"); });
    }

    private static void UpgradeContent()
    {
        if (endThread) return;

        // Counts the legacy .rwmeta files to stretch the bar; for example 10 songs, 4 ambience and
        // 6 SFX files add 20 to the maximum.
        int totalFilesToTransfer = 0;
        foreach (DrasavoPackMeta meta in packs)
        {
            totalFilesToTransfer += FilesManager.NoOfFilesInFolders(FilePathLocation.ReturnSongPath(meta.Creator, meta.Name), ".rwmeta");
            totalFilesToTransfer += FilesManager.NoOfFilesInFolders(FilePathLocation.ReturnAmbientPath(meta.Creator, meta.Name), ".rwmeta");
            totalFilesToTransfer += FilesManager.NoOfFilesInFolders(FilePathLocation.ReturnSFXPath(meta.Creator, meta.Name), ".rwmeta");
        }
        loadbar.AddToMaxValue(totalFilesToTransfer);
        
        foreach (DrasavoPackMeta meta in packs)
        {
            if (endThread) return;
            ThreadDispatcher.AddTask(() => { loadbar.SetStatusText(meta + ":\nCopying song files"); });
            FilePathLocation.RecursiveCopy(FilePathLocation.ReturnSongPath(meta.Creator, meta.Name),
                FilePathLocation.ReturnNewSongPath(meta.Creator, meta.Name),
                FilePathLocation.ReturnSongPath(meta.Creator, meta.Name));
            loadbar.AddCurrentValue(1);

            ThreadDispatcher.AddTask(() => { loadbar.SetStatusText(meta + ":\nCopying SFX files"); });
            FilePathLocation.RecursiveCopy(FilePathLocation.ReturnSFXPath(meta.Creator, meta.Name),
                FilePathLocation.ReturnNewSFXPath(meta.Creator, meta.Name),
                FilePathLocation.ReturnSFXPath(meta.Creator, meta.Name));
            loadbar.AddCurrentValue(1);

            ThreadDispatcher.AddTask(() => { loadbar.SetStatusText(meta + ":\nCopying Ambience files"); });
            // Ambience files land in an Ambience/ subfolder of the new SFX location, merging them
            // into SFX.
            FilePathLocation.RecursiveCopy(FilePathLocation.ReturnAmbientPath(meta.Creator, meta.Name),
                FilePathLocation.ReturnNewSFXPath(meta.Creator, meta.Name) + "Ambience/",
                FilePathLocation.ReturnAmbientPath(meta.Creator, meta.Name));
            loadbar.AddCurrentValue(1);

            ThreadDispatcher.AddTask(() => { loadbar.SetStatusText(meta + ":\nConverting Ambience to SFX"); });
            // Converts ambient metadata in that copied folder into SFX metadata in place; this
            // step does not advance the bar per file.
            RecursiveAmbienceUpdate(FilePathLocation.ReturnNewSFXPath(meta.Creator, meta.Name) + "Ambience");
            loadbar.AddCurrentValue(1);


            ThreadDispatcher.AddTask(() => { loadbar.SetStatusText(meta + ":\nUpgrading Song files"); });
            // Unlike the ambience pass, these conversions advance the bar once for each .rwfile
            // found.
            RecursiveAudioUpdate(FilePathLocation.ReturnPackPath(meta.Creator, meta.Name) + "Audio/Songs");

            ThreadDispatcher.AddTask(() => { loadbar.SetStatusText(meta + ":\nUpgrading SFX files"); });
            RecursiveAudioUpdate(FilePathLocation.ReturnPackPath(meta.Creator, meta.Name) + "Audio/SFX");

            if (endThread) return;
        }

        // Presets saved as .rwfile are handled in this loop; .rwpreset files are handled by
        // UpgradeLegacySoundscapes, which is reached only when this folder exists.
        if (Directory.Exists(FilePathLocation.dataPath + "MyAssets/SPresets"))
        {
            string[] soundscapePresetPaths =
                Directory.GetFiles(FilePathLocation.dataPath + "MyAssets/SPresets", "*.rwfile");
            foreach (string presetPath in soundscapePresetPaths)
            {
                Debug.Log("Upgrading legacy Soundsacpe: " + presetPath);
                SoundscapePreset ssPreset = FilesManager.LoadFile(presetPath) as SoundscapePreset;
                // Only presets missing a pack or a creator are migrated; all others are left as
                // they are.
                if (String.IsNullOrEmpty(ssPreset.Pack) || String.IsNullOrEmpty(ssPreset.Creator))
                {
                    // Each dash in the name becomes a folder level, and the last section becomes
                    // the new name. For example, if AllowableFilenameString leaves it unchanged,
                    // "Tavern-Night" gives "Legacy/Tavern/Night" and the name "Night".
                    string legacyPath = "Legacy/" + Utilities.AllowableFilenameString(ssPreset.Name).Replace('-', '/');
                    string[] nameSections = ssPreset.Name.Split('-');
                    string presetName = nameSections[nameSections.Length - 1];

                    if (ssPreset.Songs.Count > 0)
                    {
                        DrasavoPlaylist playlist = new DrasavoPlaylist(presetName, "", "");
                        foreach (PresetSong songPreset in ssPreset.Songs)
                        {
                            // The song's new location is rebuilt from the preset's creator, pack
                            // and name; if no file exists there, the song is skipped without any
                            // message.
                            string correctSongPath = FilePathLocation.ReturnNewSongPath(songPreset.Creator,
                                                         songPreset.Pack) + Utilities.AllowableFilenameString(songPreset.Name) + ".rwmeta";
                            if (FilesManager.FileExists(correctSongPath))
                            {
                                ContentItem songItem = new ContentItem(correctSongPath,
                                                                       FilesManager.LoadFile(correctSongPath));
                                // The new track info starts each of its track names at volume 1.
                                // Preset volumes then override these, but SetTrackVolume ignores
                                // names the song no longer has.
                                MusicTrackInfo migratedTrackInfo = new MusicTrackInfo(songItem.Content as DrasavoAudioMeta, songItem.FilePath);
                                foreach (string trackName in songPreset.TrackVolumes.Keys)
                                {
                                    migratedTrackInfo.SetTrackVolume(trackName, songPreset.TrackVolumes[trackName]);
                                }
                                // The content passed in is a MusicTrackInfo, so AddSong stores it
                                // as it is and keeps the preset volumes instead of resetting them
                                // to 0.8.
                                playlist.AddSong(new ContentItem(correctSongPath, migratedTrackInfo, false));
                            }
                        }

                        // The playlist is saved even if none of its songs were found, as long as
                        // the preset listed at least one.
                        FilesManager.SaveFile(playlist, FilePathLocation.ReturnPlaylistBasePath("", "") + legacyPath + ".rwpl");
                    }

                    if (ssPreset.Ambience.Count > 0)
                    {
                        AmbiencePreset ambiencePreset = new AmbiencePreset(presetName);
                        foreach (PresetAmbience ambiencePresetItem in ssPreset.Ambience)
                        {
                            string ambiencePath = FilePathLocation.ReturnNewSFXPath(ambiencePresetItem.Creator,
                                                      ambiencePresetItem.Pack) +
                                                  Utilities.AllowableFilenameString(ambiencePresetItem.Name) +
                                                  ".rwmeta";

                            if (FilesManager.FileExists(ambiencePath))
                            {
                                AmbienceTrack ambienceTrack =
                                    new AmbienceTrack(FilesManager.LoadFile(ambiencePath) as DrasavoAudioMeta);
                                // Each ambience track plays once, with its timing read in seconds,
                                // and takes its volume and panning from the preset item.
                                ambienceTrack.SetTimeUnit(UnitConversion.TimeUnit.second);
                                ambienceTrack.SetTiming(ambiencePresetItem.Timing);
                                ambienceTrack.SetNoOfTimes(1);
                                ambienceTrack.SetOptionValue("Volume", ambiencePresetItem.Volume);
                                ambienceTrack.SetOptionValue("Panning", ambiencePresetItem.Panning);
                                ambiencePreset.AddTrack(new ContentItem(ambiencePath, ambienceTrack, false));
                            }
                        }

                        FilesManager.SaveFile(ambiencePreset,
                            FilePathLocation.ReturnAmbiencePresetBasePath("", "") + legacyPath + ".rwamb");
                    }

                    if (ssPreset.SFX.Count > 0)
                    {
                        SFXPalette sfxPalette = new SFXPalette(presetName);
                        foreach (PresetSFX sfx in ssPreset.SFX)
                        {
                            string sfxPath = FilePathLocation.ReturnNewSFXPath(sfx.Creator, sfx.Pack) +
                                             Utilities.AllowableFilenameString(sfx.Name) +
                                             ".rwmeta";
                            if (FilesManager.FileExists(sfxPath))
                            {
                                // SFX entries are added as loaded from disk, with no per-track
                                // settings.
                                sfxPalette.AddTrack(
                                    new ContentItem(sfxPath, FilesManager.LoadFile(sfxPath), false));
                            }
                        }

                        FilesManager.SaveFile(sfxPalette,
                            FilePathLocation.ReturnSFXPaletteBasePath("", "") + legacyPath + ".rwsfx");
                    }
                }
            }

            // The .rwpreset pass runs after the .rwfile pass and inside the same folder check, so
            // the config flag it sets stays unset when there is no SPresets folder.
            UpgradeLegacySoundscapes();
        }
    }
    
    /// <summary>
    /// Works depth first, handling subfolders before the folder's own files, and loads every file
    /// whatever its extension. Only ambient metadata and ambient effects are rewritten, each to its
    /// SFX form under the same path; all other files are left unchanged.
    /// </summary>
    private static void RecursiveAmbienceUpdate(string path)
    {
        if (endThread) return;
        string[] dirs = Directory.GetDirectories(path);
        foreach (string dir in dirs)
        {
            RecursiveAmbienceUpdate(dir);
        }

        string[] files = Directory.GetFiles(path);
        foreach (string file in files)
        {
            if (endThread) return;
            object obj = FilesManager.LoadFile(file, false);
            if (obj is DrasavoAmbientMeta)
            {
                // The old file is deleted first so that the converted object can be saved under
                // the same path.
                File.Delete(file);
                FilesManager.SaveFile(new DrasavoSFXMeta(obj as DrasavoAmbientMeta), file);
            }
            else if (obj is AmbientEffect)
            {
                File.Delete(file);
                FilesManager.SaveFile(new SoundEffect(obj as AmbientEffect), file);
            }
        }
    }

    /// <summary>
    /// Handles only .rwfile files, depth first. Songs and sound effects become DrasavoAudio with a
    /// fresh metadata file saved alongside, while other types are logged and skipped. Every file
    /// processed advances the bar by one, whether or not it was converted.
    /// </summary>
    private static void RecursiveAudioUpdate(string path)
    {
        if (endThread) return;
        string[] dirs = Directory.GetDirectories(path);
        foreach (string dir in dirs)
        {
            RecursiveAudioUpdate(dir);
        }

        string[] files = Directory.GetFiles(path, "*.rwfile");
        foreach (string file in files)
        {
            if (endThread) return;
            object obj = FilesManager.LoadFile(file, false);
            DrasavoAudio audio;
            Debug.Log("Processing file: " + file);
            if (obj is Song)
            {
                audio = new DrasavoAudio(obj as Song);
            }
            else if (obj is SoundEffect)
            {
                audio = new DrasavoAudio(obj as SoundEffect);
            }
            else
            {
                audio = null;
                Debug.Log("Audio is wrong format!  " + obj.GetType());
            }

            if (audio != null)
            {
                Debug.Log("Audio is not null! Saving: " + audio + " -- " + file);
                // The old audio file and any old metadata file are deleted, then the new metadata
                // is saved under the audio path with its extension replaced by .rwmeta, and the
                // converted audio is saved back to the original path.
                FilesManager.DeleteFile(file, false);
                DrasavoAudioMeta audioMeta = new DrasavoAudioMeta(audio);
                FilesManager.DeleteFile(Utilities.ReplaceExtension(file, ".rwmeta"), false);
                FilesManager.SaveFile(audioMeta, Utilities.ReplaceExtension(file, ".rwmeta"));
                FilesManager.SaveFile(audio, file);
            }
            loadbar.AddCurrentValue(1);
        }
    }
    
    /// <summary>
    /// Repeats the .rwfile preset migration for .rwpreset files, but only adds a song if its loaded
    /// content is DrasavoAudioMeta. It does not check endThread, so once started it always runs to
    /// the end.
    /// </summary>
    private static void UpgradeLegacySoundscapes()
    {
        string[] soundscapePresetPaths =
            Directory.GetFiles(FilePathLocation.dataPath + "MyAssets/SPresets", "*.rwpreset");
        foreach (string presetPath in soundscapePresetPaths)
        {
            Debug.Log("Upgrading legacy Soundsacpe: " + presetPath);
            SoundscapePreset ssPreset = FilesManager.LoadFile(presetPath) as SoundscapePreset;
            if (String.IsNullOrEmpty(ssPreset.Pack) || String.IsNullOrEmpty(ssPreset.Creator))
            {
                string legacyPath = "Legacy/" + Utilities.AllowableFilenameString(ssPreset.Name).Replace('-', '/');
                string[] nameSections = ssPreset.Name.Split('-');
                string presetName = nameSections[nameSections.Length - 1];

                if (ssPreset.Songs.Count > 0)
                {
                    DrasavoPlaylist playlist = new DrasavoPlaylist(presetName, "", "");
                    foreach (PresetSong songPreset in ssPreset.Songs)
                    {
                        string correctSongPath = FilePathLocation.ReturnNewSongPath(songPreset.Creator,
                                                     songPreset.Pack) + Utilities.AllowableFilenameString(songPreset.Name) + ".rwmeta";
                        if (FilesManager.FileExists(correctSongPath))
                        {
                            ContentItem songItem = new ContentItem(correctSongPath, FilesManager.LoadFile(correctSongPath), false);
                            if (songItem.Content != null && songItem.Content is DrasavoAudioMeta)
                            {
                                MusicTrackInfo migratedTrackInfo = new MusicTrackInfo(songItem.Content as DrasavoAudioMeta, songItem.FilePath);
                                foreach (string trackName in songPreset.TrackVolumes.Keys)
                                {
                                    migratedTrackInfo.SetTrackVolume(trackName, songPreset.TrackVolumes[trackName]);
                                }
                                playlist.AddSong(new ContentItem(correctSongPath, migratedTrackInfo, false));
                            }
                        }
                    }

                    FilesManager.SaveFile(playlist, FilePathLocation.ReturnPlaylistBasePath("", "") + legacyPath + ".rwpl");
                }

                if (ssPreset.Ambience.Count > 0)
                {
                    AmbiencePreset ambiencePreset = new AmbiencePreset(presetName);
                    foreach (PresetAmbience ambiencePresetItem in ssPreset.Ambience)
                    {
                        string ambiencePath = FilePathLocation.ReturnNewSFXPath(ambiencePresetItem.Creator,
                                                  ambiencePresetItem.Pack) + Utilities.AllowableFilenameString(ambiencePresetItem.Name) + ".rwmeta";
                        if (FilesManager.FileExists(ambiencePath))
                        {
                            AmbienceTrack ambTrack = new AmbienceTrack(FilesManager.LoadFile(ambiencePath) as DrasavoAudioMeta);
                            ambTrack.SetTimeUnit(UnitConversion.TimeUnit.second);
                            ambTrack.SetTiming(ambiencePresetItem.Timing);
                            ambTrack.SetNoOfTimes(1);
                            ambTrack.SetOptionValue("Volume", ambiencePresetItem.Volume);
                            ambTrack.SetOptionValue("Panning", ambiencePresetItem.Panning);
                            ambiencePreset.AddTrack(new ContentItem(ambiencePath, ambTrack, false));
                        }
                    }

                    FilesManager.SaveFile(ambiencePreset, FilePathLocation.ReturnAmbiencePresetBasePath("", "") + legacyPath + ".rwamb");
                }

                if (ssPreset.SFX.Count > 0)
                {
                    SFXPalette sfxPalette = new SFXPalette(presetName);
                    foreach (PresetSFX sfx in ssPreset.SFX)
                    {
                        string sfxPath = FilePathLocation.ReturnNewSFXPath(sfx.Creator, sfx.Pack) +
                                         Utilities.AllowableFilenameString(sfx.Name) +
                                         ".rwmeta";
                        if (FilesManager.FileExists(sfxPath))
                        {
                            sfxPalette.AddTrack(new ContentItem(sfxPath, FilesManager.LoadFile(sfxPath), false));
                        }
                    }

                    FilesManager.SaveFile(sfxPalette, FilePathLocation.ReturnSFXPaletteBasePath("", "") + legacyPath + ".rwsfx");
                }
            }
        }

        // Set after the loop, including when no .rwpreset files were found.
        ConfigFileManager.SetConfigVariable("LegacySoundscapeUpgraded", true);
    }
    
}
