using UnityEngine;

/// <summary>
/// Offers to open accessibility settings on first launch.
/// </summary>
public class FirstTimeAccessibility : MonoBehaviour
{
    public CartographerTierMenuActivation leftMenu;

    private void Awake()
    {
        //This is anew feature - we want to resurface the popup for new users even if our installed DB is older
        if(ConfigFileManager.GetVariable("FirstTimeAccessibilityNew", true))
        {
            PromptManager.YesNoPrompt("Welcome to the Quavobex Toolkit!\n\nTo ensure we provide the best experience possible, would you like to\nset your accessibility settings?", OpenAccessibility);
        }
    }

    void OpenAccessibility(bool confirm)
    {
        // Cleared on either answer, so the prompt appears only once. A missing key counts as true.
        ConfigFileManager.SetConfigVariable("FirstTimeAccessibilityNew", false);
        if (confirm)
        {
            leftMenu.OpenMenu(CartographerTierMenuActivation.T2Menus.SettingsAccessibility);
        }
    }
}
