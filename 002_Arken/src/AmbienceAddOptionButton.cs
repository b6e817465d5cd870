/*
 * Builds the "Add ambience option" right-click menu for one ambience track, and first makes that
 * track the only selection. Initialize must run before AddOption, because AddOption selects the
 * MultiSelectable stored there. Every entry carries the command "add effect" and a ContentItem
 * holding a key/value pair of option name and setting. AmbienceMenu.RightClickMenuPressed receives
 * that command only while an AmbienceMenu is enabled and subscribed, and passes the pair to
 * AmbienceTrack.AddOption for each selected AmbienceTrackButton. Float entries cover timing,
 * volume, panning and pitch and their variances. Reverb entries carry a DrasavoReverbPreset taken
 * from Unity's built-in presets or from a pack file of saved presets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AmbienceAddOptionButton : MonoBehaviour
{
	private ContentItem myTrack;

	/// <summary>
	/// Selectable of the track this button belongs to. AddOption selects it so the menu's "add
	/// effect" command reaches that track.
	/// </summary>
	private MultiSelectable myMultiselectable;

	/// <summary>
	/// Wires the button to its track. AddOption relies on the MultiSelectable set here, so this
	/// must be called first.
	/// </summary>
	public void Initialize(ContentItem track, MultiSelectable multi)
	{
		myTrack = track;
		myMultiselectable = multi;
	}

	public void AddOption()
	{
		// Clearing the selection and then selecting only this track matters because the "add
		// effect" handler loops over FileSelection.SelectedContent. Without the clear, the chosen
		// option would also be added to every track selected earlier.
		FileSelection.FullDeselect();
		FileSelection.IconSelected(myMultiselectable);
		RightClickMenu2 rightClickMenu = UIUtilities.RightClickMenu("Add ambience option");
		// The top entry for each option takes its value from
		// AmbiencePlayer.DefaultVarianceSettings, so that dictionary must hold the key or its
		// indexer throws KeyNotFoundException. Only these top entries get a description string.
		// The labelled entries under each option store the percentage divided by 100, so "Timing
		// Variance|25%" stores 0.25f.
		rightClickMenu.SetCustomButton("Timing Variance", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", AmbiencePlayer.DefaultVarianceSettings["Timing Variance"])), "Alter how much the time delay changes each time the effect plays"));
		rightClickMenu.SetCustomButton("Timing Variance|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 0f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Timing Variance|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 0.25f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Timing Variance|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 0.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Timing Variance|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 0.75f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Timing Variance|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 1f)), useContentAsIcon: true));
		// Volume steps run from 0f to 1f, so "Volume|75%" stores 0.75f.
		rightClickMenu.SetCustomButton("Volume", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", AmbiencePlayer.DefaultVarianceSettings["Volume"])), "Alter the volume of the effect"));
		rightClickMenu.SetCustomButton("Volume|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 0f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 0.25f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 0.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 0.75f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 1f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume Variance", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", AmbiencePlayer.DefaultVarianceSettings["Volume Variance"])), "Alter how much the volume changes each time the effect plays (default: 0%)"));
		rightClickMenu.SetCustomButton("Volume Variance|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 0f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume Variance|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 0.25f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume Variance|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 0.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume Variance|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 0.75f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Volume Variance|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 1f)), useContentAsIcon: true));
		// Panning is the only option with negative values, covering -1f to 1f. "Panning|-100%"
		// stores -1f and "Panning|50%" stores 0.5f, matching the description's -100 left and 100
		// right.
		rightClickMenu.SetCustomButton("Panning", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", AmbiencePlayer.DefaultVarianceSettings["Panning"])), "Alter the panning of the effect (-100: left, 100: right)"));
		rightClickMenu.SetCustomButton("Panning|-100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", -1f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning|-50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", -0.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", 0f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", 0.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", 1f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning Variance", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", AmbiencePlayer.DefaultVarianceSettings["Panning Variance"])), "Alter how much the panning changes each time the effect plays"));
		rightClickMenu.SetCustomButton("Panning Variance|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 0f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning Variance|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 0.25f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning Variance|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 0.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning Variance|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 0.75f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Panning Variance|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 1f)), useContentAsIcon: true));
		// Pitch has no 0% entry. Its steps run from 0.1f to 2f, so "Pitch|150%" stores 1.5f and
		// "Pitch|100%" stores 1f.
		rightClickMenu.SetCustomButton("Pitch", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", AmbiencePlayer.DefaultVarianceSettings["Pitch"])), "Alter the pitch of the effect"));
		rightClickMenu.SetCustomButton("Pitch|10%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 0.1f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 0.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 1f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch|150%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 1.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch|200%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 2f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch Variance", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", AmbiencePlayer.DefaultVarianceSettings["Pitch Variance"])), "Alter how much the pitch changes each time the effect plays"));
		rightClickMenu.SetCustomButton("Pitch Variance|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 0f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch Variance|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 0.25f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch Variance|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 0.5f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch Variance|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 0.75f)), useContentAsIcon: true));
		rightClickMenu.SetCustomButton("Pitch Variance|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 1f)), useContentAsIcon: true));
		// Reverb carries a DrasavoReverbPreset value instead of a float. The top entry and
		// "Default" both build a preset from an empty name.
		rightClickMenu.SetCustomButton("Reverb", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, DrasavoReverbPreset>("Reverb", new DrasavoReverbPreset(""))), "Add reverb effects"));
		rightClickMenu.SetCustomButton("Reverb|Default", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, DrasavoReverbPreset>("Reverb", new DrasavoReverbPreset(""))), useContentAsIcon: true));
		// Registered with a null property, so it has no command of its own. The built-in presets
		// are attached beneath it through the "Reverb|Pre-defined|" prefix in the loop below.
		rightClickMenu.SetCustomButton("Reverb|Pre-defined", null);
		// A temporary AudioSource and AudioReverbFilter are added to this GameObject. This lets
		// each built-in preset be applied to a real filter before the filter is passed to the
		// DrasavoReverbPreset constructor.
		AudioSource audioSource = base.gameObject.AddComponent<AudioSource>();
		AudioReverbFilter audioReverbFilter = base.gameObject.AddComponent<AudioReverbFilter>();
		// The loop starts at 1, skipping the enum's value 0, and stops before 27. That gives 26
		// entries, each labelled with its AudioReverbPreset enum name.
		for (int i = 1; i < 27; i++)
		{
			// Setting reverbPreset before the constructor call means the same filter is passed
			// every time, but it is configured for the preset named in that call.
			audioReverbFilter.reverbPreset = (AudioReverbPreset)i;
			rightClickMenu.SetCustomButton("Reverb|Pre-defined|" + ((AudioReverbPreset)i).ToString(), new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, DrasavoReverbPreset>("Reverb", new DrasavoReverbPreset(((AudioReverbPreset)i).ToString(), audioReverbFilter))), useContentAsIcon: true));
		}
		// Both temporary components are removed after the loop. Object.Destroy takes effect at the
		// end of the frame, after every constructor call above has run.
		Object.Destroy(audioReverbFilter);
		Object.Destroy(audioSource);
		// Without the pack's ReverbPresets.rwreverb file, the menu offers only the default and
		// built-in reverbs.
		if (!FilesManager.FileExists(FilePathLocation.ReturnPackPath() + "Audio/ReverbPresets.rwreverb"))
		{
			return;
		}
		// The file must load as a List<DrasavoReverbPreset>. Each saved preset goes directly under
		// "Reverb", by its Name, beside "Default" and "Pre-defined", and the loaded item itself
		// becomes the entry's value.
		foreach (DrasavoReverbPreset item in FilesManager.LoadFile(FilePathLocation.ReturnPackPath() + "Audio/ReverbPresets.rwreverb") as List<DrasavoReverbPreset>)
		{
			rightClickMenu.SetCustomButton("Reverb|" + item.Name, new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, DrasavoReverbPreset>("Reverb", item)), useContentAsIcon: true));
		}
	}
}
