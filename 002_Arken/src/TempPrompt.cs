/*
 * Timed message that sizes itself to its text and destroys itself after the given number of
 * seconds.
 */
using System.Collections;
using TMPro;
using UnityEngine;
public class TempPrompt : MonoBehaviour {
    public DrasavoText promptText;

    public event VoidEvent OnPromptClosed;

    public void Initialize(string value,float duration) {
        transform.localPosition = Vector2.zero;
        promptText.Text = value;
        SetSize();
        StartCoroutine(SetSizeAfterOneFrame());
        StartCoroutine(ClosePromptDelay(duration));
    }

    void SetSize() {
        Vector2 size = promptText.GetComponent<RectTransform>().sizeDelta * promptText.transform.localScale.x;
        // Adds 100 by 40 of padding to the scaled text size, e.g. text 200×30 at scale 0.5 gives
        // 200×55. SetSize runs again a frame later to follow the text's updated rect.
        GetComponent<RectTransform>().sizeDelta = new Vector2(size.x + 100, size.y + 40);
        promptText.enabled = true;
    }
    System.Collections.IEnumerator SetSizeAfterOneFrame() {
        yield return null;
        SetSize();
    }
    System.Collections.IEnumerator ClosePromptDelay(float duration) {
        yield return new WaitForSeconds(duration);
        Destroy(this.gameObject);
    }
}
