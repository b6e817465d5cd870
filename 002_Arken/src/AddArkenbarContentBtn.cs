/*
 * Opens a right-click menu with three kinds of bar entry and turns the chosen one into a string
 * entry appended to the end of DrasavoBar. The pressed-button handler is attached to a static
 * event only while the menu is open. It is detached either when a button is pressed or when the
 * menu closes, so later menus elsewhere do not reach it. Headings and dividers are stored with an
 * "ARKENBAR|" prefix, and links are stored exactly as typed.
 */
using System;
using UnityEngine;

public class AddArkenbarContentBtn : MonoBehaviour
{
    public void Selected()
    {
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Add Arkenbar content");
        menu.SetCustomButton("Divider", new RightClickProperty("CreateArkenbarDivider"));
        menu.SetCustomButton("Heading", new RightClickProperty("CreateArkenbarHeading"));
        menu.SetCustomButton("Website link", new RightClickProperty("CreateWebsiteLink"));

        RightClickButton2.OnButtonPressed += ProcessRightClick;
        menu.OnMenuClosed += RCMenuClosed;
    }

    void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    public void ProcessRightClick(RightClickProperty p)
    {
        // Detach before acting so the static event cannot call this handler a second time for this
        // menu.
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        switch (p.Command)
        {
            case "CreateWebsiteLink":
                PromptManager.InputPrompt("Enter a website link", ConfirmWebsiteLink);
                break;
            case "CreateArkenbarDivider":
                CreateArkenbarDivider();
                break;
            case "CreateArkenbarHeading":
                PromptManager.InputPrompt("Enter heading text", ConfirmArkenbarHeading);
                break;
        }
    }
        
    

    private void ConfirmWebsiteLink(string link)
    {
        // Cancelled or empty input adds nothing.
        if (string.IsNullOrEmpty(link))
        {
            return;
        }

        // Only a "://" is required. This is also the marker that DrasavoBar uses to recognise web
        // links.
        if(!link.Contains("://"))
        {
            PromptManager.TempPrompt("Links must contain ://", 1.5f);
            return;
        }

        // LastOrder is the current entry count, so the new entry goes after every existing one;
        // with 3 entries it gets order 3.
        DrasavoBar.instance.AddButton(link, DrasavoBar.instance.LastOrder);
    }
    private void CreateArkenbarDivider()
    {
        DrasavoBar.instance.AddButton("ARKENBAR|DIVIDER", DrasavoBar.instance.LastOrder);
    }

    private void ConfirmArkenbarHeading(string heading)
    {
        if (string.IsNullOrEmpty(heading))
        {
            return;
        }
        // The heading text follows the prefix, so the heading "Maps" is stored as "ARKENBAR|Maps".
        DrasavoBar.instance.AddButton("ARKENBAR|" + heading, DrasavoBar.instance.LastOrder);
    }
}
