/*
 * Drives a trial-activation panel for the product named by software: a button click starts the
 * trial, and events from PackAuthManager move the panel on. StartTrial locks the button into an
 * activating look and asks PackAuthManager to begin the trial. A successful OnTrialActivated shows
 * success for half a second, then hides the panel and opens the software toolkit menu.
 * OnPacksAuthorizedOnline does the same hide-and-open step when an unpurchased trial still has
 * time left. Each frame, Update writes the remaining time as hours and minutes, and once it
 * reaches zero it shows the loading screen in place of the trial text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrialSectionNew : MonoBehaviour
{
    public GameObject trialSection;
    public GameObject trialTextSection;

    public DrasavoTextImageButton trialActivateButton;
    public LeftSideMenu mainMenu;

    public DrasavoText timeRemainingText;

    public GameObject loadingScreen;

    public string software;

    private bool startingTrial;

    public Color unknownStateColour;
    public Color activeStateColour;
    public Color inactiveStateColour;

    // Start is called before the first frame update
    void Start()
    {
        // Subscribing in Start means this panel does not see events raised before its first frame.
        PackAuthManager.OnTrialActivated += TrialActivatedState;
        PackAuthManager.OnPacksAuthorizedOnline += TestTrialTextState;
    }

    public void StartTrial()
    {
        startingTrial = true;

        // The button is made non-interactable so the trial cannot be requested twice while
        // PackAuthManager is working on it.
        trialActivateButton.Text = "ACTIVATING";
        trialActivateButton.interactable = false;
        trialActivateButton.SetDefaultColour(unknownStateColour);
        trialActivateButton.RefreshButton();

        PackAuthManager.StartProductTrial(software);
    }
    void TestTrialTextState()
    {       
        if (PackAuthManager.TrialHasBeenActivated(software) && !PackAuthManager.ItemPurchased(software))
        {
            // These states span the trial activation OR if the player goes here while already having an active trial            

            if (PackAuthManager.GetTrialSecondsRemaining(software) > 0)
            {
                // Active trial state - no need for action prompt, just show text                
                trialTextSection.SetActive(true);

                // The activeSelf check keeps the toolkit menu from being reopened every time
                // online authorization is reported again.
                if (trialSection.activeSelf)
                {
                    trialSection.SetActive(false);
                    LeftSideMenu.instance.OpenMenu(LeftSideMenu.T2Menus.SoftwareToolkit);
                }
            }            
        }
    }
    void TrialActivatedState(bool successful)
    {
        if (successful)
        {
            StartCoroutine(TrialSuccessful());
        }
        else
        {
            // Shouldn't really need to do anything here, since we can go back to the inactive state
        }
    }
    IEnumerator TrialSuccessful()
    {
        trialActivateButton.Text = "SUCCESS!";
        trialActivateButton.SetDefaultColour(activeStateColour);
        trialActivateButton.RefreshButton();
        // Half a second lets the SUCCESS label be seen before the panel is hidden.
        yield return new WaitForSeconds(0.5f);

        trialSection.SetActive(false);
        mainMenu.OpenMenu(LeftSideMenu.T2Menus.SoftwareToolkit);
    }

    private void Update()
    {
        if (PackAuthManager.TrialHasBeenActivated(software) && !PackAuthManager.ItemPurchased(software))
        {
            if (PackAuthManager.GetTrialSecondsRemaining(software) > 0)
            {
                // This runs every frame, so the shown time follows the countdown without a
                // separate timer.
                timeRemainingText.Text = Utilities.GetTimeStringHrMinForSeconds(PackAuthManager.GetTrialSecondsRemaining(software), false);
            }
            else
            {
                // The activeSelf guard makes the switch to the loading screen happen once, not on
                // every frame after expiry.
                if (!loadingScreen.activeSelf)
                {
                    loadingScreen.SetActive(true);
                    trialTextSection.SetActive(false);                 
                }
            }
        }
    }
}
