/*
 * Plays a sprite flipbook by showing the next sprite from allAnims each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpdateAnimation : MonoBehaviour
{
    public List<Sprite> allAnims;

    int currentFrame;

    void Start()
    {
        currentFrame = 0;
    }

    void Update()
    {        
        // The first frame shows index 1, so four sprites cycle through 1, 2, 3, 0.
        currentFrame = ++currentFrame % allAnims.Count;
        GetComponent<DrasavoUIImage>().sprite = allAnims[currentFrame];
    }
}
