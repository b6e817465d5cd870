/*
 * A waiting prompt whose main text shows a looping one-to-three-dot animation. Only one is
 * registered in the static slot: Initialize destroys the previous prompt's GameObject before
 * taking its place. The panel is resized to the prompt text every frame. ClosePrompt stops the
 * animation, gives up the slot only if it still holds this prompt, and destroys the object.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class PendingPromptClass : MonoBehaviour
{

    /// <summary>
    /// Only one waiting prompt is tracked at a time; starting a new one destroys the previous one's
    /// GameObject.
    /// </summary>
    public static PendingPromptClass instance;

    /// <summary>
    /// The dots are always appended to this saved text, so they never pile up on the displayed
    /// string.
    /// </summary>
    string originalMainText;

    public ArkenText mainText, promptText;

    public void Initialize(string main, string value)
    {
        if (instance != null)
        {
            // Removes the previous prompt's whole GameObject, not just its component.
            Destroy(instance.gameObject);
        }

        instance = this;

        transform.localPosition = Vector2.zero;
        originalMainText = main;
        mainText.Text = main;
        promptText.Text = value;

        SetSize();

        StartCoroutine(AddDots());
    }

    IEnumerator AddDots()
    {
        int noOfDots = 1;
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            // The first update happens after 0.5 s and shows two dots. The count then runs 3, 1 (3
            // % 3 + 1), 2, and so on. For the first half second the text has no dots.
            noOfDots = (noOfDots % 3) + 1;
            string dots = "";
            for (int i=0; i<noOfDots; i++)
            {
                dots += ".";
            }
            mainText.text = originalMainText + dots;
        }
    }

    private void Update()
    {
        SetSize();
    }

    public void ClosePrompt()
    {
        // A replaced prompt that is closed later does not clear its successor's registration.
        if (instance == this)
        {
            instance = null;
        }

        StopAllCoroutines();
        Destroy(gameObject);
    }

    void SetSize()
    {
        // Both axes are scaled by the x scale, then padding is added. Example: text of 400×60 at
        // scale 0.5 gives 200×30, so the panel becomes 300×70.
        Vector2 textSize = promptText.GetComponent<RectTransform>().sizeDelta * promptText.transform.localScale.x;
        GetComponent<RectTransform>().sizeDelta = new Vector2(textSize.x + 100, textSize.y + 40);
        promptText.enabled = true;
    }

}
