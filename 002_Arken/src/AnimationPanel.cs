/*
 * Keeps a panel of animation controls in step with the selected content and sends each user edit
 * to ContentEditingManager. On enable, and again whenever SelectedContentManager reports a new
 * selection, SetCorrectValues reads every value from ContentEditingManager into the widgets. It
 * detaches the widget listeners first and reattaches them afterwards, so those widget writes are
 * not sent back as edits. Each public setter forwards one widget value to a matching
 * ContentEditingManager call, and SetUndoPoint records the selected tiles for undo.
 */
using UnityEngine;

public class AnimationPanel : MonoBehaviour
{
	public DrasavoCheckbox animationPlaying;
	public DrasavoCheckbox animationLooping;
	public DrasavoInputField animationFramerateInput;
	public DrasavoSlider goToFrameSlider;

	public DrasavoCheckbox animationDestroyAfterPlaying;

	public DrasavoCheckbox animationDelay;
	public DrasavoSlider animationDelayTime;
	public DrasavoSlider animationVariance;
	public DrasavoCheckbox animationDeactivateOnDelay;

	/// <summary>
	/// Fills the widgets before subscribing, so the panel is correct at once rather than after the
	/// next selection change.
	/// </summary>
	private void OnEnable()
	{
		SetCorrectValues();
		SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
	}

	/// <summary>
	/// Removing the handler means selection changes no longer refresh this panel while it is
	/// disabled.
	/// </summary>
	private void OnDisable()
	{
		SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
	}

	public void SetAnimationPlaying(bool value)
	{
		ContentEditingManager.SetAnimationPlay(value);
	}

	public void SetAnimationLooping(bool value)
	{
		ContentEditingManager.SetAnimationLoop(value);
	}

	/// <summary>
	/// Empty text and text that float.TryParse rejects under the current culture are ignored, so
	/// clearing the field sends nothing, while "24" sends 24.
	/// </summary>
	public void SetAnimationFramerate(string value)
	{
		if (string.IsNullOrEmpty(value))
			return;

		float inputValue = 0;
		if (float.TryParse(value, out inputValue))
		{
			ContentEditingManager.SetAnimationFramerate(inputValue);
		}
	}

	/// <summary>
	/// Passes the slider value unchanged; SetCorrectValues fills the slider 1-based, showing frame
	/// index n as n + 1.
	/// </summary>
	public void GoDirectlyToFrame(float value)
	{
		ContentEditingManager.SetAnimationFrameDirectly(value);
	}

	public void SetAnimationDelay(bool value)
	{
		ContentEditingManager.SetAnimationDelay(value);
	}

	public void SetAnimationDelayTime(float value)
	{
		ContentEditingManager.SetAnimationDelayTime(value);
	}

	public void SetAnimationDelayVariance(float value)
	{
		ContentEditingManager.SetAnimationDelayTimeVariance(value);
	}

	public void SetAnimationDeactivateOnDelay(bool value)
	{
		ContentEditingManager.SetAnimationDeactivateOnDelay(value);
	}

	public void SetAnimationDestroyAfterPlaying(bool val) => ContentEditingManager.SetAnimationDestroyAfterPlaying(val);


	#region Selected Values
	// --------------------------------------------------------
	// Selected Values
	// --------------------------------------------------------
	private void SetCorrectValues()
	{
		// Listeners must be off before the writes below, or setting isOn or value could call the
		// setters and write the read values back to the selection.
		Unsubscribe();

		animationPlaying.isOn = ContentEditingManager.AnimationPlaying;
		// The looping box shows the opposite of AnimationTriggered, so a triggered animation
		// appears as not looping, while SetAnimationLooping passes the box state straight to
		// SetAnimationLoop.
		animationLooping.isOn = !ContentEditingManager.AnimationTriggered;
		// The framerate text goes through the field's SliderUIValue component and is applied on
		// the next frame rather than written to the field here.
		animationFramerateInput.GetComponent<SliderUIValue>().SetValueDirectlyNextFrame(ContentEditingManager.AnimationFramerate.ToString());

		// The range is 1 to AnimationNoOfFrames; with 10 frames and AnimationCurrentFrame 3, the
		// slider shows 4.
		goToFrameSlider.minValue = 1;
		goToFrameSlider.maxValue = ContentEditingManager.AnimationNoOfFrames;
		goToFrameSlider.value = 1;
		goToFrameSlider.value = ContentEditingManager.AnimationCurrentFrame + 1;

		animationDelay.isOn = ContentEditingManager.AnimationDelay;
		animationDelayTime.value = ContentEditingManager.AnimationDelayTime;
		animationVariance.value = ContentEditingManager.AnimationDelayTimeVariance;
		animationDeactivateOnDelay.isOn = ContentEditingManager.AnimationDeactivateOnDelay;
		animationDestroyAfterPlaying.isOn = ContentEditingManager.AnimationDestroyAfterOnePlay;


		// Reattached only after every widget holds the selection's values.
		Subscribe();
	}
	#endregion

	#region Subscribing
	// --------------------------------------------------------
	// Subscribing
	// --------------------------------------------------------
	private void Subscribe()
	{
		animationPlaying.onValueChanged.AddListener(SetAnimationPlaying);
		animationLooping.onValueChanged.AddListener(SetAnimationLooping);
		animationFramerateInput.onValueChanged.AddListener(SetAnimationFramerate);
		goToFrameSlider.onValueChanged.AddListener(GoDirectlyToFrame);

		animationDelay.onValueChanged.AddListener(SetAnimationDelay);
		animationDelayTime.onValueChanged.AddListener(SetAnimationDelayTime);
		animationVariance.onValueChanged.AddListener(SetAnimationDelayVariance);
		animationDeactivateOnDelay.onValueChanged.AddListener(SetAnimationDeactivateOnDelay);

		animationDestroyAfterPlaying.onValueChanged.AddListener(SetAnimationDestroyAfterPlaying);
	}

	private void Unsubscribe()
	{
		animationPlaying.onValueChanged.RemoveListener(SetAnimationPlaying);
		animationLooping.onValueChanged.RemoveListener(SetAnimationLooping);
		animationFramerateInput.onValueChanged.RemoveListener(SetAnimationFramerate);
		goToFrameSlider.onValueChanged.RemoveListener(GoDirectlyToFrame);

		animationDelay.onValueChanged.RemoveListener(SetAnimationDelay);
		animationDelayTime.onValueChanged.RemoveListener(SetAnimationDelayTime);
		animationVariance.onValueChanged.RemoveListener(SetAnimationDelayVariance);
		animationDeactivateOnDelay.onValueChanged.RemoveListener(SetAnimationDeactivateOnDelay);

		animationDestroyAfterPlaying.onValueChanged.RemoveListener(SetAnimationDestroyAfterPlaying);
	}
	#endregion

	#region Undo/Redo Functionality
	// --------------------------------------------------------
	// Undo/Redo Functionality
	// --------------------------------------------------------
	public void SetUndoPoint()
	{
		MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
	}
	#endregion
}
