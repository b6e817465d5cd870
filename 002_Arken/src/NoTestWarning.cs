/*
 * Shows a chain of yes/no warnings at startup; each refusal leads to a sharper prompt, any
 * acceptance ends the chain, and a fourth refusal quits the application.
 */
using UnityEngine;

public class NoTestWarning : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

        PromptManager.YesNoPrompt("The current beta version is experimental. Content created or modified here may not be compatible with the public Toolkit\n" +
            "If you are intending to play a session, use the PUBLIC stream!\nDo you understand?", ConfirmUnderstanding);

    }

    void ConfirmUnderstanding(bool confirm)
    {
        // Accepting the first or second prompt ends the chain with no thank-you alert; only the
        // third and fourth answers show one.
        if (confirm == false)
        {
            PromptManager.YesNoPrompt("Only run your game with the PUBLIC STREAM!\nDo you understand?", ConfirmUnderstanding2);

        }
    }

    void ConfirmUnderstanding2(bool confirm)
    {
        if (confirm == false)
        {
            PromptManager.YesNoPrompt("If you don't understand, we will have to close the Quavobex Toolkit\nDo you understand?", ConfirmUnderstanding3);

        }
    }

    void ConfirmUnderstanding3(bool confirm)
    {
        if (confirm == false)
        {
            PromptManager.YesNoPrompt("LAST CHANCE\nDo you understand?", ConfirmUnderstanding4);

        }
        else
        {
            PromptManager.AlertPrompt("Thankyou! You may now use the Toolkit as intended :)");
        }
    }

    void ConfirmUnderstanding4(bool confirm)
    {
        if (confirm == false)
        {
           PromptManager.AlertPrompt("Goodbye");
            // Application.Quit has no effect in the Unity editor, so there the chain simply ends.
            Application.Quit();
        }
        else
        {
            PromptManager.AlertPrompt("Thankyou! You may now use the Toolkit as intended :)");
        }
    }
}
