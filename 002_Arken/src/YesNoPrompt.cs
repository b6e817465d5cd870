/*
 * Yes/no question popup: Enter and the Y key answer true and N answers false, with the keys polled
 * each frame through EverythingManager.OnUpdate. The answer goes to the caller's method once, and
 * the object is destroyed a frame later. OnDestroy unsubscribes both events and reports the
 * question text via OnPromptClosed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
public class YesNoPrompt : MonoBehaviour {
    public DrasavoText promptText;
    public event BoolEvent OnPromptAnswered;
    public event StringEvent OnPromptClosed;
    string myText;
    public void Initialize(string value,System.Action<bool> resultMethod) {
        transform.localPosition = Vector2.zero;
        myText = value;
        promptText.Text = value;
        InputManager.OnEnter += YesAnswer;
        EverythingManager.OnUpdate += ManualUpdate;
        if(resultMethod != null) {
            OnPromptAnswered += resultMethod.Invoke;
        }
    }
    void ManualUpdate() {
        if (Input.GetKeyDown(KeyCode.Y)) {
            AnswerPrompt(true);
        }
        if (Input.GetKeyDown(KeyCode.N)) {
            AnswerPrompt(false);
        }
    }
    void YesAnswer() {
        AnswerPrompt(true);
    }
    public void AnswerPrompt(bool value) {
        if (OnPromptAnswered != null) {
            OnPromptAnswered(value);
        }
        // A key pressed before destruction finds the event cleared, so the caller is not answered
        // twice.
        OnPromptAnswered = null;
        StartCoroutine(CloseAfterOneFrame());
    }
    System.Collections.IEnumerator CloseAfterOneFrame() {
        yield return null;
        Destroy(this.gameObject);
    }
    void OnDestroy() {
        InputManager.OnEnter -= YesAnswer;
        EverythingManager.OnUpdate -= ManualUpdate;
        if (OnPromptClosed != null) {
            OnPromptClosed(myText);
        }
    }
}
