/*
 * Shows a centred message prompt like the plain alert prompt, with a checkbox that, when ticked at
 * close, records in the config file that this named message should not be shown again. Initialize
 * subscribes ClosePrompt to InputManager.OnEnter, and subscribes ManualUpdate to
 * EverythingManager.OnUpdate only when the text has link tags; OnDestroy detaches both and reports
 * the original text. While the text has links, ManualUpdate and lastHighlightedLink bracket and
 * recolour the hovered link each frame, and a left click on a link opens it when its id contains
 * "://".
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DontShowAgainAlertPrompt : MonoBehaviour, IPointerClickHandler
{
    public DrasavoText promptText;
    public DrasavoCheckbox dontShowAgainToggle;

    /// <summary>
    /// Name given to Initialize, used to build the config key written when the checkbox is ticked.
    /// </summary>
    string messageTitle;
    /// <summary>
    /// Original message text, reported through OnPromptClosedString without hover brackets.
    /// </summary>
    string myText;

    public event VoidEvent OnPromptClosed;
    public event StringEvent OnPromptClosedString;

    public void Initialize(string value, string promptName, System.Action action = null)
    {
        transform.localPosition = Vector2.zero;
        myText = value;
        promptText.Text = value;
        messageTitle = promptName;
        InputManager.OnEnter += ClosePrompt;

        if (action != null)
        {
            // Assigned rather than added, so this action replaces any handlers already on
            // OnPromptClosed.
            OnPromptClosed = new VoidEvent(action);
        }

        // Only texts with a link tag need per-frame hover tracking.
        if (value.Contains("<link="))
        {
            EverythingManager.OnUpdate += ManualUpdate;
        }

    }

    public void ClosePrompt()
    {
        if(dontShowAgainToggle.isOn)
        {
            // Stores true under "dontshow|" plus the prompt name, for example "dontshow|Welcome"
            // for a prompt named "Welcome". This happens only in ClosePrompt, so a prompt
            // destroyed any other way records nothing.
            ConfigFileManager.SetConfigVariable("dontshow|" + messageTitle, true);
        }

        // The callback fires immediately; destruction follows one frame later.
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
        // Raised on destruction, whatever caused it.
        OnPromptClosedString?.Invoke(myText);
    }

    void LinkColourSet()
    {
        for (int i = 0; i < promptText.textInfo.linkCount; i++)
        {
            SetLinkToColor(i, UISettings.UILightColor);
        }
    }

    void ManualUpdate()
    {
        // -1 here means the mouse is over no link.
        int intersectingLink = TMP_TextUtilities.FindIntersectingLink(promptText, Input.mousePosition, Camera.main);

        if (intersectingLink == -1)
        {
            // Every link goes back to the light colour while nothing is hovered.
            LinkColourSet();
        }

        if (intersectingLink != -1)
        {
            // Switching straight from one link to another spends one frame removing the old
            // brackets and a second frame adding the new ones.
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
                // The link just left is recoloured light and, since intersectingLink is -1 here,
                // its brackets are removed.
                SetLinkToColor(lastHighlightedLink, UISettings.UILightColor);

                if (intersectingLink != lastHighlightedLink)
                {
                    LinkUnhighlighted(lastHighlightedLink);
                }
            }

        }

        // Remembered so the next frame can tell entering, staying on and leaving a link apart.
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

            // Any click on a link plays the click sound; only ids containing "://" are opened with
            // Application.OpenURL.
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
    /// Link bracketed on the previous frame, or -1; starts at -1 so the first hover counts as new.
    /// </summary>
    int lastHighlightedLink = -1;

    /// <summary>
    /// Inserts "]" at the link start plus id length, text length and 16 before inserting "[" at the
    /// link start, so the first insertion does not shift the second index. Plays the hover sound,
    /// then replaces the text.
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
    /// Undoes LinkHighlighted by removing the character at the same end offset, then the one just
    /// before the link's first character.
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
    /// Recolours each visible character of the link, plus a '[' directly before and a ']' directly
    /// after it, by writing all four of its vertex colours. Only negative character indices are
    /// skipped; for example, a link starting at character 0 skips i = -1.
    /// </summary>
    System.Collections.Generic.List<Color32[]> SetLinkToColor(int linkIndex, UnityEngine.Color32 color)
    {
        TMP_LinkInfo linkInfo = promptText.textInfo.linkInfo[linkIndex];

        System.Collections.Generic.List<Color32[]> old = new System.Collections.Generic.List<Color32[]>();

        for (int i = -1; i < linkInfo.linkTextLength + 1; i++)
        {
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;
            if (characterIndex < 0)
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
