/*
 * Shows a map preset's ambience area as two tinted sprite circles, an inner radius and a falloff
 * radius, and keeps them in step with the preset. Initialize subscribes to the preset, its
 * Ambience and MapOptions events, sets colours and sizes, and moves the indicator onto the preset.
 * Deselection, condemnation or a hide-radius signal destroys the indicator, and OnDestroy removes
 * the same handlers again. Initialize must run before the object is destroyed, because OnDestroy
 * reads myPreset.
 */
using UnityEngine;

public class AmbiencePresetRadiusIndicator : MonoBehaviour
{
    DrasavoTilePresetBase myPreset;
    public GameObject innerRadius;
    public GameObject falloffRadius;
    int myState;
    bool activeThroughSelection;

    public void Initialize(DrasavoTilePresetBase p)
    {
        myPreset = p;
        myPreset.Ambience.OnAmbienceValuesChanged += SetValues;
        myPreset.OnTransformUpdated += Move;
        myPreset.OnDeselected += Destroy;
        myPreset.OnDeselectedUI += Destroy;
        myPreset.OnCondemned += Destroy;
        myPreset.Ambience.OnShowAmbienceRadius += TestDestroy;
        MapOptions.OnOverlayColorChanged += OverlayColourChanged;

        innerRadius.SetActive(true);
        falloffRadius.SetActive(true);
        // Both circles take the overlay colour's RGB but a fixed alpha, so the map under them
        // stays visible.
        Color ic = MapOptions.overlayColor["Ambience"];
        ic = new Color(ic.r, ic.g, ic.b, 0.28627452f);
        Color lc = MapOptions.overlayColor["AmbienceAlt"];
        lc = new Color(lc.r, lc.g, lc.b, 0.28627452f);

        innerRadius.GetComponent<SpriteRenderer>().color = ic;
        falloffRadius.GetComponent<SpriteRenderer>().color = lc;
        activeThroughSelection = false;
        SetValues();
        Move();
    }

    void SetValues()
    {
        // The scale is the diameter divided by 2.56. For example, a Radius of 5 gives 10 / 2.56 =
        // 3.90625 on every axis.
        innerRadius.transform.localScale = Vector3.one * myPreset.Ambience.Radius * 2 / 2.56f;

        falloffRadius.transform.localScale = Vector3.one * myPreset.Ambience.FalloffRadius * 2 / 2.56f;
    }

    void OverlayColourChanged(string overlay, Color c)
    {
        if(overlay == "Ambience")
        {
            Color i = MapOptions.overlayColor["Ambience"];
            i = new Color(i.r, i.g, i.b, 0.28627452f);
            innerRadius.GetComponent<SpriteRenderer>().color = i;
        }
        if (overlay == "AmbienceAlt")
        {
            Color l = MapOptions.overlayColor["AmbienceAlt"];
            l = new Color(l.r, l.g, l.b, 0.28627452f);
            falloffRadius.GetComponent<SpriteRenderer>().color = l;
        }
    }

    void Move()
    {
        transform.position = myPreset.Position.ToVector2();
    }

    /// <summary>
    /// This parameterless overload matches the preset's event signatures and forwards to Unity's
    /// Destroy for the whole GameObject.
    /// </summary>
    void Destroy()
    {
        Destroy(gameObject);
    }

    void TestDestroy(bool val)
    {
        // Only a false value removes the indicator. A true value leaves it as it is.
        if (!val)
        {
            Destroy();
        }
    }

    void OnDestroy()
    {
        myPreset.Ambience.OnAmbienceValuesChanged -= SetValues;
        myPreset.OnTransformUpdated -= Move;
        myPreset.OnDeselected -= Destroy;
        myPreset.OnDeselectedUI -= Destroy;
        myPreset.OnCondemned -= Destroy;
        myPreset.Ambience.OnShowAmbienceRadius -= TestDestroy;
        MapOptions.OnOverlayColorChanged -= OverlayColourChanged;
    }
}
