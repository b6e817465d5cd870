/*
 * Shows the trial status box for one product and rebuilds it every frame from network and
 * PackAuthManager state. Update first forces the section visible, then walks a priority chain:
 * offline, products not yet known, known only offline, no trial and not valid, trial running but
 * not purchased, and anything else. Most branches pair one status setter, which sets the label,
 * its colour, the box height and the texture, with one button setter. The button setter picks
 * which of the activate button, the purchase button or the remaining-time text is shown. Branches
 * that call SetNoTrialStatus hide the section again in the same frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrialSectionUI : MonoBehaviour
{
    public GameObject trialSection;
    public DrasavoText trialStatusText;
    public DrasavoText timeRemainingText;
    public GameObject activateTrialButton;
    public GameObject purchaseToolkitButton;

    public Texture2D smallBoxTexture;
    public Texture2D timeRemainingBoxTexture;
    public Texture2D largeBoxTexture;

    public Color unknownStateColour;
    public Color activeStateColour;
    public Color inactiveStateColour;

    public string software;

    /// <summary>
    /// StartTrial sets this and nothing here clears it. Once a trial is requested, the no-trial
    /// branch keeps showing the activating state until PackAuthManager reports the trial as
    /// activated.
    /// </summary>
    private bool startingTrial;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void StartTrial()
    {
        startingTrial = true;
        PackAuthManager.StartProductTrial(software);
    }

    void SetNoTrialStatus()
    {
        // The state is: there is no trial or not online
        trialSection.SetActive(false);
    }

    void SetUnknownStatus()
    {
        trialStatusText.Text = "UNKNOWN";
        trialStatusText.ignoreUIColours = true;
        trialStatusText.color = unknownStateColour;
        timeRemainingText.Text = "Connecting to server...";
        // The 175-high small box holds a single status line. SetInactiveStatus grows it to 300 for
        // the states that are paired with a button.
        trialSection.GetComponent<RectTransform>().sizeDelta = new Vector2(1100, 175);
        trialSection.GetComponent<DrasavoUIRawImage>().texture = smallBoxTexture;
    }
    /// <summary>
    /// Unlike SetUnknownStatus, this leaves timeRemainingText as it was, and the SetNoButtons call
    /// after it makes that text visible.
    /// </summary>
    void SetStartingTrialStatus()
    {
        trialStatusText.Text = "ACTIVATING";
        trialStatusText.ignoreUIColours = true;
        trialStatusText.color = unknownStateColour;
        trialSection.GetComponent<RectTransform>().sizeDelta = new Vector2(1100, 175);
        trialSection.GetComponent<DrasavoUIRawImage>().texture = smallBoxTexture;
    }

    void SetActiveStatus()
    {
        trialStatusText.Text = "ACTIVE";
        trialStatusText.ignoreUIColours = true;
        trialStatusText.color = Color.green;
        trialSection.GetComponent<RectTransform>().sizeDelta = new Vector2(1100, 175);
        // The remaining-time text itself is filled in by Update right after the setters run.
        trialSection.GetComponent<DrasavoUIRawImage>().texture = timeRemainingBoxTexture;
    }
    void SetInactiveStatus()
    {
        trialStatusText.Text = "INACTIVE";
        trialStatusText.ignoreUIColours = true;
        trialStatusText.color = DrasavoColor.TabOnColor;
        // Clears the time text, which both button setters used with this state then hide.
        timeRemainingText.Text = "";
        trialSection.GetComponent<RectTransform>().sizeDelta = new Vector2(1100, 300);
        trialSection.GetComponent<DrasavoUIRawImage>().texture = largeBoxTexture;

        // Update calls this on every frame while the state is inactive, so this message repeats
        // once per frame.
        Debug.Log("Inactive state!");
    }

    void SetNoButtons()
    {
        activateTrialButton.SetActive(false);
        purchaseToolkitButton.SetActive(false);
        timeRemainingText.gameObject.SetActive(true);
    }
    void SetActivateTrial()
    {
        activateTrialButton.SetActive(true);
        purchaseToolkitButton.SetActive(false);
        timeRemainingText.gameObject.SetActive(false);
    }
    void SetPurchaseToolkit()
    {
        activateTrialButton.SetActive(false);
        purchaseToolkitButton.SetActive(true);
        timeRemainingText.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Turned on first so each branch starts from a visible section. The no-trial branches
        // switch it off again within the same Update.
        trialSection.SetActive(true);

        if (!NetworkTest.connected)
        {
            // Offline, only the section is hidden, and the buttons keep whatever state they last
            // had.
            SetNoTrialStatus();
        }
        else if (!PackAuthManager.ProductsKnown())
        {
            // We assume this is going to discover everything
            SetNoTrialStatus();
            // While products are still unknown, both buttons are hidden and the remaining-time
            // text is turned on, although the section itself is hidden.
            SetNoButtons();
        }
        else if (!PackAuthManager.ProductsKnownOnline())
        {
            // We assume if we know everything offline (over one state) we pass no trial state
            if (PackAuthManager.ItemIsValid(software))
            {
                // A product that is already valid offline needs no trial box while online
                // confirmation is still pending.
                SetNoTrialStatus();                              
            }
            else
            {               
                SetUnknownStatus();
                SetNoButtons();
            }            
        }
        else if (!PackAuthManager.TrialHasBeenActivated(software) && !PackAuthManager.ItemIsValid(software))
        {
            // This section is a non authenticated pack with no trial activated previously (can be started now by button click)
            if (startingTrial)
            {
                SetStartingTrialStatus();
                SetNoButtons();
            }
            else
            {
                SetInactiveStatus();
                SetActivateTrial();
            }
        }
        else if (PackAuthManager.TrialHasBeenActivated(software) && !PackAuthManager.ItemPurchased(software))
        {
            // This section is a non authenticated pack with a trial activated already
            if (PackAuthManager.GetTrialSecondsRemaining(software) > 0)
            {
                // A trial with time left shows ACTIVE and the countdown but no buttons.
                SetActiveStatus();
                SetNoButtons();
                timeRemainingText.Text = Utilities.GetTimeStringHrMinForSeconds(PackAuthManager.GetTrialSecondsRemaining(software), false);
            }
            else
            {
                // An activated trial that has run out and was not purchased offers the purchase
                // button instead of the activate button.
                SetInactiveStatus();
                SetPurchaseToolkit();
            }
        }
        else
        {
            // Otherwise we just want no trial status and options
            SetNoTrialStatus();
        }
    }
}
