/*
 * One shortcut button tied to a content link. ButtonPressed processes the link, a left drag
 * creates a draggable, and a right-click opens a menu for removing the shortcut. Initialize must
 * run first: it stores the link, order and owner, sets the icon and tooltip, and subscribes to the
 * static right-click event that OnDestroy unsubscribes from.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class T2MenuShortcutButton : MonoBehaviour, IDragHandler, IPointerClickHandler
{
    private string myLinkedContent;
    private string contentType;
    private int myOrder;
    private T2MenuShortcuts holder;
    public PassClickToOther passthrough;

    public void Initialize(string contentLink, int order, T2MenuShortcuts t2)
    {
        myLinkedContent = contentLink;
        this.myOrder = order;
        contentType = "CartographerPanel";

        holder = t2;

        transform.GetChild(0).GetComponent<DrasavoUIRawImage>().texture = TextureReference.instance.GetT2Icon(contentLink);
        // contentType is always "CartographerPanel" here, so the tooltip reads that label, then a
        // newline, then the link.
        transform.GetChild(0).GetComponent<TooltipTextObject>().highlightText = (string.IsNullOrEmpty(contentType) ? "" : contentType + "\n") + contentLink;

        RightClickButton2.OnButtonPressed += ProcessRightClick;

        // Mouse-down events caught by the passthrough are routed to OnPointerClick, so a
        // right-click there also opens the menu.
        passthrough.MouseDownSubscribe(OnPointerClick);
    }

    public int Order
    {
        get
        {
            return myOrder;
        }
    }

    public T2MenuShortcuts Holder
    {
        get
        {
            return holder;
        }
    }

    public void ButtonPressed()
    {
        ContentLinkManager.ProcessLink(myLinkedContent);
    }

    public void OnDrag(PointerEventData eventData)
    {
        //Check that mouse is left
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        if (UIUtilities.CreateDraggable(myLinkedContent))
        {
            DraggedContent.OnContentDropped += ContentDropped;
        }
    }

    /// <summary>
    /// Reacts only when its own link is dropped; a value of -1 removes this button from DrasavoBar
    /// by its order.
    /// </summary>
    void ContentDropped(ContentItem item, int value)
    {

        Debug.Log(item.FilePath + " - " + myLinkedContent);
        if (item.FilePath == myLinkedContent)
        {
            DraggedContent.OnContentDropped -= ContentDropped;

            if (value == -1)
            {
                DrasavoBar.instance.RemoveButton(myOrder);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            UIUtilities.RightClickMenu("Shortcut").SetCustomButton("Remove shortcut", new RightClickProperty("Remove shortcut", new ContentItem(FilePathLocation.dataPath + myLinkedContent, null, false), null));
        }
    }

    private void ProcessRightClick(RightClickProperty prop)
    {
        // Every shortcut button receives each right-click command, so the path check limits
        // removal to the button whose link matches.
        if(prop.Command == "Remove shortcut" && prop.Data.FilePath == myLinkedContent)
        {
            T3ShortcutManager.RemoveButton(myLinkedContent);

        }
    }

    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }
}
