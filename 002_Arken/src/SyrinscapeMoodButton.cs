/*
 * A button for one mood. It shows the mood's name and, when pressed, selects its soundset and then
 * the mood through SyrinscapeManager. It listens for mood selection so it can highlight itself
 * when its own mood is chosen, and it drops that listener when destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SyrinscapeMoodButton : MonoBehaviour
{
    public TextMeshProUGUI myText;

    private SyrinscapeMood myMood;

    private SyrinscapeSoundset myBaseSoundset;

    public void Initialize(SyrinscapeMood mood, SyrinscapeSoundset soundset)
    {
        this.myMood = mood;
        this.myText.text = this.myMood.Name;
        this.myText.color = ArkenColor.TextOnColor;
        this.myBaseSoundset = soundset;
        // Each call adds another subscription while OnDestroy removes only one, so call Initialize
        // once per button.
        SyrinscapeManager.OnMoodSelected += new SyrinscapeMoodEvent(this.MoodSelected);
    }

    public void Pressed()
    {
        SyrinscapeManager.SoundsetSelected(this.myBaseSoundset);
        SyrinscapeManager.MoodSelected(this.myMood);
    }

    private void MoodSelected(SyrinscapeMood m)
    {
        this.myText.color = ArkenColor.TextOnColor;
        // Every button first resets to the normal colour, so only the button whose mood matches
        // the selected one stays highlighted.
        if (m == this.myMood)
        {
            this.myText.color = ArkenColor.TabOnColor;
        }
    }

    private void PresetSelected(SoundscapePreset p)
    {
        if (p != null)
        {
            this.myText.color = ArkenColor.TextOnColor;
        }
        SyrinscapeManager._selectedSoundset = null;
    }

    private void OnDestroy()
    {
        // Removing a newly built delegate works because delegates compare by target and method; if
        // Initialize never ran, the removal does nothing.
        SyrinscapeManager.OnMoodSelected -= new SyrinscapeMoodEvent(this.MoodSelected);
    }
}
