/*
 * Enables the save button once any map has loaded and saves the selected map when pressed.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class SaveMapButton : MonoBehaviour
{   
    // Start is called before the first frame update
    void Start()
    {
        MapManagerUpgrade.OnMapLoaded += MapLoaded;
    }

    void MapLoaded(DrasavoMapUpgrade m)
    {
        GetComponent<Button>().interactable = true;
    }
    
    public void Pressed()
    {
        MapManagerUpgrade.instance.SaveSelectedMap();
    }

}
