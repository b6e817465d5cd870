/*
 * Holds a note marker's icon reference with its hue, saturation, brightness, opacity and optional
 * tint, and turns that reference into something displayable. A path with a "MARKER|" prefix names
 * a built-in texture, and any other path is a relative file looked up through ArkenLibraryUpgrade.
 * Icon returns the NoteMarker resource texture whenever a lookup step fails, while VideoIcon
 * returns null.
 */
using UnityEngine;

[System.Serializable]
public class ArkenNoteIcon
{
    private string _iconPath;
    private float _hue;
    private float _sat;
    private float _bri;
    private float _opa;
    private SVector3 _tint;

    public ArkenNoteIcon()
    {
        SetDefaultValues();
    }

    /// <summary>
    /// Copies every field. The tint is rebuilt as a new SVector3 so the copy does not share it with
    /// the source, and it stays unset when the source has none. A null source gets the defaults
    /// instead.
    /// </summary>
    public ArkenNoteIcon(ArkenNoteIcon other)
    {
        if(other == null)
        {
            SetDefaultValues();
            return;
        }

        _iconPath = other._iconPath;
        _hue = other._hue;
        _sat = other._sat;
        _bri = other._bri;
        _opa = other._opa;
        if(other._tint != null)
        {
            _tint = new SVector3(other._tint.x, other._tint.y, other._tint.z);
        }
    }

    /// <summary>
    /// The tint is left unset, so Tint reads white until SetTint is called.
    /// </summary>
    private void SetDefaultValues()
    {
        _iconPath = "MARKER|Markers/NoteMarker";
        _hue = 0.5f;
        _sat = 0.5f;
        _bri = 0.5f;
        _opa = 1f;
    }

    /// <summary>
    /// Changing the icon resets hue, saturation and brightness to 0.5 but keeps the opacity and
    /// tint.
    /// </summary>
    public void SetPath(string path) 
    {
        _iconPath = path;
        _hue = 0.5f;
        _sat = 0.5f;
        _bri = 0.5f;
    }

    public string IconPath => _iconPath;

    public Texture2D Icon
    {
        get
        {
            //Account for blank icons
            if(_iconPath == null)
            {
                // The default is written back into the field, so reading Icon also changes what
                // IconPath and later reads see.
                _iconPath = "MARKER|Markers/NoteMarker";
            }

            if(_iconPath.StartsWith("MARKER|"))
            {
                // Only the text after the first pipe is used, as a path under Resources/Textures;
                // for example "MARKER|Markers/NoteMarker" loads "Textures/Markers/NoteMarker".
                return Resources.Load("Textures/" + _iconPath.Split('|')[1]) as Texture2D;
            }

            if(!FilesManager.FileExists(FilePathLocation.dataPath + this._iconPath)) 
            { 
                return Resources.Load("Textures/Markers/NoteMarker") as Texture2D;
                
            }

            // At this point the file exists on disk. It must still resolve to an ArkenTileMeta
            // with a thumbnail, and each missing step returns the NoteMarker texture.
            ContentItem content = ArkenLibraryUpgrade.GetContentForRelativeFilePath(this._iconPath);

            if(content == null) 
            { 
                return Resources.Load("Textures/Markers/NoteMarker") as Texture2D;
                
            }

            ArkenTileMeta tile = content.As<ArkenTileMeta>();

            if(tile == null) 
            { 
                return Resources.Load("Textures/Markers/NoteMarker") as Texture2D;
                
            }

            if(tile.Thumbnail == null) 
            {
                return Resources.Load("Textures/Markers/NoteMarker") as Texture2D;
                
            }

            return tile.Thumbnail.GetTexture(true, false);
        }
    }

    public ArkenVideo VideoIcon
    {
        get
        {
            // Unlike Icon, a null or empty path is not replaced with the default here; the result
            // is simply null.
            if(string.IsNullOrEmpty(_iconPath)) 
            { 
                return null;
            }

            // The lookup uses the icon path with its extension swapped for ".rwfile".
            ContentItem content = ArkenLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(this._iconPath, ".rwfile"));

            if(content == null) 
            { 
                return null; 
            }

            ArkenTileUpgrade tile;

            // Content stored as an ArkenTile is wrapped in a new ArkenTileUpgrade so both kinds
            // are checked the same way below.
            if(content.Content is ArkenTile)
            {
                tile = new ArkenTileUpgrade(content.As<ArkenTile>());
            }
            else
            {
                tile = content.As<ArkenTileUpgrade>();
            }

            if(tile != null)
            {
                if(tile.Content is ArkenVideo)
                {
                    return tile.VideoContent;
                }
            }

            return null;
        }
    }

    public float Hue => _hue;
    public void SetHue(float val) { _hue = val; }
    public float Brightness => _bri;
    public void SetBrightness(float val) { _bri = val;}
    public float Saturation => _sat;
    public void SetSaturation(float val) { _sat = val;}
    public float Opacity => _opa;
    public void SetOpacity(float val) { _opa = val;}
    public Color Tint => _tint == null ? Color.white : _tint.ToColor;
    public void SetTint(Color tint) { _tint = SVector3.FromColor(tint);}
}
