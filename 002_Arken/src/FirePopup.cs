/*
 * Shows a test alert prompt each time Space is pressed.
 */
using UnityEngine;

public class FirePopup : MonoBehaviour
{
    private void Update() {
        if(Input.GetKeyDown(KeyCode.Space)) {
            PromptManager.AlertPrompt("Test");
        }
    }
}
