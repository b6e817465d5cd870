/*
 * Collapses and expands two side menus, T1 and T2. Each change animates the menu width between 120
 * and 400 over about ten frames, shows or hides the menu's text objects, and updates the arrow
 * sprite and tooltip. Awake restores the collapsible setting and the collapsed states from the
 * config. ProcessCommand routes hotkey commands to the same methods. The toggle and "All" methods
 * store the collapsed flags back to the config. A static instance lets other code call these
 * methods and read whether the T2 and T3 menus are open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExpandContractSideMenu : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one reachable here.
    /// </summary>
    public static ExpandContractSideMenu instance;
    public ArkenUIImage t1CollapseArrow, t2CollapseArrow;
    public Sprite expandSprite, contractSprite;
    public RectTransform sideMenuT1, sideMenuT2;
    public List<GameObject> t1TextContent, t2TextContent;
    /// <summary>
    /// t1Collapsed and t2Collapsed hold the toggle state; collapsing is true only while a contract
    /// animation runs.
    /// </summary>
    public bool t1Collapsed, t2Collapsed, collapsing;
    public GameObject t3ContentPanel;
    public ArkenCheckbox sideMenusCollapsibleToggle;

    void Awake() {
        instance = this;
        // The same config value is read twice: once for the checkbox and once to apply it to the
        // arrows.
        sideMenusCollapsibleToggle.isOn = ConfigFileManager.GetVariable("SideMenusCollapsible", false);
        SetMenusCollapsible(ConfigFileManager.GetVariable("SideMenusCollapsible", false));

        // A menu restored as collapsed runs the contract animation, which always starts from width
        // 400.
        if (ConfigFileManager.GetVariable("T1MenuCollapsed", false)) {
            t1Collapsed = true;
            ContractT1();
        }
        if (ConfigFileManager.GetVariable("T2MenuCollapsed", false)) {
            t2Collapsed = true;
            ContractT2();
        }
    }

    private void Start() {
        InputManager.OnHotkeyPressed += ProcessCommand;
    }

    private void OnDestroy() {
        InputManager.OnHotkeyPressed -= ProcessCommand;
    }

    /// <summary>
    /// Commands must match these strings exactly; others are ignored. The Open and Close commands
    /// call the expand and contract methods directly, so t1Collapsed, t2Collapsed and the stored
    /// config keep their previous values.
    /// </summary>
    private void ProcessCommand(string cmd) {
        switch (cmd) {
            case "Toggle T1 Menu":
                ToggleT1Collapse();
                break;
            case "Open T1 Menu":
                ExpandT1();
                break;
            case "Close T1 Menu":
                ContractT1();
                break;
            case "Toggle T2 Menu":
                ToggleT2Collapse();
                break;
            case "Open T2 Menu":
                ExpandT2();
                break;
            case "Close T2 Menu":
                ContractT2();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Turns the arrow images and their "CollapseMenuButton" children on or off and stores the
    /// setting; it does not change whether a menu is collapsed.
    /// </summary>
    public void SetMenusCollapsible(bool val) {
        bool collapsible = val;

        t1CollapseArrow.enabled = collapsible;
        t1CollapseArrow.transform.Find("CollapseMenuButton").gameObject.SetActive(collapsible);
        t2CollapseArrow.enabled = collapsible;
        t2CollapseArrow.transform.Find("CollapseMenuButton").gameObject.SetActive(collapsible);
        ConfigFileManager.SetConfigVariable("SideMenusCollapsible", val);
    }
    /// <summary>
    /// activeInHierarchy also turns false when a parent is inactive, so both the object and its
    /// parents must be active.
    /// </summary>
    public bool T2MenuOpen {
        get {
            return sideMenuT2.gameObject.activeSelf && sideMenuT2.gameObject.activeInHierarchy;
        }
    }

    public bool T3MenuOpen {
        get {
            return t3ContentPanel.activeSelf && t3ContentPanel.activeInHierarchy;
        }
    }

    /// <summary>
    /// Flips the flag first, runs the matching animation, and then stores the new flag.
    /// </summary>
    public void ToggleT1Collapse() {
        t1Collapsed = !t1Collapsed;
        if (t1Collapsed) {
            ContractT1();
        } else {
            ExpandT1();
        }
        ConfigFileManager.SetConfigVariable("T1MenuCollapsed", t1Collapsed);
    }

    public void ToggleT2Collapse() {
        t2Collapsed = !t2Collapsed;
        if (t2Collapsed) {
            ContractT2();
        } else {
            ExpandT2();
        }
        ConfigFileManager.SetConfigVariable("T2MenuCollapsed", t2Collapsed);
    }

    /// <summary>
    /// Stores both menus as expanded in the config but leaves t1Collapsed and t2Collapsed
    /// unchanged.
    /// </summary>
    public void ExpandAll() {
        ExpandT1();
        ExpandT2();
        ConfigFileManager.SetConfigVariable("T1MenuCollapsed", false);
        ConfigFileManager.SetConfigVariable("T2MenuCollapsed", false);
    }

    public void ExpandT1() {
        t1CollapseArrow.sprite = expandSprite;
        foreach (GameObject go in t1TextContent) {
            go.SetActive(true);
        }
        t1CollapseArrow.sprite = contractSprite;
        t1CollapseArrow.GetComponent<TooltipTextObject>().SetHighlightText("Contract side menu");
        StartCoroutine(ExpandT1Menu());
    }

    IEnumerator ExpandT1Menu() {
        // i rises by 0.1 per frame, so the width moves through 120, 148, 176 and so on (i = 0.5
        // gives 260) for about ten frames.
        for (float i = 0; i < 1; i += 0.1f) {
            yield return null;
            sideMenuT1.GetComponent<ArkenUIImage>().SetOriginalSize(Mathf.Lerp(120, 400, i), sideMenuT1.sizeDelta.y);
        }
        // The loop stops before i reaches 1, so this sets the exact final width of 400.
        sideMenuT1.GetComponent<ArkenUIImage>().SetOriginalSize(400, sideMenuT1.sizeDelta.y);
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }

    public void ExpandT2() {
        t2CollapseArrow.sprite = expandSprite;
        foreach (GameObject go in t2TextContent) {
            go.SetActive(true);
        }
        t2CollapseArrow.sprite = contractSprite;
        t2CollapseArrow.GetComponent<TooltipTextObject>().SetHighlightText("Contract side menu");
        StartCoroutine(ExpandT2Menu());
    }

    IEnumerator ExpandT2Menu() {
        for (float i = 0; i < 1; i += 0.1f) {
            yield return null;
            sideMenuT2.GetComponent<ArkenUIImage>().SetOriginalSize(Mathf.Lerp(120, 400, i), sideMenuT2.sizeDelta.y);
        }
        sideMenuT2.GetComponent<ArkenUIImage>().SetOriginalSize(400, sideMenuT2.sizeDelta.y);
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }

    public void ContractAll() {
        ContractT1();
        ContractT2();
        ConfigFileManager.SetConfigVariable("T1MenuCollapsed", true);
        ConfigFileManager.SetConfigVariable("T2MenuCollapsed", true);
    }

    /// <summary>
    /// Unlike ContractT1 and ContractT2, this does not change the arrow sprites or the t1Collapsed
    /// and t2Collapsed fields, but it still stores both menus as collapsed.
    /// </summary>
    public void ForceContractAll() {
        foreach (GameObject go in t1TextContent) {
            go.SetActive(false);
        }
        foreach (GameObject go in t2TextContent) {
            go.SetActive(false);
        }
        t1CollapseArrow.GetComponent<TooltipTextObject>().SetHighlightText("Expand side menu");
        t2CollapseArrow.GetComponent<TooltipTextObject>().SetHighlightText("Expand side menu");
        StartCoroutine(ContractT1Menu());
        StartCoroutine(ContractT2Menu());
        ConfigFileManager.SetConfigVariable("T1MenuCollapsed", true);
        ConfigFileManager.SetConfigVariable("T2MenuCollapsed", true);
    }

    public void ContractT1() {
        t1CollapseArrow.sprite = expandSprite;
        foreach (GameObject go in t1TextContent) {
            go.SetActive(false);
        }
        t1CollapseArrow.sprite = expandSprite;
        t1CollapseArrow.GetComponent<TooltipTextObject>().SetHighlightText("Expand side menu");
        StartCoroutine(ContractT1Menu());
    }

    IEnumerator ContractT1Menu() {
        collapsing = true;
        for (float i = 0; i < 1; i += 0.1f) {
            yield return null;
            // Width runs from 400 down toward 120; i = 0.5 gives 260, and the line after the loop
            // sets exactly 120.
            sideMenuT1.GetComponent<ArkenUIImage>().SetOriginalSize(Mathf.Lerp(400, 120, i), sideMenuT1.sizeDelta.y);
        }
        sideMenuT1.GetComponent<ArkenUIImage>().SetOriginalSize(120, sideMenuT1.sizeDelta.y);
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
        collapsing = false;
    }

    public void ContractT2() {
        t2CollapseArrow.sprite = expandSprite;
        foreach (GameObject go in t2TextContent) {
            go.SetActive(false);
        }
        t2CollapseArrow.sprite = expandSprite;
        t2CollapseArrow.GetComponent<TooltipTextObject>().SetHighlightText("Expand side menu");
        StartCoroutine(ContractT2Menu());
    }

    IEnumerator ContractT2Menu() {
        collapsing = true;
        for (float i = 0; i < 1; i += 0.1f) {
            yield return null;
            sideMenuT2.GetComponent<ArkenUIImage>().SetOriginalSize(Mathf.Lerp(400, 120, i), sideMenuT2.sizeDelta.y);
        }
        sideMenuT2.GetComponent<ArkenUIImage>().SetOriginalSize(120, sideMenuT2.sizeDelta.y);
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
        collapsing = false;
    }
}
