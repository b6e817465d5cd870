/*
 * Holds the selection for the SelectionContentBase children under holder, and selectedContent is
 * the list that each item checks when it draws itself. A plain click replaces the selection. Ctrl,
 * or the multiSelect flag, adds to it. Shift extends it across a range of sibling indices that
 * starts at the last clicked item. Every change ends with SetSelectedImage, which updates the
 * select-all button's sprite and tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SelectionPanelBase : MonoBehaviour
{
	public Transform holder;
	public List<SelectionContentBase> selectedContent;
	/// <summary>
	/// Sibling index of the item most recently selected or unselected, used as the anchor for Shift
	/// ranges.
	/// </summary>
	protected int lastSelectedItem;

	protected string folder;
	protected string searchTerm;

	public Image selectAllImg;
	public Sprite contentSelectedSprite, noContentSelectedSprite;

	public virtual bool ContentSelected(SelectionContentBase content)
	{
		return selectedContent.Contains(content);
	}
	public virtual void SelectContent(SelectionContentBase content, bool multiSelect)
	{
		// With no modifier key and no multiSelect flag, every current item is drawn as unselected
		// and the list is replaced, so only the clicked item stays selected.
		if (!InputManager.CtrlHeld && !InputManager.ShiftHeld && !multiSelect)
		{
			foreach (SelectionContentBase obj in selectedContent)
				obj.SetUnselected();

			selectedContent = new List<SelectionContentBase>();
		}

		if (!selectedContent.Contains(content))
			selectedContent.Add(content);

		if (InputManager.ShiftHeld)
		{
			int minValue = Mathf.Min(lastSelectedItem, content.Transform().GetSiblingIndex());
			// The anchor is clamped to the last child so an index left over from a longer list
			// stays inside holder. Example: anchor 7, 5 children and clicked index 1 give the
			// range 1 to 4.
			int maxValue = Mathf.Max(Mathf.Min(lastSelectedItem, holder.childCount - 1), content.Transform().GetSiblingIndex());

			for (int y = minValue; y <= maxValue; y++)
			{
				// Children that lack the component are skipped, and items that are already
				// selected are not added a second time.
				if (holder.GetChild(y).GetComponent<SelectionContentBase>() != null && !selectedContent.Contains(holder.GetChild(y).GetComponent<SelectionContentBase>()))
				{
					selectedContent.Add(holder.GetChild(y).GetComponent<SelectionContentBase>());
					holder.GetChild(y).GetComponent<SelectionContentBase>().SelectFromMultiSelect();
				}
			}
		}

		lastSelectedItem = content.Transform().GetSiblingIndex();
		SetSelectedImage();
	}
	public virtual void UnselectContent(SelectionContentBase content, bool multiSelect)
	{
		if (!InputManager.CtrlHeld && !InputManager.ShiftHeld && !multiSelect)
		{
			foreach (SelectionContentBase obj in selectedContent)
				obj.SetUnselected();

			selectedContent = new List<SelectionContentBase>();
		}
		selectedContent.Remove(content);

		if (InputManager.ShiftHeld)
		{
			int minValue = Mathf.Min(lastSelectedItem, content.Transform().GetSiblingIndex());
			int maxValue = Mathf.Max(Mathf.Min(lastSelectedItem, holder.childCount - 1), content.Transform().GetSiblingIndex());

			for (int y = minValue; y <= maxValue; y++)
			{
				// Each item in the range is taken out of the list and then redrawn from the
				// updated list.
				selectedContent.Remove(holder.GetChild(y).GetComponent<SelectionContentBase>());
				if (holder.GetChild(y).GetComponent<SelectionContentBase>() != null)
					holder.GetChild(y).GetComponent<SelectionContentBase>().SelectFromMultiSelect();
			}
		}
		lastSelectedItem = content.Transform().GetSiblingIndex();
		SetSelectedImage();
	}

	public virtual void ToggleSelectAll()
	{
		// The list counts as fully selected when its count equals holder's child count.
		if (selectedContent.Count == holder.transform.childCount)
			DeselectAllContent();
		else
			SelectAllContent();
	}
	public virtual void SelectAllContent()
	{
		for (int i = 0; i < holder.transform.childCount; i++)
		{
			SelectionContentBase content = holder.GetChild(i).GetComponent<SelectionContentBase>();

			if (content != null)
				if (!selectedContent.Contains(content))
				{
					selectedContent.Add(content);
					content.SelectFromMultiSelect();
				}
		}
		SetSelectedImage();
	}
	public virtual void DeselectAllContent()
	{
		// The list is cleared first so that each item's SetSelectedImage reads an empty list and
		// shows its unselected sprite.
		selectedContent = new List<SelectionContentBase>();

		for (int i = 0; i < holder.transform.childCount; i++)
		{
			SelectionContentBase content = holder.GetChild(i).GetComponent<SelectionContentBase>();

			if (content != null)
				content.SetSelectedImage();
		}
		SetSelectedImage();
	}

	/// <summary>
	/// Empty hook for subclasses.
	/// </summary>
	public virtual void RefreshContent() { }
	public virtual void SetSelectedImage()
	{
		// Returns early when there is no select-all image or the list is still null.
		if (selectAllImg == null || selectedContent == null)
			return;

		try
		{
			selectAllImg.sprite = selectedContent.Count > 0 ? contentSelectedSprite : noContentSelectedSprite;

			if (selectAllImg.GetComponent<TooltipTextObject>() != null)
			{
				if (selectedContent.Count == holder.transform.childCount)
					selectAllImg.GetComponent<TooltipTextObject>().highlightText = "Deselect All";
				else
					selectAllImg.GetComponent<TooltipTextObject>().highlightText = "Select All";
			}
		}
		catch (Exception x)
		{
			// Logs the image and its tooltip component, then rethrows the exception.
			Debug.Log("Set selected image bug!");
			Debug.Log("Select all img: " + selectAllImg);
			Debug.Log("Tooltip: " + selectAllImg.GetComponent<TooltipTextObject>());
			throw x;
		}
	}
}
