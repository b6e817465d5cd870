/*
 * Swaps the save widget's icon to the "save as new" sprite while Shift is held and back when
 * released.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class SaveMapWidgetButton : MonoBehaviour
{
    public Sprite saveMapSprite, saveAsNewMapSprite;

    // Start is called before the first frame update
    void Start()
    {        
        InputManager.OnShiftDown += SetSaveAsNewSprite;
        InputManager.OnShiftUp += SetSaveSprite;
    }

    void SetSaveSprite()
    {
        GetComponent<DrasavoUIImage>().sprite = saveMapSprite;
    }

    void SetSaveAsNewSprite()
    {
        GetComponent<DrasavoUIImage>().sprite = saveAsNewMapSprite;
    }

}
