/*
 * Draws an arc measurement from the press point to the current mouse point, with a label showing
 * offset and distance, optionally mirrored on the player display. StartPlacement creates the arc
 * on the main popunder canvas. When measurements are visible to players and a player screen is
 * active, it also creates a linked twin on the player canvas. Placing updates both on each drag
 * step. EndPlacement either removes them or sets them persistent, then clears every reference, so
 * Placing does nothing until the next press.
 */
using System;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;

public class MeasurementArcPlacement : IPlacementTool
{
    /// <summary>
    /// Arc GameObject on the main canvas for the current measurement.
    /// </summary>
    private GameObject placingTile;
    /// <summary>
    /// Arc GameObject on the player display, if one was made.
    /// </summary>
    private GameObject playerPlacingTile;
    private Vector2 startPoint;

    /// <summary>
    /// Main arc component; Placing acts only while it is non-null.
    /// </summary>
    private MeasurementArcTool m;
    /// <summary>
    /// Player twin component; stays null when no player copy was made.
    /// </summary>
    private MeasurementArcTool mPlayer;

    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        try
        {
            if (!MeasurementPanel.persistent)
            {
                if (m != null) m.RemoveMeasurement();
                if (mPlayer != null) mPlayer.RemoveMeasurement();
            }
            else
            {
                // The main arc is passed true and the player twin false.
                if (m != null)
                {
                    Debug.Log("Setting DM screen persistent");
                    m.SetPersistent(true);
                }
                if (mPlayer != null)
                {
                    Debug.Log("Setting Player screen persistent");
                    mPlayer.SetPersistent(false);
                }
            }
            // After these resets, Placing does nothing until StartPlacement runs again.
            placingTile = null;
            playerPlacingTile = null;
            m = null;
            mPlayer = null;
        }
        catch (Exception)
        {
            // Do nothing
        }
    }

    public void Forget()
    {
        // EndPlacement reads none of its parameters, so Forget ends the measurement the same way a
        // release does.
        EndPlacement(null, Vector2.zero, null);
    }

    public void Update(Vector2 mousePos)
    {
        // Do nothing
    }

    public void Placing(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (m != null)
        {
            // Set mousePos
            if (MapOptions.SnapToGrid)
            {
                // The end point snaps when SnapToGrid is on, whereas the start point snaps when
                // Ctrl is held.
                mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
            }

            Vector2 differenceVector = mousePos - startPoint;
            // Example: an offset of (5.12, 0) has length 5.12, giving 2.00 sq.; with a square size
            // of 5 the unit distance is 10.00.
            float distanceSq = Vector2.Distance(Vector2.zero, differenceVector) / 2.56f;
            float distanceInUnit = (distanceSq * MeasurementPanel.squareSize);

            string text = "";
            // Each enabled part adds its own segment; the coordinates are the offset divided by
            // 2.56, shown to two decimals, e.g. (2.00,0.00).
            if (MeasurementPanel.coordinateTextActive)
                text += "(" + (differenceVector.x / 2.56f).ToString("F2") + "," + (differenceVector.y / 2.56f).ToString("F2") + ")\n";

            if (MeasurementPanel.distanceSquareTextActive)
                text += distanceSq.ToString("F2") + "sq.\n";

            if (MeasurementPanel.distanceUnitTextActive)
            {
                text += distanceInUnit.ToString("F2");
                // Only meter, inch and foot get a suffix; any other unit shows the bare number.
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
            if (mPlayer != null)
            {
                // The player twin shows the label only when player text is on, and it is passed
                // true where the main arc gets false.
                mPlayer.SetMeasurement(startPoint, mousePos, MeasurementPanel.playerTextActive ? text : "", true, MeasurementPanel.colour);
            }
        }
    }

    public void StartPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Holding Ctrl snaps the start point, independent of the SnapToGrid setting.
        if (InputManager.CtrlHeld)
        {
            mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
        }

        startPoint = mousePos;
        placingTile = Object.Instantiate(Resources.Load("Prefabs/UI/Measurement/MeasurementToolArc"), CanvasManager.PopunderCanvas) as GameObject;
        m = placingTile.GetComponent<MeasurementArcTool>();
        // The arc starts at zero length and grows as Placing supplies end points.
        m.SetMeasurement(startPoint, startPoint, "", false, MeasurementPanel.colour);
        m.GetComponent<ArkenUIImage>().color = MeasurementPanel.colour;

        if (MeasurementPanel.visibleToPlayers)
        {
            if (DisplayManager.PlayerScreenActivated)
            {
                playerPlacingTile = Object.Instantiate(Resources.Load("Prefabs/UI/Measurement/MeasurementToolArc"), CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber)) as GameObject;
                mPlayer = playerPlacingTile.GetComponent<MeasurementArcTool>();
                mPlayer.GetComponent<ArkenUIImage>().color = MeasurementPanel.colour;
                mPlayer.SetMeasurement(startPoint, startPoint, "", true, MeasurementPanel.colour);
                // Links the player arc to the main arc as its twin.
                m.SetPlayerTwin(mPlayer);
            }
        }
    }
}
