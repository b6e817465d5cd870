/*
 * Deactivates itself on enable when the toolkit pack is not authenticated and has zero or fewer
 * trial seconds left.
 */
using UnityEngine;

public class MainWindowSwitch : MonoBehaviour
{
    private void OnEnable() {
        if(!PackAuthManager.PackAuthenticated("MastersToolkit")
           && PackAuthManager.GetTrialSecondsRemaining("MastersToolkit") <= 0){
            gameObject.SetActive(false);
        }
    }
}
