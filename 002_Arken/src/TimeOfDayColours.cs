/*
 * Tints a light from a repeating day gradient according to a 0–1 time of day.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeOfDayColours : MonoBehaviour
{
    public Color nightColor;
    public Color morningColor;
    public Color dayColor;
    public Color eveningColor;

    public Color customColor;

    public Gradient g;

    public Light ambientLight;

    public float timeofDay = 0f;

    private void Start()
    {
        g = new Gradient();
        SetColorkeys();
    }

    /// <summary>
    /// Night sits at both 0 and 1 so the colour wraps at midnight, with morning, day and evening at
    /// the quarters.
    /// </summary>
    void SetColorkeys()
    {
        GradientColorKey[] keys = new GradientColorKey[5];

        keys[0].color = nightColor;
        keys[0].time = 0f;

        keys[1].color = morningColor;
        keys[1].time = 0.25f;

        keys[2].color = dayColor;
        keys[2].time = 0.5f;

        keys[3].color = eveningColor;
        keys[3].time = 0.75f;

        keys[4].color = nightColor;
        keys[4].time = 1f;

        g.colorKeys = keys;

        // Blend mode mixes linearly between neighbouring keys; e.g. 0.375 lies halfway between
        // morning and day.
        g.mode = GradientMode.Blend;
    }

    private void Update()
    {
        // Re-evaluated every frame, so changes to timeofDay or the light show up at once.
        ambientLight.color = g.Evaluate(timeofDay);
    }
}
