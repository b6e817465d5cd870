/*
 * Holds one image as serialized raw bytes with width, height and channel count, and builds Unity
 * textures and sprites from those bytes lazily on first request. The built objects are not
 * serialized, so they are rebuilt after loading. There are two separate builds: a clamped texture
 * with an optional sprite, and a repeating tiled texture with a full-rect sprite. A width of -1
 * makes the builders decode the bytes with LoadImage, -2 sends them to the WebP decoder, and any
 * other value treats them as raw pixels of the stored size. WipeTexture destroys the built objects
 * so the next request rebuilds them.
 */
using UnityEngine;
using System;

[System.Serializable]
public class DrasavoImage{

	private int _packImgX;
	private int _packImgY;
	private int _packImgChannels;
	private byte[] _packImageRAW;
	[NonSerialized]
	private Texture2D _packArt;
	[NonSerialized]
	private Texture2D _tileableArt;
	[NonSerialized]
	private Sprite _packSprite;
	[NonSerialized]
	private Sprite _tileableSprite;

	public DrasavoImage(){

	}

	/// <summary>
	/// Shares the source's byte array, then immediately builds the unscaled texture and its sprite.
	/// </summary>
	public DrasavoImage(DrasavoImage copy)
	{
		_packImgX = copy._packImgX;
		_packImgY = copy._packImgY;
		_packImgChannels = copy._packImgChannels;
		_packImageRAW = copy._packImageRAW;
		BuildTexture (false, true);
	}

	public byte[] GetTexRAW()
	{
		return _packImageRAW;
	}

	public Vector2 GetTexDimensions()
	{
		return new Vector2 (_packImgX, _packImgY);
	}

	/// <summary>
	/// Any format other than RGBA32 is recorded as 3 channels, which GetTextureFormat later reports
	/// as RGB24.
	/// </summary>
	public void SetTexRAW(byte[] raw, int width, int height, TextureFormat f = TextureFormat.RGBA32)
	{
		_packImageRAW = raw;
		_packImgX = width;
		_packImgY = height;
		if (f == TextureFormat.RGBA32) {
			_packImgChannels = 4;
		} else {
			_packImgChannels = 3;
		}
	}

	public TextureFormat GetTextureFormat()
	{
		if (_packImgChannels == 4) {
			return TextureFormat.RGBA32;
		}
		return TextureFormat.RGB24;
	}

	public Texture2D GetTexture(bool resize = true, bool createSprite = false)
	{
		// Once the texture is built it is returned as is, and later resize or createSprite
		// arguments have no effect.
		if (_packArt == null) {
			BuildTexture (resize, createSprite);
		}
		return _packArt;
	}

	public Sprite GetSprite (bool resize = true)
	{
		// If the texture already exists but the sprite does not, BuildTexture skips decoding and
		// only creates the sprite.
		if (_packSprite == null && GetTexRAW () != null) {
			BuildTexture (resize);
		}
		return _packSprite;
	}

	public Texture2D GetTiledTexture(int maxSize = -1)
	{
		if (_tileableArt == null) {
			BuildTiledTexture (maxSize);
		}
		return _tileableArt;
	}

	public Sprite GetTiledSprite ()
	{
		if (_tileableArt == null) {
			BuildTiledTexture ();
		}
		return _tileableSprite;
	}

	public Texture2D GetLoadedTexture()
	{
		// Returns whichever texture is already built, preferring the clamped one. The tiled
		// texture is built only when neither exists.
		if (_packArt != null)
		{
			return _packArt;
		}
		if (_tileableArt != null)
		{
			return _tileableArt;
		}
		BuildTiledTexture();
		return _tileableArt;
	}

