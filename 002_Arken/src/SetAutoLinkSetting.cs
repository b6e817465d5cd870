using UnityEngine;

using static ArkenIndexItem;

// Holds information on a settings bool
public class SetAutoLinkSetting : MonoBehaviour {

    // The type of content we are dealing with
    public ContentType myContentType;

    // Our toggle
    public ArkenCheckbox myToggle;

    // Just used to verify what the script is attached to
    public string myOption;


    // Get our current bool when starting up
    private void OnEnable() {

        // Not used
        if (myContentType == ContentType.NONE) {

            // If we're autolinking, only the first link created is converted - rest are left as text
            myToggle.isOn = AutoLink.FindFirstLinkOnly;

            }

        else {

            // For real content types the toggle starts from the saved state before its listener is
            // added, so setting isOn here does not write the value back.
            myToggle.isOn = AutoLink.ContentTypeEnabled(myContentType);

            // Add listener
            myToggle.onValueChanged.AddListener(SetAutolinkContentEnabled);

            }

        }


    // Remove listener
    private void OnDisable() {

        // Removing a listener that was never added does nothing, so this is harmless for the NONE
        // toggle.
        myToggle.onValueChanged.RemoveListener(SetAutolinkContentEnabled);

        }


    // Adjust whether content can be found when scanning for keywords
    public void SetAutolinkContentEnabled(bool val) {

        // NONE never reaches here through the listener, because only non-NONE toggles subscribe in
        // OnEnable.
        switch (val) {

            case true:
                
                AutoLink.EnableContentType(myContentType);
                
                break;

            case false:
                
                AutoLink.DisableContentType(myContentType);
                
                break;
            
            }

        }


    // Adjust only finding the first link before finishing scanning
    public void SetFindFirstLinkOnly(bool val) {

        // This is never subscribed in code, so it must be hooked up to the first-link toggle in
        // the inspector.
        AutoLink.SetFindFirstLinkOnly(val);

        }

    }
