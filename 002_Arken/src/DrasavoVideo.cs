/*
 * Keeps a video's whole file as serialized bytes, along with the path it was first read from.
 * SetVideo loads the bytes, LoadVideo writes them to a temporary file named for the current load
 * number so a player can open it by path, and DeleteVideo removes every temporary file it
 * recorded. After DeleteVideoRAW drops the bytes, LoadVideo only shows a prompt.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//A video object made for Cartographer
[System.Serializable]
public class DrasavoVideo
{
    //The raw file
    private byte[] _rawFile;
    //Original include
    private string _originalFile;

    //Transient
    [System.NonSerialized]
    private string _file;

    public DrasavoVideo()
    {

    }

    public string VideoPath {
        get { return _file; }
    }

    //Set the video file with a path for the original file
    public void SetVideo(string videoPath)
    {
        // Only the first call with a path does anything. Once _originalFile holds a path, later
        // calls return at once, even after a file failed the size check, because the path is
        // stored before that check.
        if (string.IsNullOrEmpty(_originalFile))
        {
            _originalFile = videoPath;
            FileInfo file = new FileInfo(_originalFile);
            // The limit is in decimal bytes: a 2,100,000,000-byte file is refused with a prompt
            // and no bytes are read.
            long video2gbsize = 2000000000;
            if (file.Length > video2gbsize)
            {
                PromptManager.AlertPrompt("There is a 2gb file size limit on video files");
                return;
            }

            try
            {
                SetVideo(File.ReadAllBytes(videoPath));
            } catch (System.OutOfMemoryException)
            {
                PromptManager.AlertPrompt("Video creation failed! Your computer is out of memory!");
            } catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }

    public string OriginalPath
    {
        get { return _originalFile;  }
    }

    //Load from RAW
    public void SetVideo(byte [] raw)
    {
        try
        {
            _rawFile = raw;
        }
        catch (System.OutOfMemoryException)
        {
            PromptManager.AlertPrompt("Video creation failed! Your computer is out of memory!");
        }
        catch (System.Exception ex)
        {
            throw ex;
        }
    }

    public byte[] LoadVideoRAW()
    {
        return _rawFile;
    }

    //Loads the file into a temp file so the player can work with it
    [System.NonSerialized]
    List<int> loadedMaps;

    public void LoadVideo()
    {
        //Throw loading error if there's no data somehow
        if(_rawFile == null)
        {
            PromptManager.TempPrompt("This file has no data. You may need to delete it and reimport");
            return;
        }
        if(loadedMaps == null)
        {
            loadedMaps = new List<int>();
        }
        int load = Utilities.LoadNo;
        // The temp name joins the load number and the original file name, so load 3 of river.mp4
        // gives tempPath + "3-river.mp4". A file already at that name is reused, not rewritten.
        _file = FilePathLocation.tempPath + load + "-" + Path.GetFileName(this._originalFile);
        if (!File.Exists(_file))
        {
            //Save file
            File.WriteAllBytes(_file, this._rawFile);
        }
        // Each call records its load number, even a repeated one, so DeleteVideo knows every temp
        // name this object may have written.
        loadedMaps.Add(load);
    }

    public void DeleteVideo()
    {
        if (loadedMaps == null)
        {
            return;
        }
        // The recorded numbers are kept after deletion, and the existence check makes repeated
        // numbers and already deleted files harmless.
        foreach (int load in loadedMaps)
        {
            string tempFile = FilePathLocation.tempPath + load + "-" + Path.GetFileName(this._originalFile);
            if (File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                } catch (IOException ex)
                {
                    // Other I/O errors are swallowed without a prompt, leaving that temp file in
                    // place.
                    if (ex.Message.Contains("Sharing violation"))
                    {
                        PromptManager.AlertPrompt("An error occurred on cleanup with this video file.\nThis is likely caused by storing your data folder in a shared drive such as Dropbox, Google Drive, etc.");
                    }
                }
                catch (System.UnauthorizedAccessException)
                {
                    PromptManager.AlertPrompt("An error occurred on cleanup with this video file.\nThis could be a permissions issue, or caused by storing your data folder\nin a shared drive such as Dropbox, Google Drive, etc.");
                }
            }
        }
    }

    //Removes the raw file for memory management
    public void DeleteVideoRAW()
    {
        _rawFile = null;
    }
}
