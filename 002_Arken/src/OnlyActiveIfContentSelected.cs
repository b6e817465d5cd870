/*
 * Keeps a button usable only while content is selected and build mode is off. It rechecks on every
 * OnSelectedItemUpdated event from Awake until OnDestroy and adds a note to the tooltip while the
 * button is disabled.
 */
using UnityEngine;

public class OnlyActiveIfContentSelected : MonoBehaviour
{
	private string originalTooltipText;

	public DrasavoButton myBtn;

	public TooltipTextObject myTooltip;

	private void Awake()
	{
		if (myTooltip != null)
		{
			originalTooltipText = myTooltip.highlightText;
		}
		SelectedContentManager.OnSelectedItemUpdated += TestInteractivity;
		TestInteractivity();
	}

	private void OnDestroy()
	{
		SelectedContentManager.OnSelectedItemUpdated -= TestInteractivity;
	}

	private void TestInteractivity()
	{
		myBtn.interactable = SelectedContentManager.NoOfSelectedContent > 0 && !SelectedContentManager.BuildMode;
		if (myTooltip != null)
		{
			if (!myBtn.interactable)
			{
				// Built from the text saved in Awake, so repeated updates do not stack the note.
				myTooltip.highlightText = originalTooltipText + "\n(You must have content selected)";
			}
			else
			{
				myTooltip.highlightText = originalTooltipText;
			}
		}
	}
}
