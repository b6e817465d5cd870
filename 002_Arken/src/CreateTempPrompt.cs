/*
 * On Space, builds a test message from random capital letters plus a rich-text link, and shows the
 * same text as a temporary prompt and as an alert prompt.
 */
using System;
using UnityEngine;

public class CreateTempPrompt : MonoBehaviour
{
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            string text = "Message ";
            // Integer Random.Range excludes its upper bound, so Range(0, 2) gives 0 or 1 and
            // Range(65, 91) gives 'A' to 'Z'. Each of the ten passes adds a letter half the time,
            // giving zero to ten letters.
            for (int i = 0; i < 10; i++)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    text += (char)UnityEngine.Random.Range(65, 91);
                }
            }

            text += "<link=\"MyAssets/Audio/SFX/Wild west/Locomotive.rwmeta\">link test</link>";
            PromptManager.TempPrompt(text, 0f);
            PromptManager.AlertPrompt(text);
        }
    }

}
