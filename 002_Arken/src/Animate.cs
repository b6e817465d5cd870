/*
 * Cycles myImage through the frames list, advancing one sprite per rendered frame and wrapping
 * back to the first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Animate : MonoBehaviour
{
    public Image myImage;
    public List<Sprite> frames; 

    int currentFrame;

    void Update()
    {
        currentFrame = (currentFrame + 1) % frames.Count;
        myImage.sprite = frames[currentFrame];
    }
}
