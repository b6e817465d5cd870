/*
 * Builds and tears down the Syrinscape browsing UI. SyrinscapeOpened toggles a run of soundset
 * buttons placed right after this object inside packContentPanel, and the soundset buttons then
 * insert mood buttons into that same run. When a soundset is selected, its standard and global
 * elements become buttons, split between the ambient panel and the element canvas, and the sender
 * is asked for the global volume. Disabling the object clears the element panels and removes that
 * run.
 */
using System;
using UnityEngine;

public class SyrinscapeUIManager : MonoBehaviour
{
    public Transform elementButtonCanvas;

    public Transform packContentPanel;

    public Transform musicPanel;

    public Transform ambientPanel;

    public Transform tracksPanel;

    /// <summary>
    /// Performs the network calls: the global volume fetch after a soundset is chosen, and the icon
    /// downloads requested through LoadTexture.
    /// </summary>
    public SyrinscapeSender sender;

    private void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so the panels react to soundset selection
        // even while this object is disabled.
        SyrinscapeManager.OnSoundsetSelected += new SyrinscapeSoundsetEvent(this.SoundsetSelected);
    }

    private void OnDestroy()
    {
        SyrinscapeManager.OnSoundsetSelected -= new SyrinscapeSoundsetEvent(this.SoundsetSelected);
    }

    private void OnDisable()
    {
        this.ClearUI();
        // This object's own sibling index is used to index packContentPanel, which requires this
        // object to be a child of that panel, with the soundset run starting just after it.
        int i = base.transform.GetSiblingIndex() + 1;
        // Destroy is deferred to the end of the frame, so the children keep their indices while i
        // steps forward over the whole run.
        while (this.packContentPanel.GetChild(i).GetComponent<SyrinscapeSoundsetButton>() || this.packContentPanel.GetChild(i).GetComponent<SyrinscapeMoodButton>())
        {
            UnityEngine.Object.Destroy(this.packContentPanel.GetChild(i).gameObject);
            i++;
        }
    }

    /// <summary>
    /// The log reports the soundset's name and its counts of global and standard elements before
    /// the panels are rebuilt.
    /// </summary>
    private void SoundsetSelected(SyrinscapeSoundset soundset)
    {
        Debug.Log(string.Concat(new string[]
        {
            "Soundset selected: ",
            soundset.Name,
            "\nNo of global elements: ",
            soundset.GlobalElements.Count.ToString(),
            "\nNo of standard elements: ",
            soundset.Elements.Count.ToString()
        }));
        this.ClearUI();
        // Standard elements are added before global ones, so within each panel they come first.
        foreach (SyrinscapeElement syrinscapeElement in soundset.Elements)
        {
            this.CreateCorrectElementButton(syrinscapeElement);
        }
        foreach (SyrinscapeElement syrinscapeElement in soundset.GlobalElements)
        {
            this.CreateCorrectElementButton(syrinscapeElement);
        }
        // The global volume is fetched again each time a soundset is selected.
        this.sender.GetGlobalVol();
    }

    private void ClearUI()
    {
        // While no soundset is selected, nothing is cleared; the four panels are emptied only once
        // one has been chosen.
        if (SyrinscapeManager._selectedSoundset != null)
        {
            UIUtilities.ClearButtons(this.musicPanel, new string[0]);
            UIUtilities.ClearButtons(this.tracksPanel, new string[0]);
            UIUtilities.ClearButtons(this.ambientPanel, new string[0]);
            UIUtilities.ClearButtons(this.elementButtonCanvas, new string[0]);
        }
    }

    private void PlaySyrinscapeObject(SyrinscapeObject ssObj)
    {
        this.sender.PlaySyrinscapeObject(ssObj);
    }

    private void CreateCorrectElementButton(SyrinscapeElement element)
    {
        // music and sfx elements go to the ambient panel as SyrinscapeAmbienceButton instances.
        // oneshot and every other type become SyrinscapeElementButton instances on the element
        // canvas.
        switch (element.EType)
        {
            case SyrinscapeElement.ElementType.music:
                this.CreateElementAmbientButton(element);
                return;
            case SyrinscapeElement.ElementType.oneshot:
                this.CreateElementButton(element);
                return;
            case SyrinscapeElement.ElementType.sfx:
                this.CreateElementAmbientButton(element);
                return;
            default:
                this.CreateElementButton(element);
                return;
        }
    }

    /// <summary>
    /// Instantiates the generic element button prefab under the element canvas and binds it to the
    /// element.
    /// </summary>
    private void CreateElementButton(SyrinscapeElement element)
    {
        (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Music/Syrinscape/ElementButton"), this.elementButtonCanvas) as GameObject).GetComponent<SyrinscapeElementButton>().Initialize(element);
    }

    /// <summary>
    /// Instantiates the SFX element button prefab under the ambient panel and binds its
    /// SyrinscapeAmbienceButton to the element.
    /// </summary>
    private void CreateElementAmbientButton(SyrinscapeElement element)
    {
        (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Music/Syrinscape/SyrinscapeSFXElementButton"), this.ambientPanel) as GameObject).GetComponent<SyrinscapeAmbienceButton>().Initialize(element);
    }

    /// <summary>
    /// Builds an element button under the music panel rather than the element canvas.
    /// </summary>
    private void CreateElementMusicButton(SyrinscapeElement element)
    {
        (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Music/Syrinscape/ElementButton"), this.musicPanel) as GameObject).GetComponent<SyrinscapeElementButton>().Initialize(element);
    }

    /// <summary>
    /// Forwards an icon request to the sender, which downloads the texture and sets it on the
    /// element.
    /// </summary>
    public void LoadTexture(SyrinscapeElement element)
    {
        this.sender.GetElementIcon(element);
    }

    public void SyrinscapeOpened()
    {
        int siblingIndex = base.transform.GetSiblingIndex() + 1;
        // A soundset or mood button right after this object means the list is open, so this call
        // closes it; otherwise the call opens it.
        if (this.packContentPanel.GetChild(siblingIndex).GetComponent<SyrinscapeSoundsetButton>() || this.packContentPanel.GetChild(siblingIndex).GetComponent<SyrinscapeMoodButton>())
        {
            // ClearUI runs before the run is destroyed, so the element panels empty along with it.
            this.ClearUI();
            while (this.packContentPanel.GetChild(siblingIndex).GetComponent<SyrinscapeSoundsetButton>() || this.packContentPanel.GetChild(siblingIndex).GetComponent<SyrinscapeMoodButton>())
            {
                // As in OnDisable, the deferred Destroy keeps indices stable while siblingIndex
                // walks the run.
                UnityEngine.Object.Destroy(this.packContentPanel.GetChild(siblingIndex).gameObject);
                siblingIndex++;
            }
            return;
        }
        // The reminder is shown each time the list is opened.
        PromptManager.AlertPrompt("Remember to have your Syrinscape Online Player running!");
        foreach (SyrinscapeSoundset syrinscapeSoundset in SyrinscapeManager.AllSoundsets)
        {
            GameObject soundsetButton = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Music/Syrinscape/SoundsetButton"), this.packContentPanel) as GameObject;
            soundsetButton.GetComponent<SyrinscapeSoundsetButton>().Initialize(syrinscapeSoundset);
            // The index advances after each insertion, so the buttons keep AllSoundsets order;
            // with this object at index 3, three soundsets land at 4, 5 and 6.
            soundsetButton.transform.SetSiblingIndex(siblingIndex);
            siblingIndex++;
        }
    }
}
