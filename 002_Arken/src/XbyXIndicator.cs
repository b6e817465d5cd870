/*
 * Shows a size or radius readout and destroys its whole object when InputManager raises a cancel.
 */
using UnityEngine;
using TMPro;

public class XbyXIndicator : MonoBehaviour
{
    public TextMeshProUGUI myText;

    // Start is called before the first frame update
    void Start() {
        InputManager.OnCancel += RemoveText;
    }

    private void OnDestroy() {
        InputManager.OnCancel -= RemoveText;
    }

    public void SetValues(float width, float height, float opacity = -1f) {
        myText.text = "";
        // -1 means no opacity was given, so the opacity line is left out; 0.456 prints as "Opa:
        // 46%" because F0 rounds.
        if (opacity != -1f)
            myText.text += "Opa: " + (opacity * 100f).ToString("F0") + "%\n";

        myText.text += "(" + width.ToString() + " x " + height.ToString() + ")";
    }

    public void SetRadius(float radius) {
        // F2 always shows two decimals, so a radius of 2.5 prints as "Radius: 2.50".
        myText.text = "Radius: " + radius.ToString("F2");
    }

    void RemoveText() {
        Destroy(gameObject);
    }
}
