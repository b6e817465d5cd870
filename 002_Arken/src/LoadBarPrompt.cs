/*
 * Progress bar popup with a title and a status line. The setters only store values; Update copies
 * them to the slider and writes "status\ncurrent/max" every frame, so changes show on the next
 * frame.
 */
using UnityEngine;

public class LoadBarPrompt : MonoBehaviour
{
    public DrasavoText titleText;
    public DrasavoSlider progressBar;
    public DrasavoText statusText;
    int maxValue;
    int currentValue;
    string status;

    public void Initialize(int max, string title)
    {
        Debug.Log("Loadbar initialized!");
        maxValue = max;
        titleText.Text = title;
        statusText.Text = "";
        currentValue = 0;
        progressBar.maxValue = maxValue;
        progressBar.value = currentValue;
    }

    private void Update()
    {
        progressBar.value = currentValue;
        progressBar.maxValue = maxValue;
        statusText.SetTextNoEvent(status + "\n" + currentValue.ToString() + "/" + maxValue.ToString());
    }

    public void SetStatusText(string text)
    {
        status = text;
    }

    public void SetPercentage(float percentage)
    {
        // Truncates toward zero, e.g. max 7 at 0.5 gives 3.5, stored as 3.
        currentValue = (int)(maxValue * percentage);
    }

    public void AddCurrentValue(int count)
    {
        currentValue += count;
    }
    public void AddToMaxValue(int count)
    {
        maxValue += count;
    }
    public void SetMaxValue(int count)
    {
        maxValue = count;
    }

    public void SetCurrentValue(int count)
    {
        currentValue = count;
    }

    public void Abort()
    {
        // Destroys the whole prompt; PromptManager.CloseLoadbar calls this and then drops its
        // reference.
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}
