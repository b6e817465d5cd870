/*
 * Wipes all PlayerPrefs in Awake and saves, so every run starts from defaults.
 */
using UnityEngine;

public class DeletePlayerPRefs : MonoBehaviour
{
    private void Awake() {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }
}
