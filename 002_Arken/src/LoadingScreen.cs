/*
 * Chooses which screen replaces the loading screen once network and pack-authorization results
 * arrive. OnEnable either decides at once or subscribes to the network and pack events and starts
 * a five-second failsafe. Each event handler records its result and calls SetCorrectScreen, which
 * hides every target screen, picks the ones to show and stops the failsafe.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    public GameObject toolkitScreen;
    public GameObject softwareTab;
    public GameObject trialActivateScreen;
    public GameObject trialCompleteScreen;
    public GameObject serverErrorScreen;

    bool packsAuthenticated;
    bool packsAuthenticatedOffline;

    private void OnEnable()
    {
        if (NetworkTest.connected && PackAuthManager.productsKnownOnline){
            SetCorrectScreen(true);
        }
        else{
            // Subscribes to the network result only if no test has finished yet; the handler
            // unsubscribes itself on its first call.
            if (!NetworkTest._testedConnection){
                NetworkTest.OnNetworkConnectivity += SetCorrectScreen;
            }

            if (!PackAuthManager.productsKnownOnline){
                PackAuthManager.OnPacksAuthorizedOnline += PacksAuthenticated;
            }

            PackAuthManager.OnPacksAuthorized += PackAuthorizedOffline;

            StartCoroutine(LoadingFailsafe());
        }
    }

    /// <summary>
    /// If nothing stops this within five seconds, the loading screen hides itself and shows the
    /// toolkit screen regardless of any results.
    /// </summary>
    IEnumerator LoadingFailsafe(){
        yield return new WaitForSeconds(5f);
        gameObject.SetActive(false);
        toolkitScreen.SetActive(true);
    }

    void SetCorrectScreen(bool networkConnected){
        NetworkTest.OnNetworkConnectivity -= SetCorrectScreen;
        toolkitScreen.SetActive(false);
        softwareTab.SetActive(false);
        trialActivateScreen.SetActive(false);
        trialCompleteScreen.SetActive(false);
        serverErrorScreen.SetActive(false);

        // Offline with offline authorization shows the toolkit and software tab and hides the
        // loading screen, then still falls through to the checks below.
        if(!networkConnected && packsAuthenticatedOffline){
            gameObject.SetActive(false);
            toolkitScreen.SetActive(true);
            softwareTab.SetActive(true);
        }

		// On the online path a product error wins, then a purchased toolkit pack, then an
		// activated trial (the trial-complete screen at zero or fewer seconds), otherwise the
		// trial activation screen. Offline, it just shows the toolkit.
		if (packsAuthenticated){
			if (networkConnected)
			{
                if(PackAuthManager.productError){
                    serverErrorScreen.SetActive(true);
                }
                else if (PackAuthManager.PackAuthenticated("MastersToolkit"))
                {
                    if (PackAuthManager.PackPurchased("MastersToolkit"))
                    {
                        toolkitScreen.SetActive(true);
                        softwareTab.SetActive(true);
                    }
                    else if (PackAuthManager.TrialHasBeenActivated("MastersToolkit"))
                    {
                        if (PackAuthManager.GetTrialSecondsRemaining("MastersToolkit") <= 0)
                        {
                            trialCompleteScreen.SetActive(true);
                            softwareTab.SetActive(false);
                        }
                        else
                        {
                            toolkitScreen.SetActive(true);
                            softwareTab.SetActive(true);
                        }
                    }
                    else
                    {
                        trialActivateScreen.SetActive(true);
                    }
                }
                else
                {
                    trialActivateScreen.SetActive(true);
                }
			}
			else
			{
				toolkitScreen.SetActive(true);
				softwareTab.SetActive(true);
			}
            // After any branch under packsAuthenticated, the loading screen hides and the toolkit
            // screen is switched on as well.
            gameObject.SetActive(false);
            toolkitScreen.SetActive(true);
        }

        // Cancels the failsafe coroutine so it can't override the choice made here.
        StopAllCoroutines();
    }

    void PacksAuthenticated(){
        packsAuthenticated = true;
        SetCorrectScreen(true);
    }
    void PackAuthorizedOffline()
    {
        packsAuthenticatedOffline = true;
        SetCorrectScreen(NetworkTest.connected);
    }
}
