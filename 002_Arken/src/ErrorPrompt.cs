/*
 * Shows an error message with a trimmed stack trace and closes on Enter. Initialize builds the
 * full text and subscribes to Enter. TellMeMore puts that text into the label. Closing destroys
 * the object a frame later, and OnDestroy drops the Enter subscription.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ErrorPrompt : MonoBehaviour {
    public DrasavoText myText;
    public TextButton tellMeMoreBtn;
    string stackTrace;
    public void Initialize(string message, string stack) {
        // Strips each parenthesised span, e.g. "Foo.Bar (System.String) at x" becomes "Foo.Bar  at
        // x"; a '(' with no later ')' ends the loop.
        do {
            int j = stack.IndexOf("(");
            int k = j == -1 ? -1 : stack.IndexOf(")", j);
            if (j != -1 && k != -1) {
                stack = stack.Remove(j, ((k - j) + 1));
            }
            else {
                break;
            }
        } while (stack.IndexOf("(") != -1);
        stackTrace = "Error: " + message + "\n\nWhere was it?\n" + stack;
        InputManager.OnEnter += ClosePrompt;
    }
    public void TellMeMore() {
        myText.Text = stackTrace;
        UIUtilities.RefreshLayoutOneFrameDelay(this.GetComponent<RectTransform>());
    }
    public void ClosePrompt() {
        StartCoroutine(CloseAfterOneFrame());
    }
    System.Collections.IEnumerator CloseAfterOneFrame() {
        yield return null;
        Destroy(this.gameObject);
    }

    public void QuitToolkit() {
        Quit.instance.HardQuit();
    }
    void OnDestroy() {
        InputManager.OnEnter -= ClosePrompt;
    }
}
