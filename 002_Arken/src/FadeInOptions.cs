/*
 * Fades the alpha of a list of UI graphics in or out over several frames. FadeIn or FadeOut sets
 * the direction and starts the fade, and Update then moves one shared alpha toward 1 or 0 and
 * writes it to every graphic while keeping each graphic's RGB.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeInOptions : MonoBehaviour
{
    public List<Graphic> menuItems;
    /// <summary>
    /// Alpha shared by all graphics; it starts at 0.
    /// </summary>
    float alpha;
    bool fadeIn, fade;

    private void Start()
    {
        fade = false;
    }

    public void FadeIn()
    {
        fadeIn = true;
        fade = true;
    }

    public void FadeOut()
    {
        fadeIn = false;
        fade = true;
    }

    private void Update()
    {
        if (fade)
        {
            if (fadeIn)
            {
                if (alpha < 1)
                {
                    // At 5 per second a full fade takes about 0.2 seconds; at 60 fps each frame
                    // adds roughly 0.083.
                    alpha += Time.deltaTime * 5f;
                }
                else
                {
                    // The fade stops on the first frame that finds the limit reached, but the
                    // colors are still written on that frame.
                    fade = false;
                }
            }
            else
            {
                if (alpha > 0)
                {
                    alpha -= Time.deltaTime * 5f;
                }
                else
                {
                    fade = false;
                }
            }

            foreach (Graphic g in menuItems)
            {
                g.color = new Color(g.color.r, g.color.g, g.color.b, alpha);
            }

        }
    }

}
