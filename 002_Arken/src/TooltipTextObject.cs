/*
 * Shows the shared tooltip prefab while the pointer is over this object. OnPointerEnter confirms
 * the hit with raycasts and starts hover only if this object is among the results. Start runs the
 * same check for a pointer that is already over the object when it appears. MouseStartHover
 * creates the box once under the popup canvas and passes it the text, offset and image. The
 * setters push changes into an open box, and exit, disable or destroy remove it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class TooltipTextObject : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IDragHandler
{
	public string highlightText;

	public Texture2D highlightImage;

	protected GameObject myTextBox;

	public Vector2 offset;

	private void Start()
	{
		// Without pointer data there is nothing to raycast, so no hover is started at creation.
		if (InputManager.PointerData() == null)
		{
			return;
		}
		List<RaycastResult> list = new List<RaycastResult>();
		EventSystem.current.RaycastAll(InputManager.PointerData(), list);
		foreach (RaycastResult item in list)
		{
			if (item.gameObject == base.gameObject)
			{
				MouseStartHover();
			}
		}
	}

	public virtual void MouseStartHover()
	{
		// With neither text nor image there is nothing to show, and no box is created.
		if (string.IsNullOrEmpty(highlightText) && highlightImage == null)
		{
			return;
		}
		if (myTextBox == null)
		{
			myTextBox = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/TooltipTextBox"), CanvasManager.PopupCanvas) as GameObject;
		}
		myTextBox.GetComponent<TooltipText>().SetText(highlightText, offset, highlightImage);
		// This placement overrides the one SetText made, until TooltipText.Update starts following
		// the pointer.
		myTextBox.transform.position = (Vector2)InputManager.MousePositionRelative + new Vector2(100f, -30f) + offset;
		// Objects that have a DrasavoButton do not play the tooltip sound here.
		if (!GetComponent<DrasavoButton>())
		{
			UISoundManager.PlaySound(UISoundManager.SoundType.Tooltip, base.transform.position.x, 1f, 1f, false);
		}
	}

	public virtual void SetHighlightText(string text)
	{
		highlightText = text;
		if (myTextBox != null)
		{
			myTextBox.GetComponent<TooltipText>().SetText(highlightText, offset, highlightImage);
		}
	}

	public virtual void SetHighlightTexture(Texture2D tex)
	{
		highlightImage = tex;
		if (myTextBox != null)
		{
			myTextBox.GetComponent<TooltipText>().SetText(highlightText, offset, highlightImage);
		}
	}

	public virtual void MouseDrag()
	{
	}

	public virtual void MouseStopHover()
	{
		if (myTextBox != null)
		{
			UnityEngine.Object.Destroy(myTextBox);
		}
		// Cleared so the next hover instantiates a new box.
		myTextBox = null;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Any exception is swallowed and hover is not started. For example, if no object is tagged
		// MapCanvas, the lookup returns null and the chained call throws.
		try
		{
			List<RaycastResult> list = new List<RaycastResult>();
			CanvasManager.CanvasRaycaster.Raycast(eventData, list);
			// Each later canvas is raycast only if the one before found nothing. These later
			// raycasts use InputManager.PointerData() instead of eventData.
			if (list.Count == 0)
			{
				CanvasManager.PopunderCanvas.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), list);
				if (list.Count == 0)
				{
					GameObject.FindGameObjectWithTag("MapCanvas").GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), list);
					if (list.Count == 0)
					{
						return;
					}
				}
			}
			foreach (RaycastResult item in list)
			{
				if (item.gameObject == base.gameObject)
				{
					MouseStartHover();
					break;
				}
			}
		}
		catch
		{
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		MouseStopHover();
	}

	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(myTextBox);
	}

	private void OnDisable()
	{
		UnityEngine.Object.Destroy(myTextBox);
	}

	public void OnDrag(PointerEventData eventData)
	{
		MouseDrag();
	}
}
