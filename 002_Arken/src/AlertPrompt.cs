/*
 * Shows a centred message prompt that closes on Enter and runs an optional callback. When the text
 * holds TextMeshPro link tags, it also turns the hovered link into a highlighted, bracketed entry
 * and opens URL links on left click. Initialize subscribes ClosePrompt to InputManager.OnEnter,
 * and subscribes ManualUpdate to EverythingManager.OnUpdate only for linked text; OnDestroy
 * removes both and reports the original text through OnPromptClosedString. Hover state lives in
 * lastHighlightedLink, which ManualUpdate compares each frame with the link under the mouse to
 * decide when to insert or strip bracket characters and when to recolour link vertices through
 * SetLinkToColor.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AlertPrompt : MonoBehaviour, IPointerClickHandler
{
    public DrasavoText promptText;
    /// <summary>
    /// Keeps the text exactly as passed to Initialize, so OnDestroy reports it without any brackets
    /// added while a link was hovered.
    /// </summary>
    private string myText;

    public event VoidEvent OnPromptClosed;
    public event StringEvent OnPromptClosedString;

    public void Initialize(string value, System.Action action = null)
    {
        transform.localPosition = Vector2.zero;
        myText = value;
        promptText.Text = value;
        InputManager.OnEnter += ClosePrompt;

        if(action != null)
        {
            // Assignment rather than +=, so the given action replaces any handlers already
            // attached to OnPromptClosed.
            OnPromptClosed = new VoidEvent(action);
        }

        // Per-frame hover tracking is only needed when the text has at least one link tag, so
        // plain messages never subscribe ManualUpdate.
        if (value.Contains("<link="))
        {
            EverythingManager.OnUpdate += ManualUpdate;
        }

    }

    public void ClosePrompt()
    {
        // The callback runs right away, while the object itself is destroyed one frame later by
        // CloseAfterOneFrame.
        OnPromptClosed?.Invoke();
        StartCoroutine(CloseAfterOneFrame());
    }
    IEnumerator CloseAfterOneFrame()
    {
        yield return null;
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        InputManager.OnEnter -= ClosePrompt;
        EverythingManager.OnUpdate -= ManualUpdate;
        // Raised from OnDestroy, so listeners hear about the close whichever path destroyed the
        // prompt.
        OnPromptClosedString?.Invoke(myText);
    }

    void LinkColourSet()
    {
        // Resets every link in the current text info to the normal light colour.
        for (int i = 0; i < promptText.textInfo.linkCount; i++)
        {
            SetLinkToColor(i, UISettings.UILightColor);
        }
    }

    void ManualUpdate()
    {
        // Gives the index of the link under the mouse, or -1 when the pointer is over no link.
        int intersectingLink = TMP_TextUtilities.FindIntersectingLink(promptText, Input.mousePosition, Camera.main);

        if (intersectingLink == -1)
        {
            // With no link hovered, all links are repainted light on every frame, which also
            // clears a highlight colour left on any of them.
            LinkColourSet();
        }

        if (intersectingLink != -1)
        {
            // Example: moving from link 0 to link 1 takes two frames. The first strips link 0's
            // brackets and returns with lastHighlightedLink at -1; the second sees 1 != -1,
            // brackets link 1 and paints it.
            if (intersectingLink != lastHighlightedLink)
            {
                if (lastHighlightedLink != -1)
                {
                    // Drop the old brackets first; the new link is bracketed next frame once the text info is rebuilt.
                    LinkUnhighlighted(lastHighlightedLink);
                    lastHighlightedLink = -1;
                    return;
                }
                LinkHighlighted(intersectingLink);
            }

            SetLinkToColor(intersectingLink, UISettings.UIHighlightColor);
        }
        else
        {
            if (lastHighlightedLink != -1)
            {
                // Leaving a link returns its colour to light and removes its brackets;
                // intersectingLink is -1 in this branch, so the inner check passes whenever a link
                // was highlighted.
                SetLinkToColor(lastHighlightedLink, UISettings.UILightColor);

                if (intersectingLink != lastHighlightedLink)
                {
                    LinkUnhighlighted(lastHighlightedLink);
                }
            }

        }

        // Records this frame's link so the next frame can tell entering, staying on and leaving a
        // link apart.
        lastHighlightedLink = intersectingLink;
    }


    /// <summary>
    /// When the link is clicked, do whatever happens on click
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {

            int intersectingLink = TMP_TextUtilities.FindIntersectingLink(promptText, Input.mousePosition, Camera.main);

            // Clicks outside any link are ignored. A link whose id contains "://" is opened as a
            // URL, and a click on any link plays the click sound at the mouse's x position.
            if (intersectingLink != -1)
            {
                TMP_LinkInfo linkInfo = promptText.textInfo.linkInfo[intersectingLink];

                if (linkInfo.GetLinkID().Contains("://"))
                {
                    Application.OpenURL(linkInfo.GetLinkID());
                }

                UISoundManager.PlaySound(UISoundManager.SoundType.Click, InputManager.mousePosition.x);
            }


        }
    }


    /// <summary>
    /// Index of the link under the mouse on the previous frame, -1 for none; starting at -1 makes
    /// the first hovered link count as new.
    /// </summary>
    int lastHighlightedLink = -1;

    /// <summary>
    /// Inserts the closing bracket first, at the link start plus the id length, the text length and
    /// 16, then inserts the opening bracket at the link start. Doing the later position first keeps
    /// the earlier index valid. Plays the hover sound before assigning the new text.
    /// </summary>
    void LinkHighlighted(int linkIndex)
    {
        TMP_LinkInfo highlightedLink = promptText.textInfo.linkInfo[linkIndex];
        string highlightedText = promptText.Text;

        highlightedText = highlightedText.Insert(highlightedLink.linkTextfirstCharacterIndex + highlightedLink.linkIdLength + highlightedLink.linkTextLength + 16, "]");
        highlightedText = highlightedText.Insert(highlightedLink.linkTextfirstCharacterIndex, "[");

        UISoundManager.PlaySound(UISoundManager.SoundType.Hover, InputManager.mousePosition.x);
        promptText.Text = highlightedText;
    }

    /// <summary>
    /// Reverses LinkHighlighted: removes the character at the same computed end offset first, then
    /// the one just before linkTextfirstCharacterIndex, again working from the later position to
    /// the earlier one.
    /// </summary>
    void LinkUnhighlighted(int linkIndex)
    {
        TMP_LinkInfo highlightedLink = promptText.textInfo.linkInfo[linkIndex];
        string highlightedText = promptText.Text;

        highlightedText = highlightedText.Remove(highlightedLink.linkTextfirstCharacterIndex + highlightedLink.linkIdLength + highlightedLink.linkTextLength + 16, 1);
        highlightedText = highlightedText.Remove(highlightedLink.linkTextfirstCharacterIndex - 1, 1);
        promptText.Text = highlightedText;
    }

    /// <summary>
    /// Paints the four vertex colours of each visible link character, plus the character just
    /// before and just after the link when those are '[' and ']'; indices outside the character
    /// range are skipped. Example: a 5-character link starting at character 10 checks characters 9
    /// through 15. The returned list gets one colour array per character processed.
    /// </summary>
    List<Color32[]> SetLinkToColor(int linkIndex, UnityEngine.Color32 color)
    {
        TMP_LinkInfo linkInfo = promptText.textInfo.linkInfo[linkIndex];

        List<Color32[]> old = new List<Color32[]>();

        for (int i = -1; i < linkInfo.linkTextLength + 1; i++)
        {
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;
            if (characterIndex < 0 || characterIndex >= promptText.textInfo.characterCount)
            {
                continue;
            }

            // Get the index of the material / sub text object used by this character.
            TMP_CharacterInfo charInfo = promptText.textInfo.characterInfo[characterIndex];
            if ((i == -1 && charInfo.character != '[') || (i == linkInfo.linkTextLength && charInfo.character != ']'))
            {
                continue;
            }

            int meshIndex = charInfo.materialReferenceIndex;
            int vertexIndex = charInfo.vertexIndex;

            // Get a reference to the vertex color
            Color32[] vertexColors = promptText.textInfo.meshInfo[meshIndex].colors32;

            old.Add(vertexColors);

            if (charInfo.isVisible)
            {
                vertexColors[vertexIndex + 0] = color;
                vertexColors[vertexIndex + 1] = color;
                vertexColors[vertexIndex + 2] = color;
                vertexColors[vertexIndex + 3] = color;
            }
        }

        // Update Geometry
        promptText.UpdateVertexData((TMP_VertexDataUpdateFlags)(byte.MaxValue));

        return old;
    }
}
