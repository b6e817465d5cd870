/*
 * A selectable list item that sends its clicks to the owning SelectionPanelBase and then shows
 * that panel's selection state in its button sprite. The panel holds the real selection list.
 * Initialize has to run before any select call or OnDestroy, because both use basePanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionContentBase : MonoBehaviour
{
	protected string myPath, basePath;
	protected string extensionPath;

	protected SelectionPanelBase basePanel;

	public Image selectedButton;
	public Sprite selectedSprite, unSelectedSprite;

	public virtual void Initialize(SelectionPanelBase panel, string path, string bPath)
	{
		basePanel = panel;
		myPath = path;
		basePath = bPath;
	}

	public virtual void Select()
	{
		// Clicks made while the right mouse button is held are ignored, so a right-click never
		// toggles selection.
		if (Input.GetMouseButton(1))
			return;

		if (basePanel.ContentSelected(this))
			basePanel.UnselectContent(this, false);
		else basePanel.SelectContent(this, false);

		SetSelectedImage();
	}
	/// <summary>
	/// Passing true to the panel keeps the rest of the selection even when Ctrl and Shift are not
	/// held.
	/// </summary>
	public virtual void MultiSelect()
	{
		if (Input.GetMouseButton(1))
			return;

		if (basePanel.ContentSelected(this))
			basePanel.UnselectContent(this, true);
		else basePanel.SelectContent(this, true);

		SetSelectedImage();
	}
	public virtual void SelectFromMultiSelect()
	{
		SetSelectedImage();
	}
	public virtual Transform Transform()
	{
		return transform;
	}
	public virtual void SetUnselected()
	{
		selectedButton.sprite = unSelectedSprite;
	}
	public virtual void SetSelectedImage()
	{
		selectedButton.sprite = basePanel.ContentSelected(this) ? selectedSprite : unSelectedSprite;
	}

	public virtual string MyPath { get { return myPath; } }
	public virtual string BasePath { get { return basePath; } }

	public virtual void Delete()
	{
		Destroy(gameObject);
	}

	protected virtual void OnDestroy()
	{
		// Removes this item from the panel's list when it is destroyed. The true flag stops the
		// other selections from being cleared.
		basePanel.UnselectContent(this, true);
	}
}
