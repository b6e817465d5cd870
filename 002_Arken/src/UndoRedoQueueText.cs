/*
 * Shows the undo and redo queue sizes as "undo / redo", for example "3 / 1", and refreshes
 * whenever MapActionManager reports a queue change.
 */
using UnityEngine;
using TMPro;

public class UndoRedoQueueText : MonoBehaviour
{
    public DrasavoText myText;

    // Start is called before the first frame update
    void Start() {
        MapActionManager.OnUndoRedoQueueUpdated += UpdateText;
        UpdateText();
    }

    void UpdateText() {
        myText.Text = MapActionManager.UndoQueueSize.ToString() + " / " + MapActionManager.RedoQueueSize.ToString();
    }

    void OnDestroy() {
        MapActionManager.OnUndoRedoQueueUpdated -= UpdateText;
    }
}
