/*
 * Mirrors the blocking settings of the selected content in a set of checkboxes and a collider-mode
 * dropdown, and sends user changes to ContentEditingManager. SetCorrectValues runs on enable and
 * on each SelectedContentManager selection update. It removes the widget listeners, copies every
 * ContentEditingManager value into the widgets, then adds the listeners back, so only user edits
 * reach the Set methods. Each Set method is a one-line forward to the matching
 * ContentEditingManager setter.
 */
using UnityEngine;

public class BlockingPanel : MonoBehaviour
{
	public DrasavoCheckbox blockingEnabledToggle;
	public DrasavoCheckbox blockingToggleableToggle;
	public DrasavoCheckbox blockLightToggle;
	public DrasavoCheckbox blockVisionToggle;
	public DrasavoCheckbox blockSoundToggle;
	public DrasavoCheckbox blockMovementToggle;
	public DrasavoCheckbox blockOneWayToggle;
	public DrasavoCheckbox blockOneWayDirectionToggle;
	public DrasavoDropdown colliderModeDropdown;

	/// <summary>
	/// Refreshes first so the widgets are right before any selection change arrives.
	/// </summary>
	private void OnEnable()
	{
		SetCorrectValues();
		SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
	}

	/// <summary>
	/// Only the selection handler is removed; the panel stops refreshing while disabled.
	/// </summary>
	private void OnDisable()
	{
		SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
	}

	/// <summary>
	/// Must stay wrapped by Unsubscribe and Subscribe, or writing isOn or value here could reach
	/// the Set methods and write the read values back to the selection.
	/// </summary>
	private void SetCorrectValues()
	{
		Unsubscribe();

		blockingEnabledToggle.isOn = ContentEditingManager.BlockingEnabled;
		blockingToggleableToggle.isOn = ContentEditingManager.BlockingToggleable;
		blockLightToggle.isOn = ContentEditingManager.BlocksLight;
		blockVisionToggle.isOn = ContentEditingManager.BlocksVision;
		blockSoundToggle.isOn = ContentEditingManager.BlocksSound;
		blockMovementToggle.isOn = ContentEditingManager.BlocksMovement;
		blockOneWayToggle.isOn = ContentEditingManager.BlockingOneWay;
		blockOneWayDirectionToggle.isOn = ContentEditingManager.BlockingOneWayDirection;

		// ColliderMode is used directly as the dropdown's option index, so its numbering must
		// match the order of the dropdown's options.
		colliderModeDropdown.value = ContentEditingManager.ColliderMode;
		colliderModeDropdown.RefreshShownValue();

		Subscribe();
	}

	#region Scripting
	public void SetBlockingEnabled(bool val) => ContentEditingManager.SetBlockingEnabled(val);
	public void SetBlockingToggleable(bool val) => ContentEditingManager.SetBlockingToggleable(val);
	public void SetBlocksLight(bool val) => ContentEditingManager.SetBlocksLight(val);
	public void SetBlocksVision(bool val) => ContentEditingManager.SetBlocksVision(val);
	public void SetBlocksSound(bool val) => ContentEditingManager.SetBlocksSound(val);
	public void SetBlocksMovement(bool val) => ContentEditingManager.SetBlocksMovement(val);
	/// <summary>
	/// The panel's "Blocks" names map to the manager's "Blocking" setters for both one-way options.
	/// </summary>
	public void SetBlocksOneWay(bool val) => ContentEditingManager.SetBlockingOneWay(val);
	public void SetBlocksOneWayDirection(bool val) => ContentEditingManager.SetBlockingOneWayDirection(val);
	/// <summary>
	/// Receives the dropdown's selected option index, the same index SetCorrectValues writes from
	/// ColliderMode.
	/// </summary>
	public void SetColliderMode(int val) => ContentEditingManager.SetColliderMode(val);
	#endregion

	#region Subscribing
	/// <summary>
	/// Each AddListener here needs a matching RemoveListener in Unsubscribe; an unmatched one would
	/// stay live during refreshes and be added again on the next refresh.
	/// </summary>
	private void Subscribe()
	{
		blockingEnabledToggle.onValueChanged.AddListener(SetBlockingEnabled);
		blockingToggleableToggle.onValueChanged.AddListener(SetBlockingToggleable);
		blockLightToggle.onValueChanged.AddListener(SetBlocksLight);
		blockVisionToggle.onValueChanged.AddListener(SetBlocksVision);
		blockSoundToggle.onValueChanged.AddListener(SetBlocksSound);
		blockMovementToggle.onValueChanged.AddListener(SetBlocksMovement);
		blockOneWayToggle.onValueChanged.AddListener(SetBlocksOneWay);
		blockOneWayDirectionToggle.onValueChanged.AddListener(SetBlocksOneWayDirection);

		colliderModeDropdown.onValueChanged.AddListener(SetColliderMode);
	}

	private void Unsubscribe()
	{
		blockingEnabledToggle.onValueChanged.RemoveListener(SetBlockingEnabled);
		blockingToggleableToggle.onValueChanged.RemoveListener(SetBlockingToggleable);
		blockLightToggle.onValueChanged.RemoveListener(SetBlocksLight);
		blockVisionToggle.onValueChanged.RemoveListener(SetBlocksVision);
		blockSoundToggle.onValueChanged.RemoveListener(SetBlocksSound);
		blockMovementToggle.onValueChanged.RemoveListener(SetBlocksMovement);
		blockOneWayToggle.onValueChanged.RemoveListener(SetBlocksOneWay);
		blockOneWayDirectionToggle.onValueChanged.RemoveListener(SetBlocksOneWayDirection);

		colliderModeDropdown.onValueChanged.RemoveListener(SetColliderMode);
	}
	#endregion
}
