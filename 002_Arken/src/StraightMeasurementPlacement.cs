/*
 * Draws a live straight-line ruler. StartPlacement spawns a measurement widget on the popunder
 * canvas, anchored at the press point. When players may see it and a player screen is active, it
 * also spawns a twin on that display. Placing stretches both widgets to the cursor and rebuilds
 * their label. EndPlacement either removes them or leaves them persistent. The start point and
 * widget fields live from press to release, and once EndPlacement or Forget clears them, Placing
 * does nothing until the next StartPlacement.
 */
using UnityEngine;

public class StraightMeasurementPlacement : IPlacementTool
{
    GameObject placingTile, playerPlacingTile;
    Vector2 startPoint;
    MeasurementToolStraight m, mPlayer;

    public void Update(Vector2 mousePos) { }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Ctrl snaps the start point only at press time, while Placing snaps the end point only
        // when grid snapping is on, so the two ends can follow different rules.
        if (InputManager.CtrlHeld)
        {
            mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
        }

        startPoint = mousePos;
        placingTile = GameObject.Instantiate(Resources.Load("Prefabs/UI/Measurement/MeasurementToolStraight"), CanvasManager.PopunderCanvas) as GameObject;
        m = placingTile.GetComponent<MeasurementToolStraight>();
        // Both ends start at the press point, giving a zero-length line with no label until the
        // first drag.
        m.SetMeasurement(startPoint, startPoint, "", false, MeasurementPanel.colour);

        if (MeasurementPanel.visibleToPlayers && DisplayManager.PlayerScreenActivated)
        {
            playerPlacingTile = GameObject.Instantiate(Resources.Load("Prefabs/UI/Measurement/MeasurementToolStraight"), 
                CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber)) as GameObject;
            mPlayer = playerPlacingTile.GetComponent<MeasurementToolStraight>();
            mPlayer.SetMeasurement(startPoint, startPoint, "", true, MeasurementPanel.colour);
            m.SetPlayerTwin(mPlayer);
        }
    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (m)
        {
            if (MapOptions.SnapToGrid)
            {
                mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
            }

            Vector2 distance = mousePos - startPoint;
            // One grid square is taken as 2.56 world units. For example, a drag of (7.68, 0) is 3
            // squares, and with squareSize 5 the unit distance is 15.
            float numberOfSquares = Vector2.Distance(Vector2.zero, distance) / 2.56f;
            float measurementInUnit = numberOfSquares * MeasurementPanel.squareSize;

            //Now make the nice text to display
            string text = "";
            // Label parts are appended in a fixed order: coordinates, squares, then unit distance.
            // The coordinate part is the signed offset in squares, so dragging left or down shows
            // negative values.
            if (MeasurementPanel.coordinateTextActive)
            {
                text += "(" + (distance.x / 2.56f).ToString("F2") + "," + (distance.y / 2.56f).ToString("F2") + ")\n";
            }

            if (MeasurementPanel.distanceSquareTextActive)
            {
                text += numberOfSquares.ToString("F2") + "sq.\n";
            }

            if (MeasurementPanel.distanceUnitTextActive)
            {
                text += measurementInUnit.ToString("F2");
                // Any unit other than these three leaves the number with no suffix.
                if (MeasurementPanel.unit == UnitConversion.DistanceUnit.meter)
                {
                    text += "m";
                }
                else if (MeasurementPanel.unit == UnitConversion.DistanceUnit.inch)
                {
                    text += "in";
                }
                else if (MeasurementPanel.unit == UnitConversion.DistanceUnit.foot)
                {
                    text += "ft";
                }
            }

            m.SetMeasurement(startPoint, mousePos, text, false, MeasurementPanel.colour);
            if (mPlayer)
            {
                // The player twin always follows the line, but it shows the label only when player
                // text is enabled.
                mPlayer.SetMeasurement(startPoint, mousePos, MeasurementPanel.playerTextActive? text : "", true, MeasurementPanel.colour);
            }
        }
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (!MeasurementPanel.persistent)
        {
            if (m != null)
            {
                m.RemoveMeasurement();
            }            
            
            if (mPlayer != null)
            {
                mPlayer.RemoveMeasurement();
            }
        }
        else
        {
            if (m != null)
            {
                m.SetPersistent(true);
            }

            if (mPlayer != null)
            {
                mPlayer.SetPersistent(false);
            }
        }

        // Clearing every field means later Placing calls find no widget and change nothing.
        placingTile = null;
        playerPlacingTile = null;
        m = null; mPlayer = null;
    }

    public bool CanForget() { return true; }
    /// <summary>
    /// Forget reuses EndPlacement, which never reads its arguments, so an abandoned drag follows
    /// the same keep-or-remove rule as a normal release.
    /// </summary>
    public void Forget() { EndPlacement(null, Vector2.zero, null); }
}
