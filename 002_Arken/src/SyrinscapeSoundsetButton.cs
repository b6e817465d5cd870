/*
 * A button for one soundset. When pressed, it selects the soundset and toggles a run of mood
 * buttons placed right after it under the same parent. It greys its label whenever any mood is
 * selected, and highlights it only when its own soundset is the selected one. It listens to
 * SyrinscapeManager events for this and unsubscribes when destroyed.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SyrinscapeSoundsetButton : MonoBehaviour
{
    public TextMeshProUGUI myText;

    private SyrinscapeSoundset mySoundset;

    /// <summary>
    /// Mood buttons this button has spawned; an empty list means the moods are collapsed. It is
    /// null until Initialize runs, so Pressed must not be called before Initialize.
    /// </summary>
    private List<GameObject> subPresets;

    public void Initialize(SyrinscapeSoundset soundset)
    {
        this.mySoundset = soundset;
        this.myText.text = this.mySoundset.Name;
        this.subPresets = new List<GameObject>();
        // Each Initialize call adds one more subscription to each event, while OnDestroy removes
        // one.
        SyrinscapeManager.OnMoodSelected += new SyrinscapeMoodEvent(this.MoodSelected);
        SyrinscapeManager.OnSoundsetSelected += new SyrinscapeSoundsetEvent(this.SoundsetSelected);
    }

    public void Pressed()
    {
        SyrinscapeManager.SoundsetSelected(this.mySoundset);
        // The selection is announced before the mood buttons are toggled.
        this.TogglePresetButtons();
    }

    public void TogglePresetButtons()
    {
        // A non-empty list means the moods are shown, so this press removes them. A soundset with
        // no moods keeps an empty list, and every press then creates nothing.
        if (this.subPresets.Count > 0)
        {
            for (int i = 0; i < this.subPresets.Count; i++)
            {
                UnityEngine.Object.Destroy(this.subPresets[i]);
            }
            // Destroy only takes effect at the end of the frame, so the list is replaced at once
            // so that the next toggle sees the moods as collapsed.
            this.subPresets = new List<GameObject>();
            return;
        }
        foreach (SyrinscapeMood mood in this.mySoundset.Moods)
        {
            this.CreateMoodButton(mood);
        }
    }

    private void CreateMoodButton(SyrinscapeMood mood)
    {
        GameObject moodButton = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Music/Syrinscape/MoodButton"), base.transform.parent) as GameObject;
        // Each new button goes directly after the soundset button and pushes earlier ones down, so
        // moods A, B, C end up in the order C, B, A.
        moodButton.transform.SetSiblingIndex(base.transform.GetSiblingIndex() + 1);
        moodButton.GetComponent<SyrinscapeMoodButton>().Initialize(mood, this.mySoundset);
        this.subPresets.Add(moodButton);
    }

    private void MoodSelected(SyrinscapeMood m)
    {
        // 193/255 is about 0.757 on each channel, a light grey for the unselected label, applied
        // whenever any mood is chosen.
        float grey = 193f;
        grey /= 255f;
        this.myText.color = new Color(grey, grey, grey, 1f);
    }

    private void SoundsetSelected(SyrinscapeSoundset soundset)
    {
        float grey = 193f;
        grey /= 255f;
        this.myText.color = new Color(grey, grey, grey, 1f);
        // Every soundset button greys first, so only the one matching the selected soundset ends
        // up highlighted.
        if (soundset == this.mySoundset)
        {
            this.myText.color = ArkenColor.TabOnColor;
        }
    }

    private void PresetSelected(SoundscapePreset p)
    {
        if (p != null)
        {
            float grey = 193f;
            grey /= 255f;
            this.myText.color = new Color(grey, grey, grey, 1f);
        }
    }

    private void OnDestroy()
    {
        // Both handlers are removed here because SyrinscapeManager's events are static and would
        // otherwise keep calling into a destroyed button.
        SyrinscapeManager.OnMoodSelected -= new SyrinscapeMoodEvent(this.MoodSelected);
        SyrinscapeManager.OnSoundsetSelected -= new SyrinscapeSoundsetEvent(this.SoundsetSelected);
    }
}
