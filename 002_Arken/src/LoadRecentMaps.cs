/*
 * Fills the name field with the last saved map name from PlayerPrefs, or an empty string if none
 * was stored, and calls CreateButtons whenever enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LevelDB;

public class LoadRecentMaps : MonoBehaviour
{
    public Transform mapHolder;
    public TMP_InputField mapNameText;

    public MapManagerUpgrade manager;

    DrasavoMapMeta selectedMap;


    void Start()
    {
        mapNameText.text = PlayerPrefs.GetString("LastSavedMap");
    }

    void OnEnable()
    {
        CreateButtons();
    }

    public void LoadMap()
    {
    }


    void CreateButtons()
    {
    }




    void OnDestroy()
    {
    }
}
