/*
 * Shows the selected content's blur strength on one slider and forwards slider changes to
 * ContentEditingManager. It refreshes on enable and on each selection update, with the listener
 * detached during the refresh.
 */
using UnityEngine;

public class BlurPanel : MonoBehaviour
{
	public DrasavoSlider blurStrengthSlider;


	private void OnEnable()
	{
		SetCorrectValues();
		SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
	}

	private void OnDisable()
	{
		SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
	}

	public void SetBlurStrength(float value)
	{
		ContentEditingManager.SetBlurStrength(value);
	}

	private void SetCorrectValues()
	{
		Unsubscribe();
		
		blurStrengthSlider.value = ContentEditingManager.BlurStrength;

		Subscribe();
	}

	#region Subscription
	private void Subscribe()
	{
		blurStrengthSlider.onValueChanged.AddListener(SetBlurStrength);
	}

	private void Unsubscribe()
	{
		blurStrengthSlider.onValueChanged.RemoveListener(SetBlurStrength);
	}
	#endregion

	#region Undo/Redo
	/// <summary>
	/// Adds an undo action holding a new array of the tiles currently selected.
	/// </summary>
	public void SetUndoPoint()
	{
		MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
	}
	#endregion
}
