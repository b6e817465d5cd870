using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Attach this to any button to enable the UI audio defined in the UISoundManager
/// </summary>
[RequireComponent(typeof(Button))]
public class PlayClickOnButtonClick : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Any exception while wiring up is only logged, so the button stays usable without sound.
        try
        {
            GetComponent<Button>().onClick.AddListener(PlayClickSound);
        }
        catch
        {
            Debug.Log("Button error", gameObject);
        }
    }

    private void PlayClickSound()
    {
        // The x position is passed along with the sound type.
        UISoundManager.PlaySound(UISoundManager.SoundType.Click, transform.position.x);
        // Clearing selection keeps the button from staying highlighted and from taking keyboard
        // submit presses.
        EventSystem.current.SetSelectedGameObject(null);
    }
}
