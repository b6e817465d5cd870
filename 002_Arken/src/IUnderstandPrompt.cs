/*
 * Two keyboard-aware prompt panels. The first shows text, which may contain clickable links, plus
 * a confirm button. The button and the Enter key stay enabled only while Understood(true) is in
 * effect. The result goes to callers through OnPromptAnswered, which is cleared after one answer,
 * and the panel is then hidden so it can be used again. Each frame, a link hit test recolours link
 * characters and plays a hover sound, and clicking a link that starts with "http" opens it. The
 * second prompt takes Y, N or Enter: a yes answer opens a URL through a sibling component, and
 * either answer destroys the prompt.
 */
using Quavobex.Launcher;
using Quavobex.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class IUnderstandPrompt : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Index of the link under the mouse in the previous frame, or -1 for none. Update compares
    /// against it so the hover sound plays once on entering a link, not every frame.
    /// </summary>
    private int lastHighlightedLink = -1;
    public ArkenText promptText;
    public TextButton confirmButton;

    /// <summary>
    /// Handlers from both Initialize overloads build up here. AnswerPrompt fires them once and then
    /// sets the event to null, so they do not fire again for a later answer.
    /// </summary>
    public event BoolEvent OnPromptAnswered;

    /// <summary>
    /// Recentres the panel and sets both texts. The layout refresh is deferred by a coroutine. The
    /// callback is added, not substituted, so two Initialize calls before an answer invoke both
    /// callbacks.
    /// </summary>
    public void Initialize(string value, string confirmButtonText, Action<bool> resultMethod)
    {
        transform.localPosition = Vector2.zero;
        
        promptText.Text = value;
        confirmButton.Text = confirmButtonText;

        StartCoroutine(RefreshUI());

        if (resultMethod != null)
        {
            OnPromptAnswered += resultMethod.Invoke;
        }
    }

    public void Initialize(Action<bool> resultMethod)
    {
        if (resultMethod != null)
        {
            OnPromptAnswered += resultMethod.Invoke;
        }
    }

    IEnumerator RefreshUI()
    {
        // Waits one frame so the refresh runs after the newly assigned text has been updated.
        yield return null;
        UIUtilities.RefreshLayout(GetComponent<RectTransform>());
    }

    void YesAnswer()
    {
        AnswerPrompt(true);
    }

    /// <summary>
    /// Enables the confirm button and registers Enter as a yes answer. Two true calls register
    /// YesAnswer twice, while one false call removes only one copy.
    /// </summary>
    public void Understood(bool val)
    {
        confirmButton.interactable = val;
        if (val)
            InputManager.OnEnter += YesAnswer;
        else
            InputManager.OnEnter -= YesAnswer;
    }

    /// <summary>
    /// Hides the panel with SetActive(false) rather than destroying it. Enter is unhooked here, so
    /// a hidden prompt no longer answers the key.
    /// </summary>
    public void AnswerPrompt(bool value)
    {
        if (OnPromptAnswered != null)
            OnPromptAnswered(value);

        OnPromptAnswered = null;
        InputManager.OnEnter -= YesAnswer;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// InputManager.OnEnter is accessed through the class, so without this the event would keep
    /// calling into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        InputManager.OnEnter -= YesAnswer;
    }

    /// <summary>
    /// Resets every link in the text to the normal light colour. Update calls this each frame while
    /// the mouse is over no link.
    /// </summary>
    void LinkColourSet()
    {
        for (int i = 0; i < promptText.textInfo.linkCount; i++)
        {
            SetLinkToColor(i, UISettings.UILightColor);
        }
    }

    /// <summary>
    /// Example: the mouse moves off link 2. linkIndex is -1, so all links are reset, link 2 is set
    /// to light again, LinkUnhighlighted(2) runs, and lastHighlightedLink becomes -1. Moving back
    /// onto a link plays the hover sound once, then recolours that link every frame.
    /// </summary>
    void Update()
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(promptText, Input.mousePosition, Camera.main);
        if (linkIndex == -1)
        {
            LinkColourSet();
        }

        if (linkIndex != -1)
        {
            if (linkIndex != lastHighlightedLink)
            {
                LinkHighlighted(linkIndex);
            }

            SetLinkToColor(linkIndex, UISettings.UIHighlightColor);
        }
        else if (lastHighlightedLink != -1)
        {
            SetLinkToColor(lastHighlightedLink, UISettings.UILightColor);
            if (linkIndex != lastHighlightedLink)
            {
                LinkUnhighlighted(lastHighlightedLink);
            }
        }

        lastHighlightedLink = linkIndex;
    }
    

    public void OnPointerClick(PointerEventData eventData)
    {
        // Button 0 is the left mouse button. Link IDs that do not start with "http" only play the
        // click sound.
        if (eventData.button == 0)
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(promptText, Input.mousePosition, Camera.main);
            if (linkIndex != -1)
            { // was a link clicked?
                TMP_LinkInfo linkInfo = promptText.textInfo.linkInfo[linkIndex];
                if (linkInfo.GetLinkID().StartsWith("http"))
                {
                    Application.OpenURL(linkInfo.GetLinkID());
                }

                UISoundManager.PlaySound(UISoundManager.SoundType.Click, InputManager.mousePosition.x);
            }
        }
    }

    void LinkHighlighted(int linkIndex)
    {
        UISoundManager.PlaySound(UISoundManager.SoundType.Hover, InputManager.mousePosition.x);
    }

    void LinkUnhighlighted(int linkIndex)
    {

    }

    // Method to change the vertex color of character that belong to a link.
    List<Color32[]> SetLinkToColor(int linkIndex, Color32 color)
    {
        // TMP stores each visible character as a quad of four vertices, starting at vertexIndex in
        // the colour array of its material's mesh. Changes are made in place and pushed to the
        // mesh by UpdateVertexData.
        TMP_LinkInfo linkInfo = promptText.textInfo.linkInfo[linkIndex];
        List<Color32[]> oldVertexColors = new List<Color32[]>();

        // One extra character so that string end is included in the loop
        for (int i=0; i < linkInfo.linkTextLength + 1; i++)
        {
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;
            TMP_CharacterInfo c = promptText.textInfo.characterInfo[characterIndex];

            int meshIndex = c.materialReferenceIndex;
            int vertexIndex = c.vertexIndex;

            Color32[] vertexColors = promptText.textInfo.meshInfo[meshIndex].colors32;
            oldVertexColors.Add(vertexColors);

            // Characters without a quad, such as spaces, are skipped so that their vertex slots
            // are not overwritten.
            if (c.isVisible)
            {
                vertexColors[vertexIndex + 0] = color;
                vertexColors[vertexIndex + 1] = color;
                vertexColors[vertexIndex + 2] = color;
                vertexColors[vertexIndex + 3] = color;
            }
        }

        // Update Geometry
        promptText.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        return oldVertexColors;
    }
}

/// <summary>
/// Y, N and Enter are answered through both Update and the OnEnter event. Destroying the prompt
/// runs OnDestroy, which removes the Enter handler added in Initialize.
/// </summary>
public class MacUpdatePrompt : MonoBehaviour
{

    public void Initialize()
    {
        transform.localPosition = Vector2.zero;
        InputManager.OnEnter += YesAnswer;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Y))
        {
            AnswerPrompt(true);
        }
        if (Input.GetKeyDown(KeyCode.N))
        {
            AnswerPrompt(false);
        }
    }

    void YesAnswer()
    {
        AnswerPrompt(true);
    }

    public void AnswerPrompt(bool value)
    {
        if (value)
        {
            // Needs an OpenURL component on the same GameObject.
            GetComponent<OpenURL>().GoToURL();
        }

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        InputManager.OnEnter -= YesAnswer;
    }
}
