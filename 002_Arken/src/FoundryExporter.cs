/*
 * Packages the current map as a module folder under the temp path. StartExport swaps spaces in the
 * name for hyphens and records the image size. It then writes a module.json manifest, the map as a
 * JPEG, and a single-scene packs/scenes.db built by hand as one JSON object. The scene's lights
 * and walls come from placed tiles visible to the export camera. Their world positions are
 * projected through that camera into viewport space and then scaled to pixel positions on the
 * exported image. Each JSON fragment goes straight to a StreamWriter, so the order of writes and
 * the commas between entries make up the whole JSON structure.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class FoundryExporter : MonoBehaviour
{
    /// <summary>
    /// Pixel size of the image passed to StartExport. CreateSingleLight and CreateSingleWall
    /// multiply viewport coordinates by these values, so they must be set before any light or wall
    /// is written.
    /// </summary>
    private float imageWidth;
    private float imageHeight;

    /// <summary>
    /// The steps run in a fixed order: the map folder must exist before the manifest is written
    /// into it, and the pack data relies on imageWidth and imageHeight having been set from the
    /// image just above.
    /// </summary>
    public void StartExport(string mapName, Texture2D image, int dpi)
    {
        // The result is used as the folder name, inside the manifest, and in the image path
        // "modules/<name>/maps/<name>.jpg"; for example "Old Keep" becomes "Old-Keep".
        mapName = mapName.Replace(' ', '-');
        imageWidth = image.width;
        imageHeight = image.height;
        FilesManager.CreateDirectory(FilePathLocation.tempPath + mapName);

        CreateManifest(mapName);
        ExportMapImage(mapName, image);
        ExportPackData(mapName, image, dpi);
    }

    void CreateManifest(string mapName)
    {
        // The manifest declares one pack whose path points at packs/scenes.db, the file
        // ExportPackData writes, and uses the map name as module name, title and pack label.
        StreamWriter sw = new StreamWriter(FilePathLocation.tempPath + mapName + "/module.json");

        sw.WriteLine("{");

        sw.WriteLine("\"name\": \"" + mapName + "\",");
        sw.WriteLine("\"title\": \"" + mapName + "\",");
        sw.WriteLine("\"description\": \"Created with the Quavobex Toolkit\",");
        // The author comes from the metadata of the map currently loaded in MapManagerUpgrade, not
        // from any argument.
        sw.WriteLine("\"author\": \"" + MapManagerUpgrade.CurrentMapMeta.MapCreator + "\",");
        sw.WriteLine("\"version\": \"1.0.0\",");
        sw.WriteLine("\"minimumCoreVersion\": \"0.5.0\",");
        sw.WriteLine("\"compatibleCoreVersion\": \"1.0.0\",");
        sw.WriteLine("\"packs\": [");

        sw.WriteLine("{");
        sw.WriteLine("\"name\": \"" + mapName + "\",");
        sw.WriteLine("\"label\": \"" + mapName + "\",");
        sw.WriteLine("\"path\": \"packs/scenes.db\",");
        sw.WriteLine("\"entity\": \"Scene\",");
        sw.WriteLine("\"module\": \"" + mapName + "\"");
        sw.WriteLine("}");


        sw.WriteLine("]");

        sw.WriteLine("}");
        sw.Close();
        sw.Dispose();
    }

    void ExportMapImage(string mapName, Texture2D image)
    {
        FilesManager.CreateDirectory(FilePathLocation.tempPath + mapName + "/maps");
        // The full-size map is encoded at JPEG quality 75, and the scene's img field references
        // this exact file name.
        File.WriteAllBytes(FilePathLocation.tempPath + mapName + "/maps/" + mapName + ".jpg", image.EncodeToJPG(75));
    }

    void ExportPackData(string mapName, Texture2D image, int dpi)
    {
        FilesManager.CreateDirectory(FilePathLocation.tempPath + mapName + "/packs");

        // The scene object is opened here and left unclosed. Every later write appends one
        // "key":value pair ending in a comma, up to the closing brace after _id.
        string outputString = "{\"name\":\"" + mapName + "\",\"active\":false,\"navigation\":true,\"navOrder\":0,\"navName\":\"\",\"img\":\"modules/" + mapName + "/maps/" + mapName + ".jpg\",\"foreground\":null,\"thumb\":\"data:image/jpg;base64,";

        StreamWriter sw;

        try
        {
            // The whole image is encoded a second time and embedded as base64 in the thumb field,
            // which can be large for big maps; hence the OutOfMemoryException branch.
            string thumbnail = System.Convert.ToBase64String(image.EncodeToJPG());
            outputString += thumbnail + "\",";
            thumbnail = null;
        }
        catch (System.OutOfMemoryException)
        {
            // On either failure the method returns before scenes.db is created, while module.json
            // and the map image from the earlier steps stay on disk.
            PromptManager.AlertPrompt("Error! Ran out of memory attempting to create this UVTT file");
            return;
        }
        catch (System.Exception)
        {
            PromptManager.AlertPrompt("An error occurred!");
            return;
        }

        // From here the text goes straight to the file; the buffered prefix is written first and
        // then cleared.
        sw = new StreamWriter(FilePathLocation.tempPath + mapName + "/packs/scenes.db");
        sw.Write(outputString);
        outputString = "";

        sw.Write("\"width\":" + image.width.ToString() + ",");
        sw.Write("\"height\":" + image.height.ToString() + ",");
        sw.Write("\"padding\":0,");
        sw.Write("\"initial\":null,");
        // ToHtmlStringRGB gives six hex digits without alpha, so "#" is prepended here; the same
        // holds for gridColor and the light colors.
        sw.Write("\"backgroundColor\":\"#" + ColorUtility.ToHtmlStringRGB(MapOptions.backgroundColor) + "\",");

        // Square grids map to 1, Hex to 4, and any other grid type to 0.
        if(MapOptions.gridType == MapOptions.GridType.Square)
        {
            sw.Write("\"gridType\":1,");
        }
        else if(MapOptions.gridType == MapOptions.GridType.Hex)
        {
            sw.Write("\"gridType\":4,");
        }
        else
        {
            sw.Write("\"gridType\":0,");
        }

        // The dpi argument is written as the grid size in pixels per square, so it should match
        // the resolution the image was rendered at.
        sw.Write("\"grid\":" + dpi.ToString() + ",");
        sw.Write("\"shiftX\":0,");
        sw.Write("\"shiftY\":0,");
        sw.Write("\"gridColor\":\"#" + ColorUtility.ToHtmlStringRGB(MapOptions.gridColour) + "\",");
        // Invariant culture keeps the decimal separator as ".", so locales that use a comma cannot
        // break the JSON number.
        sw.Write("\"gridAlpha\":" + MapOptions.gridTransparency.ToString(CultureInfo.InvariantCulture) + ",");
        // Each square counts as 5 ft; CreateSingleLight uses the same factor to turn light radii
        // in squares into distances.
        sw.Write("\"gridDistance\":5,");
        sw.Write("\"gridUnits\":\"ft\",");
        sw.Write("\"tokenVision\":true,");
        sw.Write("\"fogExploration\":true,");
        // fogReset is the current time as a Windows file time, that is 100-nanosecond ticks since
        // 1601 in UTC.
        sw.Write("\"fogReset\":"+System.DateTime.Now.ToFileTimeUtc().ToString()+",");
        sw.Write("\"globalLight\":true,");
        sw.Write("\"globalLightThreshold\":null,");
        sw.Write("\"darkness\":0,");
        sw.Write("\"drawings\":[],");
        sw.Write("\"tokens\":[],");



        // CreateLights and CreateWalls each write their key, their array and a trailing comma, so
        // they slot in between the fixed fields like any other pair.
        CreateLights(sw);
        sw.Write("\"notes\":[],");
        sw.Write("\"sounds\":[],");
        sw.Write("\"templates\":[],");
        sw.Write("\"tiles\":[],");

        CreateWalls(sw);

        sw.Write("\"playlist\":null,");
        sw.Write("\"playlistSound\":null,");
        sw.Write("\"journal\":null,");
        sw.Write("\"weather\":\"\",");
        sw.Write("\"folder\":null,");
        sw.Write("\"sort\":0,");
        // Each of these three calls draws a fresh 16-character random string, so the permission
        // key, sourceId and _id differ from each other and from one export to the next.
        sw.Write("\"permission\":{\"default\":0,\""+StringUtilities.GenerateRandomString(16)+"\":3},");
        sw.Write("\"flags\":{\"core\":{\"sourceId\":\"Scene." + StringUtilities.GenerateRandomString(16) + "\"}},");
        // _id is the last field and has no trailing comma, because the closing brace follows.
        sw.Write("\"_id\":\"" + StringUtilities.GenerateRandomString(16) + "\"");


        sw.Write("}");//end of scene
        sw.Close();
        sw.Dispose();
    }

    /// <summary>
    /// Collects tiles that the export camera sees and that carry a light, then writes them as the
    /// lights array; with no lights the output is "lights":[], followed by the next field.
    /// </summary>
    void CreateLights(StreamWriter sw)
    {
        sw.Write("\"lights\":[");
        List<DrasavoMapTileUpgradeBase> lights = new List<DrasavoMapTileUpgradeBase>();
        foreach (DrasavoMapTileUpgradeBase tile in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            if (tile.TileVisible(CameraManagement.GetCamera(CameraManagement.Cameras.Export), true))
            {
                if (tile.TileInfo.HasLight)
                {
                    lights.Add(tile);
                }
            }
        }

        for(int i = 0; i < lights.Count; i++)
        {
            DrasavoMapTileUpgradeBase tile = lights[i];
            // Only the final light omits its trailing comma, which keeps the array valid JSON.
            bool isLastLight = i == lights.Count - 1;
            CreateSingleLight(sw, tile, isLastLight);
        }
        sw.Write("],");
    }

    /// <summary>
    /// Writes one light object at the tile position projected onto the exported image, and derives
    /// its bright and dim radii from the tile's light radius.
    /// </summary>
    void CreateSingleLight(StreamWriter sw, DrasavoMapTileUpgradeBase tile, bool lastLight)
    {
        sw.Write("{");
        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Export);

        sw.Write("\"_id\":\"" + StringUtilities.GenerateRandomString(16) + "\",");

        /* Convert Image Position into world position, then into a percent between 0 and 1 of the size of the image
         * Then multiply that by the number of pixels in the DPI image to get the image location on the DPI image in pixels
         */
        
        Vector2 worldPos = cam.WorldToViewportPoint(tile.TileInfo.Position.ToVector2());

        // Viewport y runs upward from the bottom while image y runs downward from the top, so y is
        // flipped; for example, viewport (0.5, 0.75) on a 2000×1000 image gives x 1000 and y 250.
        int x = Mathf.FloorToInt(worldPos.x * imageWidth);
        int y = Mathf.FloorToInt((1f - worldPos.y) * imageHeight);

        sw.Write("\"x\":" + x.ToString() + ",");
        sw.Write("\"y\":" + y.ToString() + ",");

        //rotation
        sw.Write("\"rotation\":0,");
        sw.Write("\"walls\":true,");
        sw.Write("\"vision\":false,");

        sw.Write("\"config\":{");
        sw.Write("\"alpha\":0.15,");
        sw.Write("\"angle\":0,");
        // Radius in squares times 5 ft gives the dim distance, and half of that gives the bright
        // one; a radius of 4 squares gives dim 20 and bright 10.
        sw.Write("\"bright\":" + ((tile.TileInfo.LightRadiusSquares * 5f)/2f).ToString(CultureInfo.InvariantCulture) + ",");
        sw.Write("\"coloration\":0,");
        sw.Write("\"dim\":" + (tile.TileInfo.LightRadiusSquares * 5f).ToString(CultureInfo.InvariantCulture) + ",");
        sw.Write("\"gradual\":true,");
        sw.Write("\"luminosity\":0.5,");

        sw.Write("\"saturation\":0,");
        sw.Write("\"contrast\":0,");
        sw.Write("\"shadows\":0,");


        sw.Write("\"animation\":{");
        sw.Write("\"speed\":5,");
        sw.Write("\"intensity\":5,");
        sw.Write("\"reverse\":false,");
        sw.Write("\"type\":\"torch\"");
        sw.Write("},");

        sw.Write("\"darkness\":{");
        sw.Write("\"min\":0,");
        sw.Write("\"max\":1");
        sw.Write("},");


        sw.Write("\"color\":\"#" + ColorUtility.ToHtmlStringRGB(tile.TileInfo.LightColor) + "\"");
        
        sw.Write("},");//end config
        sw.Write("\"hidden\":false,");
        sw.Write("\"flags\":{}");
        sw.Write("}"); //end light

        // CreateLights passes true only for the last list entry, so every other light is followed
        // by a comma.
        if(lastLight == false)
        {
            sw.Write(",");
        }
    }

    /// <summary>
    /// Walls come from visible tiles that block something or were placed as barriers, and only if
    /// their Collider2D is an edge or polygon collider; tiles with other colliders are skipped.
    /// </summary>
    void CreateWalls(StreamWriter sw)
    {
        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Export);
        sw.Write("\"walls\":[");

        List<DrasavoMapTileUpgradeBase> walls = new List<DrasavoMapTileUpgradeBase>();

        foreach (DrasavoMapTileUpgradeBase tile in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            if (tile.TileVisible(CameraManagement.GetCamera(CameraManagement.Cameras.Export), true))
            {
                if (tile.TileInfo.Blocking.BlocksAnything || tile._placementType == MapOptions.ObjectPlacementType.Barrier)
                {
                    // GetComponent returns a single Collider2D, so only that collider's shape is
                    // exported even if the object carries more.
                    Collider2D coll = tile.MyObject.GetComponent<Collider2D>();
                    if(coll is EdgeCollider2D)
                    {
                        walls.Add(tile);
                    }
                    else if(coll is PolygonCollider2D)
                    {
                        walls.Add(tile);
                    }
                }
            }
        }


        // The collider is fetched again for each wall because CreateSingleWall works from collider
        // points, not from the tile.
        for (int i = 0; i < walls.Count; i++)
        {
            Collider2D coll = walls[i].MyObject.GetComponent<Collider2D>();
            bool isLast = i == walls.Count - 1;
            CreateSingleWall(sw, coll, cam, isLast); 
        }

        
        sw.Write("],");
    }

    /// <summary>
    /// Turns one collider into wall segments. Each point is transformed to world space, projected
    /// to the viewport and scaled to image pixels the same way as the lights. lastItem decides
    /// whether the final segment gets a trailing comma.
    /// </summary>
    void CreateSingleWall(StreamWriter sw, Collider2D c, Camera cam, bool lastItem)
    {
        if(lastItem)
        {
            Debug.Log("Last item!");
        }

        if (c is EdgeCollider2D)
        {
            // An edge collider with n points yields n-1 segments, each from one point to the next,
            // and the shape is left open; 4 points give 3 walls.
            for (int e = 0; e < ((EdgeCollider2D)c).pointCount-1; e++)
            {
                sw.Write("{");
                sw.Write("\"_id\":\"" + StringUtilities.GenerateRandomString(16) + "\",");
                sw.Write("\"c\":[");


                /* Start and end of object point */
                Vector2 worldPos = c.transform.TransformPoint(((EdgeCollider2D)c).points[e]);
                worldPos = cam.WorldToViewportPoint(worldPos);

                Vector2 worldPos2 = c.transform.TransformPoint(((EdgeCollider2D)c).points[e + 1]);
                worldPos2 = cam.WorldToViewportPoint(worldPos2);

                /* Convert Image Position into world position, then into a percent between 0 and 1 of the size of the image
                 * Then multiply that by the number of pixels in the DPI image to get the image location on the DPI image in pixels
                 */

                
                //Corner 1 - START
                int upperLeftSpot_x = Mathf.FloorToInt(worldPos.x * imageWidth);
                int upperLeftSpot_y = Mathf.FloorToInt((1f - worldPos.y) * imageHeight);


                //Corner 2 - END
                int upperRightSpot_x = Mathf.FloorToInt(worldPos2.x * imageWidth);
                int upperRightSpot_y = Mathf.FloorToInt((1f - worldPos2.y) * imageHeight);

                sw.Write(
                    upperLeftSpot_x.ToString() + "," +
                    upperLeftSpot_y.ToString() + "," +
                    upperRightSpot_x.ToString() + "," +
                    upperRightSpot_y.ToString() +
                    "],\"light\":20,\"move\":20,\"sight\":20,\"sound\":20,\"dir\":0,\"door\":0,\"ds\":0,\"flags\":{}}");

                // The final segment has e + 1 equal to pointCount - 1, so the comma is skipped
                // only when this collider is also the last wall.
                if (e + 1 != ((EdgeCollider2D)c).pointCount-1 || !lastItem)
                {
                    if(lastItem)
                    {
                        Debug.Log("Last item count: " + (e + 1).ToString() + " - " + ((EdgeCollider2D)c).pointCount.ToString());
                    }
                    sw.Write(",");
                }
            }
        }
        else if(c is PolygonCollider2D)
        {
            // A polygon collider can hold several paths, and every path is exported.
            for (int p = 0; p < ((PolygonCollider2D)c).pathCount; p++)
            {
                for (int e = 0; e < ((PolygonCollider2D)c).GetPath(p).Length; e++)
                {
                    sw.Write("{");
                    sw.Write("\"_id\":\"" + StringUtilities.GenerateRandomString(16) + "\",");
                    sw.Write("\"c\":[");


                    /* Start and end of object point */
                    Vector2 worldPos = c.transform.TransformPoint(((PolygonCollider2D)c).GetPath(p)[e]);
                    worldPos = cam.WorldToViewportPoint(worldPos);

                    // The modulo wraps the last vertex back to the first, closing each path, so a
                    // path of 4 vertices yields 4 segments.
                    Vector2 worldPos2 = c.transform.TransformPoint(((PolygonCollider2D)c).GetPath(p)[(e + 1) % ((PolygonCollider2D)c).GetPath(p).Length]);
                    worldPos2 = cam.WorldToViewportPoint(worldPos2);

                    /* Convert Image Position into world position, then into a percent between 0 and 1 of the size of the image
                     * Then multiply that by the number of pixels in the DPI image to get the image location on the DPI image in pixels
                     */


                    //Corner 1 - START
                    int upperLeftSpot_x = Mathf.FloorToInt(worldPos.x * imageWidth);
                    int upperLeftSpot_y = Mathf.FloorToInt((1f - worldPos.y) * imageHeight);


                    //Corner 2 - END
                    int upperRightSpot_x = Mathf.FloorToInt(worldPos2.x * imageWidth);
                    int upperRightSpot_y = Mathf.FloorToInt((1f - worldPos2.y) * imageHeight);

                    sw.Write(
                        upperLeftSpot_x.ToString() + "," +
                        upperLeftSpot_y.ToString() + "," +
                        upperRightSpot_x.ToString() + "," +
                        upperRightSpot_y.ToString() +
                        "],\"light\":20,\"move\":20,\"sight\":20,\"sound\":20,\"dir\":0,\"door\":0,\"ds\":0,\"flags\":{}}");

                    // The comma is left off only for the last segment of the last path of the last
                    // wall.
                    if (e + 1 != ((PolygonCollider2D)c).GetPath(p).Length || p + 1 != ((PolygonCollider2D)c).pathCount || !lastItem)
                    {
                        if (lastItem)
                        {
                            Debug.Log("Last item count: " + (e + 1).ToString() + " - " + (((PolygonCollider2D)c).GetPath(p).Length-1).ToString());
                        }
                        sw.Write(",");
                    }
                }
            }
        }
       
    }
}
