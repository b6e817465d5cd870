/*
 * Keeps a black-outlined TextMeshPro label showing a map object's token identifier in the
 * identifier's color. Initialize hooks the object's removal, the icon field's identifier changes
 * and map level changes. A change redraws the text, or destroys the label once ShowTokenIdentifier
 * is off. Each frame Update pins the label to the lower-right corner of the object's sprite and
 * puts it on the DMOnly layer while the tile is hidden.
 */
using UnityEngine;
using TMPro;

public class MapObjectTokenIdentiferAttachment : MonoBehaviour
{
    DrasavoNoteUpgrade myNote;
    MapObjectUpgrade myObj;
    DrasavoNoteFieldIcon myField;
    TextMeshPro indicatorText;

    public void Initialize(DrasavoNoteUpgrade note, DrasavoNoteFieldIcon iconField, MapObjectUpgrade obj)
    {
        myField = iconField;
        indicatorText = GetComponent<TextMeshPro>();
        indicatorText.outlineColor = (Color32)Color.black;
        indicatorText.outlineWidth = 0.125f;
        myNote = note;
        myObj = obj;
        myObj.OnObjectRemoved += Remove;
        myField.OnTokenIdentifierChanged += IndicatorStateChanged;
        myField.OnTokenIdentifierTextChanged += IndicatorStateChanged;
        MapOptions.OnMapLevelChanged += MapLevelChanged;
        SetIndicatorState();
    }

    void SetIndicatorState()
    {
        indicatorText.text = myField.TokenIdentifier;
        indicatorText.color = myField.TokenIdentifierColor;
    }

    void IndicatorStateChanged()
    {
        if (!myField.ShowTokenIdentifier)
        {
            // Destroy takes effect at the end of the frame, so the redraw below still runs once.
            Destroy(this.gameObject);
        }
        SetIndicatorState();
    }

    void MapLevelChanged(int level)
    {
        // An inactive label also gets no Update calls until the level matches again.
        if (level == myObj.MyTile.TileInfo.MapLevel)
        {
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (myObj.gameObject.activeSelf && MapOptions.mapLevel == myObj.MyTile.TileInfo.MapLevel)
        {
            if (myObj.GetComponent<SpriteRenderer>())
            {
                SpriteRenderer rend = myObj.GetComponent<SpriteRenderer>();
                //Have to do all this because of rotation and stuff.
                float newX = rend.bounds.center.x + (rend.bounds.extents.x);
                // Right and bottom edges of the world-space bounds: center (2, 3) with extents
                // (0.5, 0.4) puts the label at (2.5, 2.6).
                float newY = (rend.bounds.center.y - rend.bounds.extents.y);
                transform.position = new Vector3(newX, newY, 0);
            }
            else
            {
                transform.position = myObj.MyTile.TileInfo.Position.ToVector3;
            }
        }

        if (myObj.MyTile.TileInfo.Hidden)
        {
            this.gameObject.layer = LayerMask.NameToLayer("DMOnly");
        }
        else
        {
            this.gameObject.layer = LayerMask.NameToLayer("Default");
        }
    }

    void Remove()
    {
        Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        myObj.OnObjectRemoved -= Remove;
        myField.OnTokenIdentifierChanged -= IndicatorStateChanged;
        myField.OnTokenIdentifierTextChanged -= IndicatorStateChanged;
        MapOptions.OnMapLevelChanged -= MapLevelChanged;
    }
}
