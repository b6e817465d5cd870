/*
 * Gives admins hotkeys, active only while the default-placement admin setting is on and no text
 * box has focus, to set the default placement type of the selected tile assets or hide them from
 * view, saving each changed asset.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SetDefaultPalcementTypeAdmin : MonoBehaviour {
	void Update(){
		if(!AdminSettings.defaultPlacementMode || TextBoxActive.isInTextbox) return;
		if(Input.GetKeyDown(KeyCode.T))
		{
			SetDefaultPlacementMode(MapOptions.ObjectPlacementType.Tile);
		}
		else if(Input.GetKeyDown(KeyCode.L))
		{
			SetDefaultPlacementMode(MapOptions.ObjectPlacementType.Line);
		}
		else if(Input.GetKeyDown(KeyCode.I))
		{
			SetDefaultPlacementMode(MapOptions.ObjectPlacementType.Object);
		}
		else if(Input.GetKeyDown(KeyCode.H))
		{
			SetHidden();
		}
	}
	/// <summary>
	/// Only the first variation of each tile is changed; non-tile selections are skipped, yet the
	/// prompt counts the whole selection.
	/// </summary>
	private void SetDefaultPlacementMode(MapOptions.ObjectPlacementType t)
	{
		if(FileSelection.SelectedContent == null) return;
		foreach(MultiSelectable f in FileSelection.SelectedContent)
		{
			ContentItem c = DrasavoLibraryUpgrade.GetContentForFilepath(f.GetFullFilePathOfSelectedContent, false);
			if(c.Content is DrasavoTileMeta)
			{
				c.As<DrasavoTileMeta>().Variations[0].SetDefaultPlacementType(t);
				FilesManager.SaveFile(c);
			}
		}
		PromptManager.TempPrompt(FileSelection.SelectedContent.Count.ToString()+ " map assets changed to default placement:\n"+t.ToString(), 1f);
	}

	private void SetHidden()
	{
		if(FileSelection.SelectedContent == null) return;
		foreach(MultiSelectable f in FileSelection.SelectedContent)
		{
			ContentItem c = DrasavoLibraryUpgrade.GetContentForFilepath(f.GetFullFilePathOfSelectedContent, false);
			if(c.Content is DrasavoTileMeta)
			{
				c.As<DrasavoTileMeta>().SetHiddenFromView(true);
				FilesManager.SaveFile(c);
			}
		}
		PromptManager.TempPrompt(FileSelection.SelectedContent.Count.ToString()+" map assets hidden from view", 1f);

	}
}
