/*
 * Keeps four stacked sprite layers centred, sized and turned to match either the map camera or the
 * player camera, and dresses them in one of several named background themes. A theme name comes
 * from three places: a map being pre-loaded, the map options, or a hotkey string. All three routes
 * end in SetBGTexture. That method detaches any running scroll effect, sets a dark backdrop colour
 * unless the name is "None", and calls the matching layer method. The layer method switches layers
 * on or off and gives each active one a newly loaded material with its own shader settings. Layer
 * placement is separate and runs only when the map is moved, zoomed or rotated.
 */
using UnityEngine;

/// <summary>
/// Each layer transform must carry a SpriteRenderer. The theme and effect methods fetch it with
/// GetComponent and use it straight away, and UpdateTexturePosition writes to all four transforms
/// on every call.
/// </summary>
public class MapBackgroundTexture : MonoBehaviour
{
    /// <summary>
    /// Every theme except "None" switches this layer on. Dungeon1 and Dungeon2 are the only themes
    /// that set _Noise to 1 on it, and Sky is the only theme that gives it the NoLight material.
    /// </summary>
    public Transform backLayer;
    /// <summary>
    /// Active in every theme except Grass1, Sand, Sky and "None". Those four hide it and leave it
    /// with whatever material it last had.
    /// </summary>
    public Transform midLayer;
    /// <summary>
    /// Only Water1 and Water2 switch this layer on. Every other theme, and "None", turns it off.
    /// </summary>
    public Transform midLayer2;
    /// <summary>
    /// Active in every theme but "None". LavaEffect, SkyEffect and WaterEffect all scroll it, and
    /// in Sky it is the only layer that moves.
    /// </summary>
    public Transform frontLayer;
    /// <summary>
    /// Chooses which camera the layers track: true follows the player camera, false the map camera.
    /// It is read on every UpdateTexturePosition call, so a change takes effect at the next move,
    /// zoom or rotate event.
    /// </summary>
    public bool playerCamTex;

