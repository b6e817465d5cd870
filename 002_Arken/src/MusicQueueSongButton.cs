/*
 * Queue entry button that shows the song name or a missing-asset label. It plays its order on
 * double left click, builds a right-click menu, and lets the entry be dragged out of the queue.
 * Initialize must receive the entry and its order. Missing-asset cases return early, so such
 * buttons keep order 0 and never subscribe to OnStopMusic.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MusicQueueSongButton : MonoBehaviour, IDragHandler, IPointerClickHandler {

	public TextMeshProUGUI songNameText;
	private bool songPlaying = false;
	private ContentItem content;
	private int myOrder = 0;

	/// <summary>
	/// Three checks lead to the missing label with a path tooltip: the content isn't
	/// MusicTrackInfo, the file is absent, or the library has no audio meta for it.
	/// </summary>
	public void Initialize(ContentItem c, int number) {
		content = c;
		MusicTrackInfo track = c.Content as MusicTrackInfo;
		if (track == null) {
			GetComponent<DrasavoTextImageButton>().Text = "MISSING ASSET!";
			gameObject.AddComponent<TooltipTextObject>().highlightText = "File is missing:\n" + c.FilePath;
			return;
		}
		if (!FilesManager.FileExists(track.FullPath)) {
			GetComponent<DrasavoTextImageButton>().Text = "MISSING ASSET!";
			gameObject.AddComponent<TooltipTextObject>().highlightText = "File is missing:\n" + c.FilePath;
			return;
		}
		if (DrasavoLibraryUpgrade.GetContentForFilepath(track.FullPath, false).Content as DrasavoAudioMeta == null) {
			GetComponent<DrasavoTextImageButton>().Text = "MISSING ASSET!";
			gameObject.AddComponent<TooltipTextObject>().highlightText = "File is missing:\n" + track.Path;
			return;
		}
		GetComponent<DrasavoTextImageButton>().Text = track.Name;
		myOrder = number;
		// Highlighted only when both the player's current item and its order match this entry.
		SetSongPlaying(MusicPlayer.CurrentSong == content && MusicPlayer.CurrentSongOrder == myOrder);
		MusicCommand.OnStopMusic += StopSong;
	}

	/// <summary>
	/// SetSong(int) advances to this order even under repeat-one.
	/// </summary>
	public void PlaySong() {
		FileSelection.DeselectAll();
		MusicPlayer.SetSong(myOrder);
	}

	public ContentItem MyContent {
		get { return content; }
	}

	public int Order {
		get { return myOrder; }
	}

	public void SetSongPlaying(bool val) {
		songPlaying = val;
		GetComponent<DrasavoButton>().toggledOn = songPlaying;
		GetComponent<DrasavoButton>().RefreshButton();
	}

	void StopSong() {
		SetSongPlaying(false);
	}

	public void RemoveSong() {
		MusicPlayer.RemoveSongFromQueue(myOrder);
	}

	/// <summary>
	/// The artist and pack links appear only with exactly one selection and a known meta, and the
	/// artist link uses the first artist. Every library playlist goes under an "Add to Playlist/"
	/// submenu. The remove command reaches MusicPlayer.ProcessRightClick, which removes all
	/// selected queue buttons.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData) {
		if (eventData.button == PointerEventData.InputButton.Left && InputManager.doubleLeftClicked) {
			PlaySong();
		}
		if (eventData.button == PointerEventData.InputButton.Right) {
			DrasavoAudioMeta meta = DrasavoLibraryUpgrade.GetContentForFilepath(content.FullFilePath, false).Content as DrasavoAudioMeta;

			RightClickMenu2 rightClick = UIUtilities.RightClickMenu("Song options");
			if (meta != null) {
				if (FileSelection.SelectedContent.Count == 1) {
					if (meta.Artists.Count > 0) {
						rightClick.SetCustomButton("Go to Artist", new RightClickProperty("go to artist", new ContentItem("", meta.Artists[0]), string.Format("Artist: {0}", meta.Artists[0])));
					}
					if (!string.IsNullOrEmpty(meta.Name)) {
						rightClick.SetCustomButton("Go to Pack", new RightClickProperty("go to pack", new ContentItem("", DrasavoLibraryUpgrade.GetPackMeta(meta.Pack, meta.Creator)), string.Format("Pack: {0} by {1}", meta.Pack, meta.Creator)));
					}
					rightClick.AddDivider();
				}
				rightClick.SetCustomButton("Add to Playlist", new RightClickProperty(""));
				List<ContentItem> playlists = DrasavoLibraryUpgrade.GetContentForType("DrasavoPlaylist");
				foreach (ContentItem playlist in playlists) {
					rightClick.SetCustomButton("Add to Playlist/" + ((DrasavoPlaylist)playlist.Content).Name, new RightClickProperty("add to playlist", playlist));
				}
				rightClick.AddDivider();
			}

			rightClick.SetCustomButton("Remove from queue", new RightClickProperty("remove from queue"));
		}
	}

	public void Drag() {
		OnDrag(InputManager.PointerData());
	}

	/// <summary>
	/// Only left drags count; the handler subscribes when CreateDraggable reports a new draggable.
	/// </summary>
	public void OnDrag(PointerEventData eventData) {
		if (eventData.button != PointerEventData.InputButton.Left) {
			return;
		}
		if (UIUtilities.CreateDraggable()) {
			DraggedContent.OnContentDropped += DragEnded;
		}
	}

	/// <summary>
	/// A remove value of 1 means the drop takes this entry out of the queue; the handler
	/// unsubscribes after each drop.
	/// </summary>
	void DragEnded(ContentItem content, int remove) {
		if (remove == 1) {
			MusicPlayer.RemoveSongFromQueue(myOrder);
		}
		DraggedContent.OnContentDropped -= DragEnded;
	}

	private void OnDestroy() {
		MusicCommand.OnStopMusic -= StopSong;
	}
}
