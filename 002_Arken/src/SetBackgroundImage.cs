/*
 * At start, picks a random texture for the sibling BackgroundImageScale. The integer Random.Range
 * excludes its upper bound, so any index from 0 to Count−1 can be chosen. An empty list throws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SetBackgroundImage : MonoBehaviour
{

    public List<Texture2D> textures;

    void Start()
    {
        GetComponent<BackgroundImageScale>().texture = textures[Random.Range(0, textures.Count)];
    }
}
