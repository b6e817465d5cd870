/*
 * Row button for one sound effect inside an SFX palette. Initialize binds the effect's ContentItem
 * and its palette and can repoint the file path for one creator's tracks. It labels the row with
 * the track name or a missing-asset warning. Play spawns a one-off player object and, for
 * multi-track audio, picks a random track that differs from the last one. The arrow toggles a
 * nested list of the track's options, rebuilt whenever an option is added. Right-click and
 * left-drag subscribe to static events and drop those subscriptions when the menu closes, a
 * command arrives or a drop ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System;

public class UnassignedSFXButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{
	public Transform arrowButton;

	GameObject nest;

	private ContentItem mySFX;
	private ContentItem myPalette;
	private int myNumber;
	private int lastPlayedSFX;

	public void Initialize(int number, ContentItem content, ContentItem palette)
	{
		mySFX = content;
		myPalette = palette;
		myNumber = number;
		// -1 means nothing has played yet; it is also the index passed on for single-track audio.
		lastPlayedSFX = -1;

		AmbienceTrack ambTrack = content.As<AmbienceTrack>();
		(mySFX.Content as AmbienceTrack).OnOptionAdded += OptionAdded;

		// For one hard-coded creator, the pack is set to a fixed name and the library is searched
		// for a matching SFX meta. If one is found, the item is pointed at its path before the
		// existence check below.
		if(ambTrack.Creator == "Quavobex")
		{
			ambTrack.SetPack("Belveto");
			ContentItem missingCi = DrasavoLibraryUpgrade.FindMissingMeta(ambTrack.Creator, ambTrack.Pack, ambTrack.Name, "SFX");

			Debug.Log("Missing item: " + ambTrack.Name + " -- " + missingCi);

			if(missingCi != null)
			{
				mySFX.SetFullFilePath(missingCi.FullFilePath);
			}
		}		

		// A missing file leaves the row labelled as missing, while it stays subscribed to the
		// track's option events.
		if(!FilesManager.FileExists(mySFX.FullFilePath))
		{			
			GetComponent<DrasavoTextImageButton>().Text = "!MISSING ASSET!";
			return;
		}

		GetComponent<DrasavoTextImageButton>().Text = (content.Content as AmbienceTrack).Name;
	}

	public void Play()
	{
		Debug.Log("MySFX: " + mySFX);

		if(mySFX != null)
		{
			GameObject _toSpawn = Instantiate(GameObjectReference.instance.oneOffSFXObject);

			// Track data comes from the file with the same name and a .rwfile extension.
			object bareMetal = FilesManager.LoadFile(Utilities.ReplaceExtension(mySFX.FullFilePath, ".rwfile"), false);
			if(bareMetal == null)
			{
				PromptManager.TempPrompt("The .rwfile for this sound effect could not be found!", 1f);
				return;
			}
		
			DrasavoAudio audioFile = bareMetal as DrasavoAudio;
			int randIndex = -1;
			// With several tracks, the index is redrawn until it differs from the last one played,
			// so no track plays twice in a row. With two tracks, after track 0 has played, only 1
			// can be chosen. A first play starts from -1, so any track can be picked, and
			// single-track audio keeps -1.
			if(audioFile.NoOfTracks > 1)
			{
				randIndex = lastPlayedSFX;
				while(randIndex == lastPlayedSFX)
				{
					randIndex = UnityEngine.Random.Range(0, audioFile.NoOfTracks);
				}				
			}

			_toSpawn.GetComponent<OnceOffSFXPlay>().Initialize(mySFX, randIndex);
			lastPlayedSFX = randIndex;
		}
	}

	public void Stop()
	{
		if(mySFX != null)
		{
			OnceOffSFXPlay.StopSFXIfNotAmbience(mySFX);
		}
	}

	public ContentItem MyContent {get {return mySFX;}}	
	public ContentItem MyPalette {get {return myPalette;}}
	public int Order {get {return myNumber;}}

	/// <summary>
	/// A new option opens the nest if it is closed, which builds the list, or rebuilds the list if
	/// the nest is already open.
	/// </summary>
	void OptionAdded(string option)
	{
		if(nest == null)
		{
			ToggleTracks();
		}
		else
		{
			RefreshTracks();
		}
	}

	void OptionRemoved(string option)
	{
		RefreshTracks();
	}

	public void RemoveFromPalette()
	{
		MyPalette.As<SFXPalette>().RemoveTrack(MyContent);
	}

	/// <summary>
	/// Loads the meta from the item's path, sets the star flag, and saves it back under the same
	/// path.
	/// </summary>
	public void SetStar(bool value)
	{
		DrasavoAudioMeta dataMeta = FilesManager.LoadFile(mySFX.FullFilePath, false) as DrasavoAudioMeta;
		dataMeta.SetStarred(value);
		FilesManager.SaveFile(new ContentItem(mySFX.FullFilePath, dataMeta));
	}

	//Sets up the list of tracks to choose from
	public void ToggleTracks()
	{		 
		if(nest == null)
		{
			nest = Instantiate(GameObjectReference.instance.musicTrackNest, transform.parent);		 
			// The nest is placed right after this row among its siblings so it appears beneath it;
			// the arrow turns to 90 degrees when open and 270 when closed.
			nest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

			RefreshTracks();
			arrowButton.transform.eulerAngles = new Vector3(0,0,90);
		}
		else
		{
			// DestroyImmediate removes the nest at once, so the forced layout rebuild that follows
			// no longer counts it.
			DestroyImmediate(nest);
			nest = null;

			LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
			arrowButton.transform.eulerAngles = new Vector3(0, 0, 270);
		}
	}

	private void RefreshTracks()
	{
		// The nest's first child holds the buttons. It is cleared and refilled with one button per
		// option in alphabetical order, followed by the add-option button, and its layout is
		// refreshed now and again at the end of the frame.
		UIUtilities.ClearButtons(nest.transform.GetChild(0));

		//Add each option, sorted alphabetically
		foreach (string option in (MyContent.Content as AmbienceTrack).AllOptions.OrderBy(x=> x))
		{			
			GameObject _effect = Instantiate(GameObjectReference.instance.ambienceOptionButton, nest.transform.GetChild(0));
			_effect.GetComponent<AmbienceOptionButton>().Initialize(MyContent.Content as AmbienceTrack, option, myPalette);
		}

		GameObject _option = Instantiate(GameObjectReference.instance.ambienceAddOptionButton, nest.transform.GetChild(0));
		_option.GetComponent<AmbienceAddOptionButton>().Initialize(mySFX, GetComponent<MultiSelectable>());

		UIUtilities.RefreshLayout(nest.transform.GetChild(0) as RectTransform);
		StartCoroutine(RefreshUIAfterOneFrame());	
	}

	IEnumerator RefreshUIAfterOneFrame()
	{		
		yield return new WaitForEndOfFrame();
		UIUtilities.RefreshLayout(nest.transform.GetChild(0) as RectTransform);
	}

	/// <summary>
	/// Right clicks open a menu with palette removal, hotkey and URI commands, and subscribe to
	/// button presses until the menu closes.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		if(eventData.button == PointerEventData.InputButton.Right)
		{
			FilesManager.LoadFile(mySFX.FullFilePath, false);	
			Debug.Log("Trying to load: " + mySFX.FullFilePath);
			GameObject _RCMenu = Instantiate(GameObjectReference.instance.rightClickMenu, CanvasManager.PopupCanvas);
			_RCMenu.transform.position = InputManager.mousePosition;
			RightClickMenu2 menu = UIUtilities.RightClickMenu("SFX options");
							
			menu.SetCustomButton("Remove from Palette", new RightClickProperty("remove from sfxpalette", myPalette));
			menu.AddDivider();
			menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", mySFX, "Assign this SFX to a hotkey"));
			menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", mySFX));
						
			// ProcessRightClick is on a static event, so it is removed both when the menu closes
			// and when the first command arrives; removing an absent handler from a C# event does
			// nothing.
			RightClickButton2.OnButtonPressed += ProcessRightClick;
			menu.OnMenuClosed += RCMenuClosed;					
		}
	}

	void RCMenuClosed()
	{
		RightClickButton2.OnButtonPressed -= ProcessRightClick;
	}	

	void ProcessRightClick(RightClickProperty p)
	{
		RightClickButton2.OnButtonPressed -= ProcessRightClick;

		// Removal covers every selected row that is an UnassignedSFXButton, not only this one, and
		// the palette is saved afterwards.
		if(p.Command == "remove from sfxpalette")
		{
			List<ContentItem> items = new List<ContentItem>() {};
			foreach(MultiSelectable ms in FileSelection.SelectedContent)
			{
				if(ms.GetComponent<UnassignedSFXButton>() != null)
				{
					items.Add(ms.GetComponent<UnassignedSFXButton>().MyContent);
				}
			}

			myPalette.As<SFXPalette>().RemoveTracks(items);
			FilesManager.SaveFile(myPalette);
		}
	}

	void DetermineRemoveEffects(RightClickMenu2 menu)
	{
		List<string> options = new List<string> () {};
		foreach(MultiSelectable ms in FileSelection.SelectedContent)
		{
			AmbienceTrackButton amb = ms.GetComponent<AmbienceTrackButton>();
			if(amb != null)
			{
				foreach(string s in (amb.MyContent.Content as AmbienceTrack).AllOptions)
				{
					if(!options.Contains(s))
					{
						options.Add(s);
					}
				}
			}
		}

		menu.SetCustomButton("Remove effect", new RightClickProperty(""));
		foreach(string o in options)
		{
			menu.SetCustomButton("Remove effect/" + o, new RightClickProperty("remove effect", new ContentItem("", o), "Remove the " + o + " effect", true));
		}
	}

	/// <summary>
	/// Unsubscribing from the track and from the static drop event stops them from calling back
	/// into a destroyed row; the nest is destroyed along with the row.
	/// </summary>
	void OnDestroy()
	{
		if(mySFX != null)
		{
			(mySFX.Content as AmbienceTrack).OnOptionAdded -= OptionAdded;
		}	

		DraggedContent.OnContentDropped -= DragEnded;	

		DestroyImmediate(nest);
		nest = null;
	}

	public void OnDrag(PointerEventData eventData)
	{
		// Only left-button drags create a draggable, and DragEnded is subscribed only when
		// CreateDraggable returns true.
		if(eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		
		if(UIUtilities.CreateDraggable(mySFX))
		{
			DraggedContent.OnContentDropped += DragEnded;
		}	
	}

	/// <summary>
	/// A drop with remove code 1 for this row's own item removes it from the palette; any drop ends
	/// the subscription.
	/// </summary>
	void DragEnded(ContentItem content, int remove)
	{
		if(remove == 1)
		{
			if(content == mySFX)
			{				
				myPalette.As<SFXPalette>().RemoveTrack(mySFX);
			}	
		}	

		DraggedContent.OnContentDropped -= DragEnded;
	}
}
