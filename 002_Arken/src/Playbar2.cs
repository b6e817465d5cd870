/*
 * Drives the playback bar. While enabled it listens for song, preview, shuffle and repeat changes,
 * and on each EverythingManager update it moves the seek bar to the player's current time unless
 * the user is holding it. SongChanged sets the bar's range and labels from the item's audio
 * metadata. Pressing the bar stops the automatic updates; releasing it sends the chosen time to
 * MusicPlayer and raises OnSongTimeChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class Playbar2 : MonoBehaviour
{
	public DrasavoSlider seekBar;
	public DrasavoText durationText;
	public DrasavoText currentProgressText;

	public DrasavoButton shuffleButton;
	public DrasavoButton repeatButton;
	public Sprite repeatRegular;
	public Sprite repeatSingle;

	public DrasavoText currentlyPlayingText;

	bool songProgressBarClicked;

	public static event FloatEvent OnSongTimeChanged;

	public void Start()
	{
		songProgressBarClicked = false;
	}

	private void ManualUpdate()
	{
		if (!songProgressBarClicked)
			seekBar.value = MusicPlayer.GetCurrentSongTime();
		// The time label follows seekBar.value even while dragging, so it shows the position under
		// the thumb.
		currentProgressText.Text = Utilities.GetTimeStringForSeconds(seekBar.value);
	}

	void OnEnable()
	{
		Debug.Log("Enabled!");
		MusicPlayer.OnSongChanged += SongChanged;
        MusicPlayer.OnPreviewSongChanged += SongChanged;

        MusicCommand.OnShuffle += UpdateButtonStates;
		MusicCommand.OnRepeat += UpdateButtonStates;

		UpdateButtonStates();

		// Catches up with a song already playing, whose change event came before this bar
		// subscribed.
		if (MusicPlayer.GetSongPlaying() != null)
		{
			SongChanged(MusicPlayer.GetSongPlaying());
		}

        EverythingManager.OnUpdate += ManualUpdate;
	}

	void OnDisable()
	{
		MusicPlayer.OnSongChanged -= SongChanged;
        MusicPlayer.OnPreviewSongChanged -= SongChanged;
        MusicCommand.OnShuffle -= UpdateButtonStates;
		MusicCommand.OnRepeat -= UpdateButtonStates;
        EverythingManager.OnUpdate -= ManualUpdate;
    }

    void SongChanged(ContentItem item)
    {
        SongChanged(item, 0);
    }

	void SongChanged(ContentItem item, int order)
	{
		if (item == null)
		{
			if (durationText != null)
			{
				durationText.Text = "00:00";
			}
			seekBar.value = 0;
			seekBar.maxValue = 0;
		}
		else
		{
			MusicTrackInfo track = item.Content as MusicTrackInfo;

			object content = DrasavoLibraryUpgrade.LoadContent(item.FullFilePath);

			if (content is DrasavoAudioMeta)
			{
				DrasavoAudioMeta meta = content as DrasavoAudioMeta;
				// Metadata whose name, pack or creator differs from the item's leaves the bar
				// unchanged.
				if (meta.Name != track.Name || track.Pack != meta.Pack || meta.Creator != track.Creator)
				{
					return;
				}

				if (durationText != null)
				{
					durationText.Text = Utilities.GetTimeStringForSeconds(meta.Duration);
				}
				StopAllCoroutines();
				seekBar.maxValue = meta.Duration;
				Debug.Log("Song changed! Max value set: " + meta.Duration);

				currentlyPlayingText.Text = "Currently playing: <b><color=#" + ColorUtility.ToHtmlStringRGB(UISettings.UISelectedColor) + ">" + meta.Name + "</color></b>";
			}
		}
	}

	void UpdateButtonStates()
	{
		Debug.Log("Shuffle state: " + MusicPlayer.ShuffleState);
		if (shuffleButton != null)
		{
			shuffleButton.toggledOn = MusicPlayer.ShuffleState;
			shuffleButton.RefreshButton();
		}

		if (repeatButton != null)
		{
			// RepeatState 0 turns the button off, any positive value lights it, and 2 chooses the
			// single-repeat sprite.
			repeatButton.toggledOn = MusicPlayer.RepeatState > 0;
			repeatButton.GetComponent<Image>().sprite = MusicPlayer.RepeatState == 2 ? repeatSingle : repeatRegular;
			repeatButton.RefreshButton();
		}
	}

	void UpdateDurationText(float time)
	{
		durationText.Text = Utilities.GetTimeStringForSeconds(time);
	}

	public void SongProgressClicked()
	{
		songProgressBarClicked = true;
	}

	public void SongProgressReleased()
	{
		// SetSongTime acts only while the clicked flag is set, so the flag is cleared after this
		// call, not before.
		SetSongTime(seekBar.value);
		songProgressBarClicked = false;
	}

	public void SetSongTime(float time)
	{
		if (songProgressBarClicked)
		{
            if(OnSongTimeChanged != null)
            {
                OnSongTimeChanged(time);
            }
			MusicPlayer.SetCurrentSongTime(time, true);
		}
	}
}
