/*
 * A Unity list row for one ambience preset in the mixer. Initialize binds it to a ContentItem
 * holding an AmbiencePreset, copies the preset's name, play state and volume onto the controls,
 * and subscribes to preset, player and window events so the row follows later changes. Play, stop
 * and removal go through the static AmbiencePlayer, and a removal comes back as OnAmbienceRemoved,
 * at which point the row destroys itself. The expandable track list is a separate "nest" object
 * placed as the next sibling in the same layout and filled by a coroutine. Right-click menus share
 * the static RightClickButton2.OnButtonPressed event, so this row attaches its handlers only while
 * its own menu is open.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class AmbienceMixerButton : MonoBehaviour, IDragHandler, IPointerClickHandler
{
    public DrasavoTextImageButton nameText;

    public GameObject playButton;
    public GameObject stopButton;
    public DrasavoSlider volumeSlider;
    public Transform arrow;
    public PassClickToOther nameButtonClick;

    /// <summary>
    /// Expanded track panel; it is non-null exactly while the tracks are showing, and track buttons
    /// go under its first child.
    /// </summary>
    private GameObject nest;
    /// <summary>
    /// The "Add new SFX" button in the nest, kept as the last child so that track buttons added
    /// later appear above it.
    /// </summary>
    private GameObject addNewSFXBtn;

    /// <summary>
    /// Set from outside through SetDivider and destroyed along with this row in OnDestroy.
    /// </summary>
    private GameObject divider;

    ContentItem myPreset;
    public ContentItem MyPreset { get { return myPreset; } }

    /// <summary>
    /// Keeps a second Initialize call from adding the event handlers again; OnDestroy resets it.
    /// </summary>
    [System.NonSerialized] private bool subscribed = false;

    /// <summary>
    /// True once Start has run, so CheckAmbienceWindowClosed can tell apart a row that was
    /// initialized but never started.
    /// </summary>
    private bool hasExisted = false;

    private void Start()
    {
        hasExisted = true;
    }

    /// <summary>
    /// Must run before any other member is used, because nearly every method dereferences myPreset.
    /// </summary>
    public void Initialize(ContentItem mix)
    {
        Debug.Log("Initializing!");
        myPreset = mix;
        AmbiencePreset ambiencePreset = myPreset.Content as AmbiencePreset;

        nameText.Text = ambiencePreset.Name;

        // Random.Range with integers excludes the upper bound, so the suffix runs from 0 to 254.
        // It helps tell rows with the same preset name apart in the hierarchy but is not
        // guaranteed to be unique.
        gameObject.name = "Ambience preset: " + ambiencePreset.Name + " - " + Random.Range(0, 255).ToString();

        playButton.SetActive(!ambiencePreset.Playing);
        stopButton.SetActive(ambiencePreset.Playing);

        volumeSlider.value = ambiencePreset.Volume;

        // This runs before the listener is attached, so setting the slider above does not call
        // SetVolume a second time.
        SetVolume(ambiencePreset.Volume);

        volumeSlider.onValueChanged.AddListener(SetVolume);

        if (!subscribed)
        {
            AmbiencePlayer.OnAmbienceRemoved += AmbienceRemoved;
            myPreset.As<AmbiencePreset>().OnTrackAdded += AmbienceTrackAdded;
            myPreset.As<AmbiencePreset>().OnPlayChanged += SetPlayButtonState;
            myPreset.As<AmbiencePreset>().OnOfficialModificationAttempted += OfficialAssetModified;
            myPreset.As<AmbiencePreset>().OnVolumeChanged += VolumeChanged;

            WindowManager.OnWindowClosed += CheckAmbienceWindowClosed;

            subscribed = true;
        }

        SetArrowDirection(false);

        // A preset with no tracks opens its nest at once, so the "Add new SFX" button is visible.
        if (ambiencePreset.AllTracks.Count == 0)
            ToggleTracks();

        // Mouse-downs on the name button are forwarded here, so right-clicking the name opens the
        // same options menu as the row.
        nameButtonClick.MouseDownSubscribe(OnPointerClick);
    }

    public void SetDivider(GameObject g)
    {
        Debug.Log("Divider set: " + g);
        divider = g;
    }

    private void CheckAmbienceWindowClosed(string windowName, string windowType)
    {
        if (!hasExisted && windowName == "Ambience")
        {
            Debug.Log("Force destroy!");
            // Called directly to drop the event subscriptions; the GameObject itself is not
            // destroyed here.
            OnDestroy();
        }
    }

    private void OfficialAssetModified() { }

    private void ProcessRightClick(RightClickProperty p)
    {
        if(p.Command == "OpenDropdownAmbience")
        {
            OpenTracks();
        }
        else if (p.Command == "remove from mix")
        {
            RemoveAmbience();
        }

        // Detaches after any command, so a menu opened later by another row is not also handled by
        // this one.
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    private void AmbienceTrackAdded(AmbiencePreset preset, ContentItem track)
    {
        if (nest != null)
        {
            // Only runs while the nest is open; a closed row builds its buttons from AllTracks the
            // next time it is opened.
            Instantiate(GameObjectReference.instance.ambienceTrackButton, nest.transform.GetChild(0)).GetComponent<AmbienceTrackButton>().Initialize(track, myPreset, false);
            addNewSFXBtn.transform.SetAsLastSibling();
            UIUtilities.RefreshLayoutOneFrameDelay(nest.transform as RectTransform);
        }
    }

    public void RemoveAmbience()
    {
        AmbiencePlayer.RemoveActiveAmbience(myPreset);
    }

    public void SetVolume(float volume)
    {
        ((AmbiencePreset)myPreset.Content).SetVolume(volume);
    }

    private void SetPlayButtonState()
    {
        Debug.Log("Play state changed");
        bool playing = false;

        // Returns without touching the buttons if the preset, its content or its track list is
        // missing.
        if (myPreset == null)
            return;

        if (myPreset.As<AmbiencePreset>() == null)
            return;

        if (myPreset.As<AmbiencePreset>().AllTracks == null)
            return;

        playing = myPreset.As<AmbiencePreset>().Playing;

        if (playButton != null)
            playButton.SetActive(!playing);
        if (stopButton != null)
            stopButton.SetActive(playing);
    }

    public void PlayAmbience()
    {
        // AmbiencePlayer only resumes sounds for a preset it holds as active; the buttons and
        // track flags below are updated either way.
        AmbiencePlayer.PlayAmbience(myPreset);
        playButton.SetActive(false);
        stopButton.SetActive(true);


        foreach(ContentItem c in myPreset.As<AmbiencePreset>().AllTracks)
        {
            c.As<AmbienceTrack>().SetToPlay(true);
        }
    }

    public void StopAmbience()
    {
        AmbiencePlayer.StopAmbience(myPreset);
        stopButton.SetActive(false);
        playButton.SetActive(true);

        foreach (ContentItem c in myPreset.As<AmbiencePreset>().AllTracks)
            c.As<AmbienceTrack>().SetToPlay(false);
    }

    public void ToggleTracks()
    {
        if (nest == null)
            OpenTracks();
        else
            CloseTracks();
    }

    private void SetArrowDirection(bool trackOpen)
    {
        // The arrow is at 0 degrees when the tracks are open and at 90 degrees when they are
        // closed.
        arrow.eulerAngles = new Vector3(0, 0, trackOpen ? 0 : 90);
    }

    private void OpenTracks()
    {
        if (nest == null)
        {
            // Inserting it right after this row in the same parent makes the nest show directly
            // beneath it in the layout.
            nest = Instantiate(GameObjectReference.instance.ambienceMixNest, transform.parent);
            nest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

            StartCoroutine(RefreshTracks(false));
            SetArrowDirection(true);
            nameText.textComponent.fontStyle = FontStyles.Bold;
        }
    }

    private void CloseTracks()
    {
        // Stops a RefreshTracks coroutine that is still running, which would otherwise keep adding
        // buttons to the nest being destroyed.
        StopAllCoroutines();

        // Destroyed immediately rather than at the end of the frame, so the layout rebuild below
        // no longer includes it.
        if (nest != null)
            DestroyImmediate(nest);

        nest = null;
        addNewSFXBtn = null;

        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);

        SetArrowDirection(false);
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
        nameText.textComponent.fontStyle = FontStyles.Normal;
    }

    public bool TracksShowing { get { return nest != null; } }

    /// <summary>
    /// Clears the nest, then adds a track button and a divider for each track, yielding one frame
    /// after each pair. For example, three tracks take three frames before the add button is
    /// created.
    /// </summary>
    IEnumerator RefreshTracks(bool startOpen)
    {
        UIUtilities.ClearButtons(nest.transform.GetChild(0));

        // ClearButtons has removed the old add button, so the reference is reset here to force the
        // button to be recreated below.
        addNewSFXBtn = null;

        foreach (ContentItem c in ((AmbiencePreset)myPreset.Content).AllTracks)
        {
            Instantiate(GameObjectReference.instance.ambienceTrackButton, nest.transform.GetChild(0)).GetComponent<AmbienceTrackButton>().Initialize(c, myPreset, startOpen);

            Instantiate(GameObjectReference.instance.t3Divider, nest.transform.GetChild(0)).GetComponent<Image>().color = UISettings.UIBackgroundColor;

            yield return null;
        }

        //Add the AddNewSFX button

        if (addNewSFXBtn == null)
        {
            addNewSFXBtn = Instantiate(GameObjectReference.instance.addContentButton, nest.transform.GetChild(0));
            addNewSFXBtn.GetComponentInChildren<DrasavoTextImageButton>().Text = "Add new SFX";
            addNewSFXBtn.GetComponentInChildren<DrasavoTextImageButton>().onClick.AddListener(AddNewSFXButtonPressed);
        }
        UIUtilities.RefreshLayoutOneFrameDelay(nest.transform.GetChild(0) as RectTransform);
    }

    private void AddNewSFXButtonPressed()
    {
        // Builds the source menu. ProcessAddNewSFX stays attached to the shared button event until
        // RCMenuClosed removes it.
        RightClickMenu2 r = UIUtilities.RightClickMenu("Add SFX");
        r.SetCustomButton("From Content Library", new RightClickProperty("sfx from content library"));
        r.SetCustomButton("From File Import", new RightClickProperty("sfx from import"));
        r.SetCustomButton("From Search", new RightClickProperty("sfx from search"));
        r.OnMenuClosed += RCMenuClosed;
        RightClickButton2.OnButtonPressed += ProcessAddNewSFX;
    }

    /// <summary>
    /// Both menus of this row use this close handler, so it detaches both handlers.
    /// </summary>
    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessAddNewSFX;
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    private void ProcessAddNewSFX(RightClickProperty p)
    {
        if(p.Command == "sfx from content library")
        {
            OpenContentLibrary();
        }
        else if(p.Command == "sfx from import")
        {
            Crosstales.FB.ExtensionFilter audioFormat = new Crosstales.FB.ExtensionFilter("Audio", "ogg", "wav", "mp3");

            FilesManager.OpenMultiFileBrowser(ConfirmFileImport, "Select audio files", Application.dataPath, audioFormat);
        }
        else if(p.Command == "sfx from search")
        {
            TaskbarSearch.instance.SelectSearchBar("sfx");
        }
    }

    private void ConfirmFileImport(string[] files)
    {
        // The checks and the import run inside the task queued on ThreadDispatcher. An empty or
        // null selection stops the import, and so does a first path without a dot, which also
        // drops any other files that were picked.
        ThreadDispatcher.AddTask(() =>
        {
            if (files == null)
                return;
            if (files.Length == 0)
                return;
            if (files[0].IndexOf('.') == -1)
                return;

            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();

            ContentItem model = myPreset;

            foreach (string s in files)
            {
                // Each file keeps its source folder with forward slashes and uses this preset as
                // its model. Its destination is "Quick Import/<preset name>/" under the SFX path,
                // so a preset named Forest imports into ".../Quick Import/Forest/".
                FileImporter.FileImport fi = new FileImporter.FileImport(s, Path.GetDirectoryName(s).Replace('\\', '/'), model,
                    FilePathLocation.ReturnNewSFXPath("", "") + "Quick Import/" + myPreset.As<AmbiencePreset>().Name + "/", false);

                imports.Add(fi);
            }

            FileImporter.instance.ImportContent(imports);
        });
    }

    public void OpenContentLibrary()
    {
        //get the content library, ask again which SFX they want to add to this
        string description = "Select a one or more files for ambience preset";

        bool oneFileOnly = false;
        // The content library calls AddAmbience with the selected items, limited to
        // DrasavoAudioMeta content.
        System.Action<List<ContentItem>> onFileSelect = AddAmbience;
        List<System.Type> acceptedTypes = new List<System.Type>();
        acceptedTypes.Add(typeof(DrasavoAudioMeta));

        ContentLibraryFileBrowser.PrepareFileSelectionAction(description, oneFileOnly, onFileSelect, acceptedTypes, "sfx");

        WindowManager.OpenWindow("Content Library", "content library");
    }

    /// <summary>
    /// Only audio metadata items whose full path contains the SFX folder for their own creator and
    /// pack are added; all other items are skipped without notice. The preset is saved even when
    /// nothing was added.
    /// </summary>
    private void AddAmbience(List<ContentItem> content)
    {
        foreach(ContentItem c in content)
        {
            if(c.Content is DrasavoAudioMeta)
            {
                if (c.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(FilesManager.GetContentCreator(c.Content), FilesManager.GetContentPack(c.Content))))
                    myPreset.As<AmbiencePreset>().AddTrack(c);
            }
        }

        FilesManager.SaveFile(myPreset);
    }

    private void AmbienceRemoved(ContentItem content)
    {
        try
        {
            // Every row receives every removal, so only the row whose preset matches the removed
            // one reacts.
            if (content == myPreset)
            {
                Debug.Log("Removing ambience: " + content);
                Debug.Log("My parent: " + transform.parent);
                Debug.Log("GameObject: " + gameObject.name);

                if (transform.parent != null && transform.parent is RectTransform)
                    UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);

                // Destroy is deferred to the end of the frame, so OnDestroy runs now and runs
                // again when the object is really destroyed. Removing a handler that is no longer
                // attached has no effect, so the second call does no harm.
                if (gameObject != null)
                    Destroy(gameObject);

                OnDestroy();
            }
        }
        catch(System.Exception e)
        {
            Debug.Log("Ambience removed crash!");
            Debug.Log("GameObject: " + gameObject);
            Debug.Log("Content: " + content);
            Debug.Log("My preset: " + myPreset);
            Debug.Log("My parent: " + transform.parent);
            throw e;
        }
    }

    private void VolumeChanged()
    {
        // The listener is taken off while the slider follows the preset, so the change is not
        // written back through SetVolume.
        volumeSlider.onValueChanged.RemoveListener(SetVolume);
        volumeSlider.value = myPreset.As<AmbiencePreset>().Volume;
        volumeSlider.onValueChanged.AddListener(SetVolume);
    }

    private void OnDestroy()
    {
        Debug.Log("Ambience destroyed!");

        // The nest is a sibling, not a child, so it is not destroyed along with this row and must
        // be removed here.
        if (nest != null)
            Destroy(nest);

        AmbiencePlayer.OnAmbienceRemoved -= AmbienceRemoved;
        myPreset.As<AmbiencePreset>().OnTrackAdded -= AmbienceTrackAdded;
        myPreset.As<AmbiencePreset>().OnPlayChanged -= SetPlayButtonState;
        myPreset.As<AmbiencePreset>().OnVolumeChanged -= VolumeChanged;
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        RightClickButton2.OnButtonPressed -= ProcessAddNewSFX;

        WindowManager.OnWindowClosed -= CheckAmbienceWindowClosed;

        subscribed = false;

        Debug.Log("Divider: " + divider);

        if (divider != null)
            Destroy(divider);
    }

    #region Mouse events
    public void OnDrag(PointerEventData eventData)
    {
        // Only a left-button drag picks up the preset as a draggable item.
        if (eventData.button == PointerEventData.InputButton.Left)
            UIUtilities.CreateDraggable(myPreset);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 rc = UIUtilities.RightClickMenu("Ambience options");
            rc.SetCustomButton("Open all dropdowns", new RightClickProperty("OpenDropdownAmbience"));
            rc.AddDivider();
            rc.SetCustomButton("Remove from mix", new RightClickProperty("remove from mix"));
            rc.OnMenuClosed += RCMenuClosed;

            RightClickButton2.OnButtonPressed += ProcessRightClick;
        }
    }
    #endregion
}
