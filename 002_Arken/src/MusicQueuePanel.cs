/*
 * Unity panel listing the MusicPlayer queue as buttons and highlighting the playing entry. Start
 * registers the instance and subscribes to queue and song changes. Every queue change or enable
 * rebuilds the list through a coroutine that adds one button per frame, storing buttons by queue
 * order so SongChanged can toggle the matching one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MusicQueuePanel : MonoBehaviour {

	public static MusicQueuePanel instance;
	public Transform holder;
	private Dictionary<int, DrasavoButton> content;
	private Coroutine queueCR;

	// Start is called before the first frame update
	void Start() {
		instance = this;
		MusicPlayer.OnQueueChanged += LoadQueue;
		MusicPlayer.OnSongChanged += SongChanged;
	}

	protected void OnEnable() {
		LoadQueue();
	}

	void LoadQueue() {
		content = new Dictionary<int, DrasavoButton>();
		UIUtilities.ClearButtons(holder);
		// Stops any half-built rebuild so two coroutines never fill the holder. A new one starts
		// only while the object is active, since Unity can't start coroutines on inactive objects.
		if (queueCR != null) StopCoroutine(queueCR);
		queueCR = null;
		if (gameObject.activeSelf && gameObject.activeInHierarchy) {
			queueCR = StartCoroutine(LoadMusicQueueOverTime());
		}
	}

	IEnumerator LoadMusicQueueOverTime() {
		Debug.Log("Queue count: " + MusicPlayer.Queue.Ordered.Count);
		foreach(KVPOrderedList<ContentItem>.KVPEntry<ContentItem> entry in MusicPlayer.Queue.Ordered) {
			GameObject song = Instantiate(Resources.Load("Prefabs/UI/Files/Music/MusicTrackInfoButton"), holder) as GameObject;
			song.GetComponent<PlaylistSongButton>().Initialize(entry.Value, entry.Order);
			Debug.Log("Adding song: " + entry.Order + " - " + entry.Value);
			content.Add(entry.Order, song.GetComponent<DrasavoButton>());
			yield return null;
		}
	}

	/// <summary>
	/// Ignored during a preview or for a null item. Every button is cleared first, and the one at
	/// order is toggled only if it still holds the same item.
	/// </summary>
	void SongChanged(ContentItem item, int order) {
		if (MusicPlayer.Queue == null || MusicPlayer.PreviewSong != null || item == null) {
			return;
		}

		MusicTrackInfo track = item.Content as MusicTrackInfo;
		Debug.Log(order + " - " + track.Name);
		foreach (DrasavoButton button in content.Values) {
			button.toggledOn = false;
			button.GetComponent<PlaylistSongButton>().SetSongPlaying(false);
			button.RefreshButton();
		}
		if (!content.ContainsKey(order)) {
			return;
        }
		if (content[order].GetComponent<PlaylistSongButton>().MyContent == item) {
			content[order].toggledOn = true;
			content[order].GetComponent<PlaylistSongButton>().SetSongPlaying(true);
			content[order].RefreshButton();
        }
	}

	private void OnDestroy() {
		MusicPlayer.OnQueueChanged -= LoadQueue;
		MusicPlayer.OnSongChanged -= SongChanged;
	}
}
