/*
 * Loads sceneToLoad additively when the attached Button is clicked. The loading flag ignores
 * clicks until the coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadScene : MonoBehaviour
{
    public string sceneToLoad;
    public string panelName;
    public Canvas mainMenuCanvas;
    private Canvas c;
    bool loading;
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(ButtonPressed);
    }

    void ButtonPressed()
    {
        if (!loading)
        {
            loading = true;
            StartCoroutine(LoadModule());
        }
    }

    IEnumerator LoadModule()
    {
        // The additive load happens only when the scene is not already loaded. Otherwise the
        // panelName object is found by name, and its Canvas is cached in c on the first such
        // click.
        if (!SceneManager.GetSceneByName(sceneToLoad).isLoaded)
        {
            var async = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);
            // The coroutine waits here until the async load completes, so loading stays true for
            // the whole load.
            yield return async;
        }
        else
        {
            if(c == null)
            {
                c = GameObject.Find(panelName).GetComponent<Canvas>();
            }
        }
        loading = false;
    }
}
