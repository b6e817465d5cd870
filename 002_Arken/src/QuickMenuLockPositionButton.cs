/*
 * Highlights this button when the shared lock-position state equals its own myState, refreshing
 * whenever that state changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuickMenuLockPositionButton : MonoBehaviour
{
    public int myState = 0;

    private void OnEnable()
    {
        // Subscribing on enable and refreshing at once keeps the highlight right after the button
        // was hidden.
        MapOptions.OnLockPositionStateChanged += UpdateImage;
        UpdateImage(MapOptions.lockPositionState);
    }

    private void OnDisable()
    {
        MapOptions.OnLockPositionStateChanged -= UpdateImage;
    }

    private void OnDestroy()
    {
        MapOptions.OnLockPositionStateChanged -= UpdateImage;
    }

    public void UpdateImage(int state)
    {
        // Compares with MapOptions.lockPositionState rather than the state passed in.
        GetComponent<DrasavoImageButton>().toggledOn = myState == MapOptions.lockPositionState;
        GetComponent<DrasavoImageButton>().RefreshButton();
    }
}
