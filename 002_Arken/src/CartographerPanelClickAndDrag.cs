/*
 * Lets a panel entry identified by menuName be dragged out as a content item, or, on right-click,
 * be added to or removed from the T3 quick-access shortcuts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CartographerPanelClickAndDrag : MonoBehaviour, IDragHandler, IPointerClickHandler
{
	public string menuName;

	public void OnDrag(PointerEventData eventData)
	{
		// Only left mouse drags create a draggable
		if (eventData.button != PointerEventData.InputButton.Left)
			return;

		// Here menuName is the ContentItem's first argument, while the right-click actions pass it
		// as the second.
		UIUtilities.CreateDraggable(new ContentItem(menuName, null, false));
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Show T3 context menu
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			RightClickMenu2 rightClickMenu = UIUtilities.RightClickMenu("T3 Menu options");
			
			// The menu offers only the action that applies: remove when a shortcut for menuName
			// already exists, add otherwise.
			if (T3ShortcutManager.ButtonExists(menuName))
			{
				rightClickMenu.SetCustomButton("Remove from quick access",
					new RightClickProperty("T3 - Remove from quick access", new ContentItem("", menuName, false), null));
			}
			else//show opposite option
			{
				rightClickMenu.SetCustomButton("Add to quick access",
					new RightClickProperty("T3 - Add to quick access", new ContentItem("", menuName, false), null));
			}
		}
	}
}