    /// <summary>
    /// Only subscribes to static events. Until one of them fires, the layers keep their scene
    /// placement and carry no theme set by this class. Move, zoom and rotate share one handler,
    /// because between them they change the camera's position, orthographic size and z angle, and
    /// that handler recomputes all three.
    /// </summary>
    void Start()
    {
        MapMovement.OnMapMoved += UpdateTexturePosition;
        MapMovement.OnMapZoomed += UpdateTexturePosition;
        RotateMap.OnMapRotated += UpdateTexturePosition;
        // The pre-load, options and hotkey routes all call SetBGTexture. Whichever fires last
        // decides the theme, replacing one set by any other route.
        MapManagerUpgrade.OnMapPreLoad += MapPreLoaded;
        MapOptions.OnMapBGTextureChanged += SetBGTexture;
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    /// <summary>
    /// Fits all four layers to the camera's current view, whether or not they are active. A layer
    /// switched on later therefore already matches the view as of the last camera event. Example:
    /// orthographicSize 5 and aspect 16/9 give camSize 10, a view of 17.78 by 10 units, and
    /// newScale of 22.22 by 12.5 after the 1.25 factor.
    /// </summary>
    void UpdateTexturePosition()
    {
        // The camera is looked up on each call rather than kept in a field.
        Camera cam = CameraManagement.GetCamera(playerCamTex ? CameraManagement.Cameras.Player : CameraManagement.Cameras.Map);
        Vector3 camPos = cam.transform.position;
        // Only the camera's x and y are used. z is forced to 0 so the layers do not take the
        // camera's depth. The value is a world position, so the layers centre on the camera in
        // world space even if they are parented.
        Vector3 position = new Vector3(camPos.x, camPos.y, 0);
        // orthographicSize is half the visible height, hence the doubling to get the full height
        // in world units. Multiplying by aspect, which is width over height, gives the full width
        // on the next line.
        float camSize = cam.orthographicSize * 2;
        // The 1.25 factor makes every layer 25% larger than the computed view in both axes.
        Vector2 newScale = (new Vector2(camSize * cam.aspect, camSize)) * 1.25f;
        
        backLayer.position = position;
        backLayer.localScale = new Vector3(newScale.x, newScale.y, 1);
        // Only the camera's z angle is copied, and eulerAngles sets world rotation. Each layer
        // therefore turns with the camera in the map plane while its x and y rotation stay at
        // zero.
        backLayer.eulerAngles = new Vector3(0, 0, cam.transform.eulerAngles.z);

        midLayer.position = position;
        midLayer.localScale = new Vector3(newScale.x, newScale.y, 1);
        midLayer.eulerAngles = new Vector3(0, 0, cam.transform.eulerAngles.z);

        midLayer2.position = position;
        midLayer2.localScale = new Vector3(newScale.x, newScale.y, 1);
        midLayer2.eulerAngles = new Vector3(0, 0, cam.transform.eulerAngles.z);
        
        frontLayer.position = position;
        frontLayer.localScale = new Vector3(newScale.x, newScale.y, 1);
        frontLayer.eulerAngles = new Vector3(0, 0, cam.transform.eulerAngles.z);
    }

    /// <summary>
    /// Applies the theme named by the incoming map's BackgroundTexture string. Names are matched
    /// exactly as in SetBGTexture, so a map with an unknown name only gets the grey backdrop and
    /// loses any running effect.
    /// </summary>
    void MapPreLoaded(DrasavoMapUpgrade map)
    {
        SetBGTexture(map.BackgroundTexture);
    }

    /// <summary>
    /// Hotkey functions arrive as plain strings. Only those that begin with the exact prefix are
    /// handled (StartsWith with a string argument is case-sensitive), and everything after the
    /// prefix is passed on as the theme name.
    /// </summary>
    void ProcessHotkey(string function)
    {
        // The prefix is 24 characters long. For "Set Background Texture: Water2", Substring(24)
        // yields "Water2". A trailing space would be kept, and the name would then match no case.
        if (function.StartsWith("Set Background Texture: "))
            SetBGTexture(function.Substring("Set Background Texture: ".Length));
    }

    /// <summary>
    /// The one place themes are switched. All effects are detached before any is attached, because
    /// a C# multicast delegate accepts the same handler more than once. Without these removals,
    /// choosing Lava twice would attach LavaEffect twice and scroll its layers at double speed.
    /// Removing a handler that is not attached has no effect, so all four removals can run every
    /// time.
    /// </summary>
    void SetBGTexture(string backgroundTexture)
    {
        EverythingManager.OnUpdate -= DesertEffect;
        EverythingManager.OnUpdate -= LavaEffect;
        EverythingManager.OnUpdate -= SkyEffect;
        EverythingManager.OnUpdate -= WaterEffect;

        // Every name other than "None" sets the backdrop colour to 40/255 (about 0.157) in red,
        // green and blue, fully opaque. This includes names with no matching case. "None" leaves
        // the current colour untouched.
        if (backgroundTexture != "None")
            MapOptions.SetBGColor(new Color(40f / 255, 40f / 255, 40f / 255, 1f));

        // Matching is exact and case-sensitive. A name with no case, such as "lava", has already
        // lost its effect and received the grey colour, but the layers keep their previous
        // materials and visibility.
        switch (backgroundTexture)
        {
            // Each effect is attached in the same case as the layer setup it animates, because the
            // effect reads and writes the _PositionOffset of the materials that setup has just
            // assigned.
            case "Desert":
                EverythingManager.OnUpdate += DesertEffect;
                DesertTextureBG();
                break;
            case "Dirt":
                DirtTextureBG();
                break;
            case "Dungeon1":
                Dungeon1TextureBG();
                break;
            case "Dungeon2":
                Dungeon2TextureBG();
                break;
            case "Grass1":
                Grass1TextureBG();
                break;
            case "Grass2":
                Grass2TextureBG();
                break;
            case "Grass3":
                Grass3TextureBG();
                break;
            case "Lava":
                EverythingManager.OnUpdate += LavaEffect;
                LavaTextureBG();
                break;
            case "Sand":
                SandTextureBG();
                break;
            case "Sky":
                EverythingManager.OnUpdate += SkyEffect;
                SkyTextureBG();
                break;
            case "Snow":
                SnowTextureBG();
                break;
            // Water1 and Water2 both use WaterEffect. Their layer methods differ only in the
            // _HueColor values they write.
            case "Water1":
                EverythingManager.OnUpdate += WaterEffect;
                Water1TextureBG();
                break;
            case "Water2":
                EverythingManager.OnUpdate += WaterEffect;
                Water2TextureBG();
                break;
            case "Stone":
                StoneTextureBG();
                break;
            // Hides every layer. No effect is attached for this name, because the removals above
            // have already run.
            case "None":
                NoTexture();
                break;
        }
    }

    /// <summary>
    /// Deactivates the four layer objects but leaves their materials as they are. A later theme
    /// replaces the material on each layer it uses, and UpdateTexturePosition keeps placing the
    /// hidden layers.
    /// </summary>
    void NoTexture()
    {
        backLayer.gameObject.SetActive(false);
        midLayer.gameObject.SetActive(false);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(false);
    }

    #region TextureBackgroundVariations

    /// <summary>
    /// Every theme method follows the same pattern: set which layers are active, then, for each
    /// active layer, load the material asset from Resources and write its shader properties. The
    /// "as Material" cast gives null if the loaded asset is not a Material. _Noise is set to 1 or 0
    /// per layer, and _NoiseSeed, _NoisePeriod and _NoiseAddition are written only on layers where
    /// it is 1. Desert uses three layers and hides midLayer2.
    /// </summary>
    void DesertTextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        // The renderer variables are numbered in setup order, starting from frontLayer, not by
        // field order.
        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        // Relies on TextureReference.instance already existing when a theme is applied, since
        // every texture is read through it.
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGFog);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, .52f));
        // In every theme method, _BaseScale has x, y and w at 1. Only z changes between layers,
        // here 0.0977.
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 40205);
        rend1.material.SetFloat("_NoisePeriod", .007f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        // This middle layer uses the same texture, _BaseScale z and noise settings that Sand puts
        // on its front layer, with a different _HueColor.
        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGSandBright);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.5f, .37f, .32f, 1f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .0682f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 26233);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGSandWavy);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .37f, .32f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0472f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// Dirt and Stone write identical textures, _BaseScale values and noise settings to the same
    /// three layers. Only their _HueColor values differ, so a change to one may need mirroring in
    /// the other.
    /// </summary>
    void DirtTextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDirt2);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .1314f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 3701);
        rend1.material.SetFloat("_NoisePeriod", .02f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDirt3);
        rend2.material.SetFloat("_TexRatio", 1);
        // The middle layer's hue has red at 0 and alpha .72, and its _NoiseAddition is .3. Stone
        // repeats the alpha and the addition with its own hue.
        rend2.material.SetColor("_HueColor", new Color(0, .36f, .46f, .72f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .1103f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 86680);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", .3f);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDirt);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }
    
    /// <summary>
    /// Dungeon1 and Dungeon2 write the same textures, scales and noise settings and differ only in
    /// _HueColor. They are also the only themes that set _Noise to 1 on backLayer.
    /// </summary>
    void Dungeon1TextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        // The front layer's noise uses a negative _NoiseAddition of -.14. The same value appears
        // in Dungeon2.
        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGRoad);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, .78f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .11f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 92316);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", -.14f);

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGPavement);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .100f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 27887);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDungeon);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 1);
        rend3.material.SetFloat("_NoiseSeed", 33962);
        rend3.material.SetFloat("_NoisePeriod", .119f);
        rend3.material.SetFloat("_NoiseAddition", 0);
    }

    /// <summary>
    /// Matches Dungeon1 except for the three _HueColor values. Note the mid layer's green channel
    /// of .02.
    /// </summary>
    void Dungeon2TextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGRoad);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .39f, .42f, .78f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .11f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 92316);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", -.14f);

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGPavement);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.5f, .02f, .42f, 1f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .100f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 27887);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDungeon);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .5f, .47f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 1);
        rend3.material.SetFloat("_NoiseSeed", 33962);
        rend3.material.SetFloat("_NoisePeriod", .119f);
        rend3.material.SetFloat("_NoiseAddition", 0);
    }

    /// <summary>
    /// A two-layer theme: midLayer and midLayer2 are hidden, so only frontLayer and backLayer are
    /// configured. The front _BaseScale z is .14, where Grass2 and Grass3 use .130.
    /// </summary>
    void Grass1TextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(false);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGFoliageTile);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.53f, .5f, .5f, 1f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .14f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 45795);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        // The backLayer renderer keeps the name rend3 even though there is no rend2 here, matching
        // the naming in the three-layer themes.
        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGGrass);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.53f, .5f, .5f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0817f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// Adds the foliage decor layer on midLayer that Grass1 lacks, with a _NoiseAddition of -.26.
    /// All hues are .5 in red, green and blue.
    /// </summary>
    void Grass2TextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGFoliageTile);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .130f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 45795);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGFoliageDecor);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .150f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 54855);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", -.26f);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGGrass);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0817f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// Identical to Grass2 apart from the _HueColor values, which are the same on all three layers
    /// except .458 against .46 in blue.
    /// </summary>
    void Grass3TextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGFoliageTile);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .36f, .458f, 1f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .130f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 45795);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGFoliageDecor);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.5f, .36f, .46f, 1f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .150f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 54855);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", -.26f);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGGrass);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .36f, .46f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0817f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// midLayer and backLayer both get mapBGLava at _BaseScale z 0.0977 with _Noise 0. They differ
    /// in _HueColor (the mid one has alpha .69), and LavaEffect gives each its own step vector.
    /// </summary>
    void LavaTextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        // The front layer's _BaseScale z of .2346 is the largest written by any theme method.
        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGFire);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, .67f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .2346f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 79510);
        rend1.material.SetFloat("_NoisePeriod", .015f);
        rend1.material.SetFloat("_NoiseAddition", -.27f);

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGLava);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.5f, .94f, .8f, .69f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend2.material.SetFloat("_Noise", 0);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGLava);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// Its front and back layers take the same texture, scale and noise values as Desert's middle
    /// and back layers. The hue is .5 in every colour channel, there is no third layer, and no
    /// effect is attached.
    /// </summary>
    void SandTextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(false);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGSandBright);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .0682f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 26233);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGSandWavy);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0472f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// Two layers, neither with noise. SkyEffect scrolls only frontLayer.
    /// </summary>
    void SkyTextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(false);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGCloud);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, .51f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .0282f, 1));
        rend1.material.SetFloat("_Noise", 0);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        // The only material load in this class that uses WorldSpaceMaterialNoLight instead of
        // WorldSpaceMaterial.
        rend3.material = Resources.Load("Materials/WorldSpaceMaterialNoLight") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGStars);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.47f, .5f, 1f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// Three layers: a front and a middle layer with noise, and a back layer without. No effect is
    /// attached.
    /// </summary>
    void SnowTextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDeepSnow);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .39f, 1f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 17302);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGGrassAndSnow);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.5f, .5f, .44f, 1f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 64022);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGSnow);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .5f, .44f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// Same layer setup as Dirt. Only the _HueColor values change.
    /// </summary>
    void StoneTextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(false);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDirt2);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .33f, .44f, 1f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .1314f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 3701);
        rend1.material.SetFloat("_NoisePeriod", .02f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDirt3);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(0, .33f, .44f, .72f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .1103f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 86680);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", .3f);

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGDirt);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .33f, .44f, 1));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// The only themes that use all four layers. Here rend2 is midLayer2 and rend3 is midLayer, so
    /// the numbers follow setup order, not field order. frontLayer and midLayer both use
    /// mapBGWaterFoam with noise seed 86403, but at _BaseScale z .0472 and .0977 and alpha .56 and
    /// .67.
    /// </summary>
    void Water1TextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(true);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGWaterFoam);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, .56f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .0472f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 86403);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend2 = midLayer2.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGWater);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .08f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 46287);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend3 = midLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGWaterFoam);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, .67f));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 1);
        rend3.material.SetFloat("_NoiseSeed", 86403);
        rend3.material.SetFloat("_NoisePeriod", .001f);
        rend3.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend4 = backLayer.GetComponent<SpriteRenderer>();
        rend4.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend4.material.SetTexture("_TiledTex", TextureReference.instance.mapBGWaterBright);
        rend4.material.SetFloat("_TexRatio", 1);
        rend4.material.SetColor("_HueColor", new Color(.5f, .5f, .5f, 1));
        rend4.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend4.material.SetFloat("_Noise", 0);
    }

    /// <summary>
    /// Same textures, scales and noise settings as Water1. Only the four _HueColor values differ.
    /// </summary>
    void Water2TextureBG()
    {
        backLayer.gameObject.SetActive(true);
        midLayer.gameObject.SetActive(true);
        midLayer2.gameObject.SetActive(true);
        frontLayer.gameObject.SetActive(true);

        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        rend1.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend1.material.SetTexture("_TiledTex", TextureReference.instance.mapBGWaterFoam);
        rend1.material.SetFloat("_TexRatio", 1);
        rend1.material.SetColor("_HueColor", new Color(.5f, 1f, .31f, .56f));
        rend1.material.SetVector("_BaseScale", new Vector4(1, 1, .0472f, 1));
        rend1.material.SetFloat("_Noise", 1);
        rend1.material.SetFloat("_NoiseSeed", 86403);
        rend1.material.SetFloat("_NoisePeriod", .001f);
        rend1.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend2 = midLayer2.GetComponent<SpriteRenderer>();
        rend2.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend2.material.SetTexture("_TiledTex", TextureReference.instance.mapBGWater);
        rend2.material.SetFloat("_TexRatio", 1);
        rend2.material.SetColor("_HueColor", new Color(.48f, .43f, .22f, 1f));
        rend2.material.SetVector("_BaseScale", new Vector4(1, 1, .08f, 1));
        rend2.material.SetFloat("_Noise", 1);
        rend2.material.SetFloat("_NoiseSeed", 46287);
        rend2.material.SetFloat("_NoisePeriod", .001f);
        rend2.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend3 = midLayer.GetComponent<SpriteRenderer>();
        rend3.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend3.material.SetTexture("_TiledTex", TextureReference.instance.mapBGWaterFoam);
        rend3.material.SetFloat("_TexRatio", 1);
        rend3.material.SetColor("_HueColor", new Color(.5f, .43f, .22f, .67f));
        rend3.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend3.material.SetFloat("_Noise", 1);
        rend3.material.SetFloat("_NoiseSeed", 86403);
        rend3.material.SetFloat("_NoisePeriod", .001f);
        rend3.material.SetFloat("_NoiseAddition", 0);

        SpriteRenderer rend4 = backLayer.GetComponent<SpriteRenderer>();
        rend4.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
        rend4.material.SetTexture("_TiledTex", TextureReference.instance.mapBGWaterBright);
        rend4.material.SetFloat("_TexRatio", 1);
        rend4.material.SetColor("_HueColor", new Color(.5f, .43f, .22f, .67f));
        rend4.material.SetVector("_BaseScale", new Vector4(1, 1, .0977f, 1));
        rend4.material.SetFloat("_Noise", 0);
    }

    #endregion

    #region EffectFunctions

    void DesertEffect()
    {
    }

    /// <summary>
    /// Runs on every EverythingManager.OnUpdate call while Lava is selected. Each block reads the
    /// layer's current _PositionOffset and adds a fixed step scaled by Time.deltaTime and 2.56, so
    /// the offset grows steadily regardless of frame rate. Only x and y are carried through the
    /// Vector2, and z and w are written back as 0.
    /// </summary>
    void LavaEffect()
    {
        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        Vector2 backOffesetMat1 = rend1.material.GetVector("_PositionOffset");
        // The front step is an up vector of length .18 passed to MathUtilities.RotateVector with
        // -10, then negated. At 60 frames per second, deltaTime is about 0.0167, so each frame
        // adds about 0.0427 times that vector, or 2.56 times it per second.
        Vector2 backAddOffset1 = -MathUtilities.RotateVector(Vector2.up * .18f, -10);
        rend1.material.SetVector("_PositionOffset", new Vector4(backOffesetMat1.x + backAddOffset1.x * Time.deltaTime * 2.56f, backOffesetMat1.y + backAddOffset1.y * Time.deltaTime * 2.56f, 0, 0));

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        Vector2 backOffesetMat2 = rend2.material.GetVector("_PositionOffset");
        // Shortest of the three lava steps: length .05 with angle -5.
        Vector2 backAddOffSet2 = -MathUtilities.RotateVector(Vector2.up * .05f, -5);
        rend2.material.SetVector("_PositionOffset", new Vector4(backOffesetMat2.x + backAddOffSet2.x * Time.deltaTime * 2.56f, backOffesetMat2.y + backAddOffSet2.y * Time.deltaTime * 2.56f, 0, 0));

        SpriteRenderer rend3 = backLayer.GetComponent<SpriteRenderer>();
        Vector2 backOffesetMat3 = rend3.material.GetVector("_PositionOffset");
        // The back layer uses angle 0 and length .08. It shares mapBGLava with midLayer but moves
        // by a different step.
        Vector2 backAddOffset3 = -MathUtilities.RotateVector(Vector2.up * .08f, 0);
        rend3.material.SetVector("_PositionOffset", new Vector4(backOffesetMat3.x + backAddOffset3.x * Time.deltaTime * 2.56f, backOffesetMat3.y + backAddOffset3.y * Time.deltaTime * 2.56f, 0, 0));
    }

    /// <summary>
    /// Scrolls only frontLayer. backLayer's offset is not touched here.
    /// </summary>
    void SkyEffect()
    {
        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        Vector2 backOffesetMat1 = rend1.material.GetVector("_PositionOffset");
        // Length .09 with angle -105. As in the other effects, the per-second change is 2.56 times
        // the negated rotated vector.
        Vector2 backAddOffset1 = -MathUtilities.RotateVector(Vector2.up * .09f, -105);
        rend1.material.SetVector("_PositionOffset", new Vector4(backOffesetMat1.x + backAddOffset1.x * Time.deltaTime * 2.56f, backOffesetMat1.y + backAddOffset1.y * Time.deltaTime * 2.56f, 0, 0));
    }

    /// <summary>
    /// Scrolls all four layers, which Water1 and Water2 both activate. frontLayer and midLayer2 get
    /// the same step (length .319, angle -215), so their offsets change at the same rate. midLayer
    /// and backLayer each have their own length and angle.
    /// </summary>
    void WaterEffect()
    {
        SpriteRenderer rend1 = frontLayer.GetComponent<SpriteRenderer>();
        Vector2 backOffesetMat1 = rend1.material.GetVector("_PositionOffset");
        Vector2 backAddOffset1 = -MathUtilities.RotateVector(Vector2.up * .319f, -215);
        rend1.material.SetVector("_PositionOffset", new Vector4(backOffesetMat1.x + backAddOffset1.x * Time.deltaTime * 2.56f, backOffesetMat1.y + backAddOffset1.y * Time.deltaTime * 2.56f, 0, 0));

        SpriteRenderer rend2 = midLayer.GetComponent<SpriteRenderer>();
        Vector2 backOffesetMat2 = rend2.material.GetVector("_PositionOffset");
        // The midLayer step is length .119 at -203, slower than the front and midLayer2 steps.
        Vector2 backAddOffset2 = -MathUtilities.RotateVector(Vector2.up * .119f, -203);
        rend2.material.SetVector("_PositionOffset", new Vector4(backOffesetMat2.x + backAddOffset2.x * Time.deltaTime * 2.56f, backOffesetMat2.y + backAddOffset2.y * Time.deltaTime * 2.56f, 0, 0));

        SpriteRenderer rend3 = midLayer2.GetComponent<SpriteRenderer>();
        Vector2 backOffesetMat3 = rend3.material.GetVector("_PositionOffset");
        Vector2 backAddOffset3 = -MathUtilities.RotateVector(Vector2.up * .319f, -215);
        rend3.material.SetVector("_PositionOffset", new Vector4(backOffesetMat3.x + backAddOffset3.x * Time.deltaTime * 2.56f, backOffesetMat3.y + backAddOffset3.y * Time.deltaTime * 2.56f, 0, 0));

        SpriteRenderer rend4 = backLayer.GetComponent<SpriteRenderer>();
        Vector2 backOffesetMat4 = rend4.material.GetVector("_PositionOffset");
        // The backLayer step is length .148 at -200.
        Vector2 backAddOffset4 = -MathUtilities.RotateVector(Vector2.up * .148f, -200);
        rend4.material.SetVector("_PositionOffset", new Vector4(backOffesetMat4.x + backAddOffset4.x * Time.deltaTime * 2.56f, backOffesetMat4.y + backAddOffset4.y * Time.deltaTime * 2.56f, 0, 0));
    }

    #endregion
}
