/*
 * Notification toast that counts down, fades and destroys itself, with hoverable, clickable links
 * in its text. ManualUpdate runs from EverythingManager.OnUpdate. While the pointer is outside, it
 * spends promptDuration seconds, then lowers the CanvasGroup alpha to zero and destroys the
 * object. PointerEntered restores full alpha and the timer. The hovered link is recoloured and
 * wrapped in '[' ']' by editing the text, and a left click passes the link ID to
 * ContentLinkManager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
public class TempPromptObject : MonoBehaviour,IPointerClickHandler {

    public DrasavoText promptText;
    public CanvasGroup g;
    public DrasavoSlider timeRemainingSlider;

    float promptDuration = 3;
    float timeRemaining = -1;
    bool fade;


    /// <summary>
    /// Index of the link under the pointer on the previous frame, or -1; ManualUpdate compares it
    /// with the current one to add or remove brackets.
    /// </summary>
    int lastHighlightedLink = -1;
    bool pointerInside;
    public void Initialize(string text) {
        Debug.Log("Notification created with text: " + text);
        fade = false;
        promptText.Text = text;
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
        timeRemaining = promptDuration;
        EverythingManager.OnUpdate += ManualUpdate;
    }

    void LinkColourSet() {
        for (int l = 0; l < promptText.textInfo.linkCount; l++) {
            SetLinkToColor(l,UISettings.UILightColor);
        }
    }
    void ManualUpdate() {
        if (!pointerInside) {
            timeRemaining -= Time.deltaTime;
            // The slider shows elapsed time, e.g. with a 3 s duration and 1.2 s left it reads 1.8.
            timeRemainingSlider.value = promptDuration - timeRemaining;
            if (timeRemaining <= 0) {
                fade = true;
            }
        }
        if (fade) {
            // Alpha falls by one per second, so a fully opaque toast fades out in about one
            // second.
            g.alpha -= Time.deltaTime;
        }
        if (g.alpha <= 0) {
            // Unsubscribe before destroying so the static event stops calling this object.
            EverythingManager.OnUpdate -= ManualUpdate;
            Destroy(this.gameObject);
        }
        
        //Link highlighting
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(promptText, Input.mousePosition, Camera.main);
        if(linkIndex == -1) {
            // With no link under the pointer, every link returns to the light colour.
            LinkColourSet();
        }
            if (linkIndex != -1) {
                if (linkIndex != lastHighlightedLink) {
                    if (lastHighlightedLink != -1) {
                        // Drop the old brackets first; the new link is bracketed next frame once the text info is rebuilt.
                        LinkUnhighlighted(lastHighlightedLink);
                        lastHighlightedLink = -1;
                        return;
                    }
                    LinkHighlighted(linkIndex);
                }
                SetLinkToColor(linkIndex, UISettings.UIHighlightColor);
            }
            else if (lastHighlightedLink != -1) {
                SetLinkToColor(lastHighlightedLink, UISettings.UILightColor);
                if (linkIndex != lastHighlightedLink) {
                    LinkUnhighlighted(lastHighlightedLink);
                    
                }
            }
        lastHighlightedLink = linkIndex;
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Left) {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(promptText, Input.mousePosition, Camera.main);
            if (linkIndex != -1) { // was a link clicked?
                TMP_LinkInfo linkInfo = promptText.textInfo.linkInfo[linkIndex];

                ContentLinkManager.ProcessLink(linkInfo.GetLinkID());
                UISoundManager.PlaySound(UISoundManager.SoundType.Click, InputManager.mousePosition.x);
            }
        }
    }
    void LinkHighlighted(int linkIndex) {
        TMP_LinkInfo e = promptText.textInfo.linkInfo[linkIndex];
        string text = promptText.Text;
        // ']' is inserted before '[' because inserting '[' first would shift the later position by
        // one.
        text = text.Insert(e.linkTextfirstCharacterIndex + e.linkIdLength + e.linkTextLength + 16, "]");
        text = text.Insert(e.linkTextfirstCharacterIndex, "[");
        UISoundManager.PlaySound(UISoundManager.SoundType.Hover, InputManager.mousePosition.x);
        promptText.Text = text;
    }
    void LinkUnhighlighted(int linkIndex) {
        TMP_LinkInfo e = promptText.textInfo.linkInfo[linkIndex];
        string text = promptText.Text;
        text = text.Remove(e.linkTextfirstCharacterIndex + e.linkIdLength + e.linkTextLength + 16, 1);
        // Once the '[' is in the rebuilt text, the link starts one character later, so the bracket
        // sits at the first index minus one. The later ']' is removed first so this index stays
        // valid.
        text = text.Remove(e.linkTextfirstCharacterIndex - 1, 1);
        promptText.Text = text;
    }

    List<Color32[]> SetLinkToColor(int linkIndex, Color32 color) {
        TMP_LinkInfo linkInfo = promptText.textInfo.linkInfo[linkIndex];
        List<Color32[]> originalColors = new List<Color32[]>();
        // Covers one character before and one after the link text. These are recoloured only when
        // they are the '[' and ']' brackets, so the brackets take the link colour; indices outside
        // the text are skipped.
        for (int i = -1; i < linkInfo.linkTextLength+1; i++) { 
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;
            if (characterIndex < 0 || characterIndex >= promptText.textInfo.characterCount) {
                continue;
            }

            TMP_CharacterInfo charInfo = promptText.textInfo.characterInfo[characterIndex];
            if ((i == -1 && charInfo.character != '[') || (i == linkInfo.linkTextLength && charInfo.character != ']')) {
                continue;
            }
            int meshIndex = charInfo.materialReferenceIndex;
            int vertexIndex = charInfo.vertexIndex;

            // Get the vertex colors of the mesh used by this text element (character or sprite).
            Color32[] vertexColors = promptText.textInfo.meshInfo[meshIndex].colors32;
            originalColors.Add(vertexColors);
            // Only change the vertex color if the text element is visible.
            if (charInfo.isVisible) {
                // Fill the vertex colors with highlight color.
                vertexColors[vertexIndex + 0] = color;
                vertexColors[vertexIndex + 1] = color;
                vertexColors[vertexIndex + 2] = color;
                vertexColors[vertexIndex + 3] = color;
            }
        }

        // Update the mesh based on the new vertex color information.
        promptText.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        return originalColors;
    }
        public void PointerEntered() {
        // Hovering cancels any fade, restores full opacity and restarts the countdown;
        // PointerExited lets it run again from the full duration.
        StopAllCoroutines();
        fade = false;
        g.alpha = 1;
        pointerInside = true;
        timeRemaining = promptDuration;
        timeRemainingSlider.value = 0;

    }
    public void PointerExited() {
        pointerInside = false;
    }

}
