/*
 * Animates a new-pack notification icon until the pointer hovers over it, then hides it and
 * records it in the config. The Animation coroutine sets a phase that Update reads every frame.
 * Each cycle waits a second, plays the sound on the first cycle only, shows the wave at 0.8 scale,
 * tilts the icon one way for 0.2 seconds and back for 0.2 seconds, then hides the wave a second
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class NewPackPrompt : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    private int phase;
    private bool hovered;
    private bool soundPlayed;
    public bool stopOnHover = true;
    public Image wave;
    public string myNotification;
    /// <summary>
    /// The wave's starting color, captured in Start; each cycle restores the wave's alpha from it.
    /// </summary>
    private Color c;

    void Start()
    {
        phase = 0;
        hovered = false;
        soundPlayed = false;
        c = wave.color;
        StartCoroutine(Animation());
    }

    void Update()
    {
        // At 120 degrees per second for 0.2 seconds the icon turns about 24 degrees, phase 2 turns
        // it back, and the reset to zero in the coroutine removes drift from frame timing.
        if (phase == 1)
        {
            transform.localEulerAngles += new Vector3(0, 0, 120) * Time.deltaTime;
        }
        if (phase == 2)
        {
            transform.localEulerAngles -= new Vector3(0, 0, 120) * Time.deltaTime;
        }
        // The wave loses one unit of alpha and gains 0.3 of scale per second, so over its 1.4
        // visible seconds it grows from 0.8 to about 1.22.
        wave.color = new Color(c.r, c.g, c.b, wave.color.a - Time.deltaTime);
        wave.transform.localScale += Vector3.one * Time.deltaTime * 0.3f;
    }

    private IEnumerator Animation()
    {
        // Hover is checked only at the top of the loop, so the current cycle always runs to its
        // end.
        while (!hovered)
        {
            yield return new WaitForSeconds(1f);
            phase = 1;
            if (!soundPlayed)
            {
                GetComponent<AudioSource>().Play();
                soundPlayed = true;
            }
            wave.gameObject.SetActive(true);
            wave.color = c;
            wave.transform.localScale = Vector3.one * 0.8f;
            yield return new WaitForSeconds(0.2f);
            phase = 2;
            yield return new WaitForSeconds(0.2f);
            phase = 0;
            transform.localEulerAngles = new Vector3(0, 0, 0);
            yield return new WaitForSeconds(1f);
            wave.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Moving the pointer off the icon dismisses it, unless stopOnHover is off.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (stopOnHover)
        {
            StopNotification();
        }
    }

    /// <summary>
    /// Hides the icon and stores true in the config under the key held in myNotification.
    /// </summary>
    public void StopNotification()
    {
        gameObject.SetActive(false);
        ConfigFileManager.SetConfigVariable(myNotification, true);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovered = true;
    }
}
