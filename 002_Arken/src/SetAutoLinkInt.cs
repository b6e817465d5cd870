using UnityEngine;

// A field that can be changed to manipulate variables between 1-100
public class SetAutoLinkInt : MonoBehaviour {

    // Our input field we modify
    public ArkenInputField myInput;

    // This reference shold determine what we change
    public string myVariable;

    
    public void OnEnable() {

        // The field shows the stored minimum each time it becomes visible, so a rejected entry is
        // never kept.
        myInput.text = AutoLink.MinimumContentLength.ToString();

        }

    // Call this from unity UI elements
    public void SetValue(string val) {

        // If we can parse our integer value, save it
        if (!int.TryParse(val, out int value)) {

            // Text that does not parse is ignored, leaving the stored minimum as it was.
            return;

            }

        // Limit minimum length to be at least 1
        if (value <= 0) {

            // Needs to be atleast 1
            myInput.text = "1";
            // Zero and negative values are raised to 1, and the field is corrected to match.
            value = 1;

            }

        AutoLink.SetMinimumContentLength(value);

        }

    }