	private void BuildTexture(bool resize = true, bool createSprite = true)
	{
		// Nothing is built without raw bytes, so after WipeTexture(true) these builders do nothing
		// and the getters return null.
		if (_packArt == null && GetTexRAW () != null) {
			if (_packImgX == -1) {
				_packArt = new Texture2D (1, 1);
				try
				{
					_packArt.LoadImage(_packImageRAW);
				}
				catch (Exception ex)
				{
					Debug.Log("Exception: " + ex.Message);
				}
				
			}else if(_packImgX == -2)
			{
				try
				{
					WebP.Error webpErr;
					_packArt = WebP.Texture2DExt.CreateTexture2DFromWebP(_packImageRAW, false, false, out webpErr);
					if(webpErr != WebP.Error.Success)
					{
						Debug.Log("Exception: WebP couldn't generate");
					}
				}
				catch
				{
					_packArt = new Texture2D(1,1);
					try
					{
						_packArt.LoadImage(_packImageRAW);
					}
					catch (Exception ex)
					{
						Debug.Log("Exception: " + ex.Message);
					}
				}
			}else{
				Vector2 dims = GetTexDimensions ();
				_packArt = new Texture2D ((int)dims.x, (int)dims.y, GetTextureFormat (), false);
				try
				{
					_packArt.LoadRawTextureData (GetTexRAW ());
				}catch{
					// If the bytes don't load as raw data, they are decoded with LoadImage instead
					// and the dimensions are set to -1, so later builds take the LoadImage path
					// directly.
					_packArt = new Texture2D (1, 1);
					_packArt.LoadImage (_packImageRAW);
					_packImgX = -1;
					_packImgY = -1;
				}
				
			}
			_packArt.wrapMode = TextureWrapMode.Clamp;

			
			
			if (resize) {
				int width = _packArt.width;
				int height = _packArt.height;
				// Image quality 0 to 3 divides each side by 8, 4, 2 or 1, so 1024x512 at quality 1
				// becomes 256x128. Any other value keeps the full size.
				switch (MapOptions.imageQuality) {
					case 0:
						width /=8;
						height /=8;
						break;
					case 1:
						width /=4;
						height /=4;
						break;
					case 2:
						width /=2;
						height /=2;
						break;
					case 3:
						width /=1;
						height /=1;
						break;
				}
				
				// Each side is kept at least 1 pixel, so a 4x4 image at quality 0 becomes 1x1
				// rather than 0x0.
				if (width <= 0)
				{
					width = 1;
				}
				if (height <= 0)
				{
					height = 1;
				}

				// The texture is rescaled only when a side actually shrinks.
				if (width < _packArt.width || height < _packArt.height)
				{
					_packArt = GenerateThumbnail.scaled (_packArt, width, height, _packArt.filterMode);
				}
			} 
			// Render mode 0 selects bilinear filtering and 1 selects point filtering. Other values
			// leave the texture's filter unchanged.
			if (MapOptions.renderMode == 0) {
				_packArt.filterMode = FilterMode.Bilinear;
			} else if (MapOptions.renderMode == 1) {
				_packArt.filterMode = FilterMode.Point;
			}

			// Uploads the pixel changes without generating mipmaps.
			_packArt.Apply (false);
			// An 8x8 result with red pixels at (4,0) and (4,7) triggers the compatibility alert.
			if(_packArt.width == 8 && _packArt.height == 8 && _packArt.GetPixel(4,0) == Color.red && _packArt.GetPixel(4, 7) == Color.red)
			{
				PromptManager.AlertPrompt("There is a compatibility issue with this image.\nPossible issues:\n-Too large (over 16k pixels)\n-Incorrect colourspace (Requires RGB)\n-Incorrect Bit Depth (Requires 24bit JPG, 32bit PNG)");
			}
		}
		// A sprite needs a built texture and is made only when createSprite is true.
		if (_packSprite == null && GetTexRAW () != null && _packArt != null && createSprite) {
			_packSprite = UIUtilities.CreateSpriteFromTexture(_packArt);
		}
	}

