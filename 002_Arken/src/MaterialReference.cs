/*
 * Scene singleton that Awake sets; GetMaterial returns the single tile material whatever content
 * type is asked for.
 */
using UnityEngine;

public class MaterialReference : MonoBehaviour
{

    public static MaterialReference instance;
    public Material singleTileMaterial;
    
    void Awake()   
    {
        instance = this;
    }

    public Material GetMaterial(string contentType) {
        return singleTileMaterial;
    }

}
