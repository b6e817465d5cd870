/*
 * When the attached Button is clicked, loads sceneToLoad in single mode, replacing the open
 * scenes, unless that scene is already loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadSceneReplace : MonoBehaviour
{
    public string sceneToLoad;


    void Start()
    {
        GetComponent<Button>().onClick.AddListener(ButtonPressed);
    }

    void ButtonPressed()
    {

        if (!SceneManager.GetSceneByName(sceneToLoad).isLoaded)
        {
            SceneManager.LoadScene(sceneToLoad);
        }
    }
}