	private void BuildTiledTexture(int maxSize = -1)
	{
		if (_tileableArt == null && GetTexRAW () != null) {
			if (_packImgX == -1) 
			{
				_tileableArt = new Texture2D (1, 1);
				_tileableArt.LoadImage (_packImageRAW);
			}else 
				if (_packImgX == -2)
				{
				try
				{
					WebP.Error webpErr;
					_tileableArt = WebP.Texture2DExt.CreateTexture2DFromWebP(_packImageRAW, false, false, out webpErr);
					if(webpErr != WebP.Error.Success)
					{
						Debug.Log("Exception: WebP couldn't generate");
					}
				}
				catch
				{
					_tileableArt = new Texture2D(1,1);
					try
					{
						_tileableArt.LoadImage(_packImageRAW);
					}
					catch (Exception ex)
					{
						Debug.Log("Exception: " + ex.Message);
					}
				}
				}else{
				Vector2 dims = GetTexDimensions ();
				_tileableArt = new Texture2D ((int)dims.x, (int)dims.y, GetTextureFormat (), false);
				try {
					_tileableArt.LoadRawTextureData (GetTexRAW ());
				}catch{
					_tileableArt = new Texture2D (1, 1);
					_tileableArt.LoadImage (_packImageRAW, true);
					_packImgX = -1;
					_packImgY = -1;
				}
			}
			// Unlike BuildTexture, scaling by image quality is applied on every tiled build, with
			// no resize flag to turn it off.
			int width = _tileableArt.width;
			int height = _tileableArt.height;
			switch (MapOptions.imageQuality) {
				case 0:
					width/=8;
					height/=8;
					break;
				case 1:
					width/=4;
					height/=4;
					break;
				case 2:
					width/=2;
					height/=2;
					break;
				case 3:
					width/=1;
					height/=1;
					break;
			}
			if (width < _tileableArt.width || height < _tileableArt.height) {
				_tileableArt = GenerateThumbnail.scaled (_tileableArt, width, height);
			}
			// Repeat wrapping lets the texture tile across a surface.
			_tileableArt.wrapMode = TextureWrapMode.Repeat;

			if (MapOptions.renderMode == 0) {
				_tileableArt.filterMode = FilterMode.Bilinear;
			} else if (MapOptions.renderMode == 1) {
				_tileableArt.filterMode = FilterMode.Point;
			}
			_tileableArt.Apply (false);
			// A maxSize of -1 means no limit. Otherwise a texture wider than maxSize is scaled
			// again to the size returned by GenerateThumbnail.ThumbnailSize.
			if (maxSize > -1)
			{
				if (_tileableArt.width > maxSize)
				{
					Vector3 size = GenerateThumbnail.ThumbnailSize(_tileableArt.width, _tileableArt.height, maxSize);
					Texture2D scaled = GenerateThumbnail.scaled(_tileableArt, (int)size.x, (int)size.y);
					scaled.Apply();
					_tileableArt = scaled;
				}
			}
		}
		if(_tileableArt != null && _tileableArt.width == 8 && _tileableArt.height == 8 && _tileableArt.GetPixel(4,0) == Color.red && _tileableArt.GetPixel(4, 7) == Color.red)
		{
			PromptManager.AlertPrompt("There is a compatibility issue with this image.\nPossible issues:\n-Too large (over 16k pixels)\n-Incorrect colourspace (Requires RGB)\n-Incorrect Bit Depth (Requires 24bit JPG, 32bit PNG)");
		}
		if (_tileableSprite == null && GetTexRAW () != null && _tileableArt != null) {
			_tileableSprite = UIUtilities.CreateFullRectSpriteFromTexture(_tileableArt);
		}
	}

	public bool ContentLoaded{ get { return _packArt != null; } }
	public bool TiledContentLoaded{ get { return _tileableArt != null; } }

	/// <summary>
	/// Assigns a texture directly. The getters then return it without building, and ContentLoaded
	/// reports true.
	/// </summary>
	public void SetTexture (Texture2D tex)
	{
		_packArt = tex;
	}

	/// <summary>
	/// Destroys each built texture and sprite and clears its field. With fullWipe the raw bytes are
	/// dropped too, so nothing can be rebuilt afterwards.
	/// </summary>
	public void WipeTexture(bool fullWipe = false)
	{
		if (fullWipe) {
			_packImageRAW = null;
		}
		if (_packArt != null) {
			UnityEngine.Object.Destroy (_packArt);
			_packArt = null;
		}
		if (_packSprite != null) {
			UnityEngine.Object.Destroy (_packSprite);
			_packSprite = null;
		}
		if (_tileableArt != null) {
			UnityEngine.Object.Destroy (_tileableArt);
			_tileableArt = null;
		}
		if (_tileableSprite != null) {
			UnityEngine.Object.Destroy (_tileableSprite);
			_tileableSprite = null;
		}
	}
}
