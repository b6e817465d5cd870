/*
 * Shows a text message centred in its parent. ClosePrompt destroys the object one frame later
 * through a coroutine, so the current frame finishes with it still present.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class ListPrompt : MonoBehaviour {
    public TextMeshProUGUI promptText;
 
    public void Initialize(string value) {
        transform.localPosition = Vector2.zero;
        promptText.text = value;
    }
    public void ClosePrompt() {
        StartCoroutine(ClosePromptDelay());
    }
    IEnumerator ClosePromptDelay() {
        yield return null;
        Destroy(this.gameObject);
    }
}
