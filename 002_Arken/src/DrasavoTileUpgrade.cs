/*
 * Describes one tile by name, pack, creator and category, with a content object whose runtime type
 * follows the category: a DrasavoImage for Image, a List<DrasavoImage> for Animated and a
 * DrasavoVideo for Video. A tile is built fresh, from a DrasavoTileReference, or converted from a
 * legacy DrasavoTile, which maps the old type to a category, flattens animation frames and picks a
 * thumbnail. SetThumbnail keeps thumbnails within 128 pixels on a side and records the scale used.
 * Collider paths are an unserialized cache keyed by path number, and ClearTile wipes textures and
 * that cache to free memory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static DrasavoTile;

[System.Serializable]
public class DrasavoTileUpgrade
{
    private string _name;
    private string _pack;
    private string _creator;
    private TileCategory _category;
    private TileType _legacyType;

    private DrasavoImage _thumbnail;
    private float _thumbnailScale;

    private object _content;

    /// <summary>
    /// The older names share Image's value, so they compare equal to Image and fall into its switch
    /// cases.
    /// </summary>
    public enum TileCategory
    {
        Image,
        Animated,
        Video,
        Group,
        Text,
        // Older names of a single-image tile.
        SingleFrame = Image,
        Single = Image,
        Object = Image
    }

    //Colliders for the rope
    [System.NonSerialized]
    private Dictionary<int, Vector2[]> _colliderPaths;

    ////////////////////////////////////////////////////////////////////////
    //Constructors

    public DrasavoTileUpgrade(string name, string pack, string creator, TileCategory category)
    {
        // Line breaks in a name become spaces, so "Stone\nWall" is stored as "Stone Wall".
        if (name.IndexOf('\n') != -1)
        {
            name = name.Replace('\n', ' ');
        }
        _name = name;
        _pack = pack;
        _creator = creator;
        _category = category;
        _legacyType = TileType.UNDEFINED;
    }

    /// <summary>
    /// No thumbnail or content is set here: _thumbnail and _content stay null and _thumbnailScale
    /// stays 0 until set later.
    /// </summary>
    public DrasavoTileUpgrade(DrasavoTileReference r)
    {
        _name = r.Name;
        _pack = r.Pack;
        _creator = r.Creator;
        _category = r.TileCategory;
        _legacyType = r.Type;
    }

    //Handles converting from legacy tiles
    public DrasavoTileUpgrade(DrasavoTile tile)
    {
        _name = tile.Name;
        _pack = tile.Pack;
        _creator = tile.Creator;
        _legacyType = tile.Type;

        // The five legacy types that show a single image, and any unlisted type, become Image,
        // while MultiLevel becomes Group; _legacyType keeps the old type either way.
        switch (tile.Type)
        {
            case TileType.Object:
            case TileType.Wall:
            case TileType.Map:
            case TileType.Tilable:
            case TileType.Rope:
                _category = TileCategory.Image;
                break;
            case TileType.Animated:
                _category = TileCategory.Animated;
                break;
            case TileType.Video:
                _category = TileCategory.Video;
                break;
            case TileType.MultiLevel:
                _category = TileCategory.Group;
                break;
            default:
                _category = TileCategory.Image;
                break;
        }

        // Animated legacy content is a list of frame tiles, so it is flattened into a list of
        // images; every other category keeps the legacy content object as it is.
        if (_category == TileCategory.Animated)
        {
            AnimationConversion(tile);
        }
        else
        {
            _content = tile.Content;
        }

        //Only apply thumbnail if there's something in it
        if (tile.Thumbnail != null)
        {
            SetThumbnail(tile.Thumbnail);
        }
        else
        {
            // With no stored thumbnail, the content supplies one by category, and Group tiles get
            // none, leaving _thumbnail null.
            if (_category == TileCategory.Image)
            {
                SetThumbnail(tile.Content as DrasavoImage);
            }
            else if (_category == TileCategory.Animated)
            {
                SetThumbnail((tile.Content as List<DrasavoImage>)[0]);
            }
            else if (_category == TileCategory.Video)
            {
                SetThumbnail(tile.Content as DrasavoImage);
            }
        }
    }
    //////////////////////////////////////////////////////////////
    //Accessors

    public string Name
    {
        get { return _name; }
    }
    public string Pack
    {
        get { return _pack; }
    }
    public string Creator
    {
        get { return _creator; }
    }
    public void SetCreator(string creator)
    {
        _creator = creator;
    }
    public void SetPack(string pack)
    {
        _pack = pack;
    }
    public TileCategory Category {
        get { return _category; }
        private set { }
    }
    public void ChangeCategory(TileCategory c)
    {
        _category = c;
    }
    public TileType LegacyType
    {
        get { return _legacyType; }
    }
    public DrasavoImage Thumbnail
    {
        get { return _thumbnail; }
        private set { }
    }
    public float ThumbnailScale
    {
        get { return _thumbnailScale; }
    }
    public object Content
    {
        get { return _content; }
        private set { }
    }

    /////////////////////////////////////////////////////////
    //Load From Legacy

    private void AnimationConversion(DrasavoTile tile)
    {
        List<DrasavoImage> list = new List<DrasavoImage>();
        // Each legacy frame is a DrasavoTile whose Content must be a DrasavoImage, or the cast
        // throws.
        for (int s = 0; s < (tile.Content as List<DrasavoTile>).Count; s++)
        {
            DrasavoImage image = (DrasavoImage)(tile.Content as List<DrasavoTile>)[s].Content;
            list.Add(image);
        }
        _content = list;
    }

    /////////////////////////////////////////////////////////
    //Manage Thumbnail

    //Resize and re-encode the thumbnail
    public int SetThumbnail(DrasavoImage thumbnail)
    {
        //If this thumbnail doesn't have any content then quit out
        if (thumbnail.GetTexture() == null)
        {
            // A zero return means nothing was set and any earlier thumbnail is kept; otherwise the
            // caller gets the source pixel count.
            return 0;
        }
        Texture2D tex = thumbnail.GetTexture(false);
        // The copy matches the source's size, format and mip count, which Graphics.CopyTexture
        // needs for a direct copy.
        Texture2D post = new Texture2D(tex.width, tex.height, tex.format, tex.mipmapCount, false);

        // The returned size is the source pixel count before any scaling, so a 512x256 thumbnail
        // returns 131072.
        int size = tex.width * tex.height;
        Graphics.CopyTexture(thumbnail.GetTexture(), post);

        // The copy is scaled only when a side exceeds 128: ThumbnailSize gives the target width
        // and height in x and y and the scale in z, and the result is re-encoded as PNG into a new
        // DrasavoImage.
        if (post.width > 128 || post.height > 128)
        {
            Vector3 vec = GenerateThumbnail.ThumbnailSize(post.width, post.height, 128);
            Texture2D scaledTexture = GenerateThumbnail.scaled(post, (int)vec.x, (int)vec.y, FilterMode.Bilinear);
            scaledTexture.Apply();
            DrasavoImage image = new DrasavoImage();
            image.SetTexRAW(scaledTexture.EncodeToPNG(), -1, -1, scaledTexture.format);
            // The scaler may hand back the same texture it was given, and this check keeps that
            // one from being destroyed twice.
            if (scaledTexture != post)
            {
                Object.Destroy(scaledTexture);
            }
            Object.Destroy(post);
            _thumbnail = image;
            _thumbnailScale = vec.z;
            return size;
        }
        // At 128 or less on both sides, the copy is discarded and the caller's own image object
        // becomes the thumbnail at scale 1; a 64x64 image returns 4096.
        Object.Destroy(post);
        _thumbnail = thumbnail;
        _thumbnailScale = 1;
        return size;
    }

    //////////////////////////////////////////////////////////////////////////
    //Manage Content

    //Branches according to what type of contents this is intended to hold
    public void SetContent(object content)
    {
        // The switch reads the current category, so ChangeCategory must come first when the type
        // changes. Each as-cast yields null for a mismatched object, and Group or Text content is
        // not stored at all.
        switch(_category)
        {
            case TileCategory.Image:
                SetObjectContent(content as DrasavoImage);
                break;
            case TileCategory.Animated:
                SetAnimationContent(content as List<DrasavoImage>);
                break;
            case TileCategory.Video:
                SetVideoContent(content as DrasavoVideo);
                break;
        }
    }

    //Type safe setters and getters
    public void SetObjectContent(DrasavoImage image)
    {
        _content = image;
    }

    public void SetAnimationContent(List<DrasavoImage> image)
    {
        _content = image;
    }

    public void SetVideoContent(DrasavoVideo video)
    {
        Debug.Log("Content set: " + video);
        _content = video;
    }

    //Gets the first object in any tile, for thumbnailing
    public DrasavoImage FirstFrame
    {
        get
        {
            if(_content is DrasavoImage)
            {
                return _content as DrasavoImage;
            } else if (_content is List<DrasavoImage>)
            {
                return (_content as List<DrasavoImage>)[0];
            }
            return null;
        }
    }

    public DrasavoImage ObjectContent
    {
        get
        {
            try
            {
                // A null _content casts to null without error, while content of another type
                // throws; its type and stack trace are logged before the exception is rethrown.
                return (DrasavoImage)_content;
            }
            catch (System.Exception e)
            {
                Debug.Log("Content type error! " + "Actual content type: " + _content.GetType());
                Debug.Log("Stack trace: " + e.StackTrace);
                throw e;
            }
        }
    }

    public List<DrasavoImage> AnimationContent
    {
        get
        {
            // An empty list is stored when there is no content, so later reads return that same
            // list and frames added to it stay on the tile.
            if(_content == null)
            {
                _content = new List<DrasavoImage>();
            }
            if(_content is List<DrasavoImage>)
            {
                return (List<DrasavoImage>)_content;
            }
            // A single image is wrapped in a new list that is not stored, so adding frames to this
            // returned list leaves the tile unchanged.
            List<DrasavoImage> list = new List<DrasavoImage>();
            list.Add((DrasavoImage)_content);
            return list;
        }
    }

    public int AnimationNoOfReadyFrames
    {
        get
        {
            int noOfFrames = 0;
            // This cast needs the content to be a frame list. A frame counts when either of its
            // loaded flags is set, so 3 loaded frames out of 5 gives 3.
            foreach (DrasavoImage img in (List<DrasavoImage>)_content)
            {
                if (img.ContentLoaded || img.TiledContentLoaded)
                {
                    noOfFrames++;
                }
            }
            return noOfFrames;
        }
    }

    public DrasavoVideo VideoContent
    {
        get { return (DrasavoVideo)_content;  }
    }

    ////////////////////////////////////////////////////////
    //Colliders

    //Sets the name of the tile
    //This will change the destination when stamping
    public void SetName(string name)
    {
        _name = name;
    }

    public void ClearPaths()
    {
        _colliderPaths = new Dictionary<int, Vector2[]>();
    }

    public void SetPath(int pathNo, Vector2[] path)
    {
        if (_colliderPaths == null)
        {
            _colliderPaths = new Dictionary<int, Vector2[]>();
        }
        // The first path for each number wins and a later call with the same number is ignored, so
        // ClearPaths must run before paths are replaced.
        if (!_colliderPaths.ContainsKey(pathNo))
        {
            _colliderPaths.Add(pathNo, path);
        }
    }

    public Vector2[] GetPath(int pathNo)
    {
        // The dictionary is not serialized and ClearTile nulls it, so it can be null here, which
        // reads as no path.
        if(_colliderPaths == null)
        {
            return null;
        }
        if (_colliderPaths.ContainsKey(pathNo))
        {
            return _colliderPaths[pathNo];
        }
        return null;
    }

    public int NoOfPaths
    {
        get {
            if (_colliderPaths == null)
            {
                return 0;
            }
            return _colliderPaths.Count;
        }
    }

    //Clear content, thumbnail to manage memory
    public void ClearTile()
    {
        if(_thumbnail != null)
        {
            _thumbnail.WipeTexture();
        }
        // Only image and animation textures are wiped; video content is left for DrasavoVideo to
        // clean up.
        if (_content != null)
        {
            if (_category == TileCategory.Image && _content is DrasavoImage)
            {
                ((DrasavoImage)_content).WipeTexture();
            }

            if (_category == TileCategory.Animated && _content is List<DrasavoImage>)
            {
                foreach (var item in (List<DrasavoImage>)_content)
                {
                    item.WipeTexture();
                }
            }
        }
        //Delete colliders
        _colliderPaths = null;
    }
}
