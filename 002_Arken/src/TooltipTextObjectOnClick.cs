/*
 * Shows the tooltip prefab when the object is clicked and keeps it for at least minimumHoverTime
 * after the pointer leaves. OnPointerClick cancels any pending hide, subscribes ManualUpdate to
 * EverythingManager.OnUpdate once to count shown time, and opens the box. Pointer exit starts
 * HoverStopped, which waits out the remaining time and then calls DestroyTextBox. DestroyTextBox
 * removes the box, unsubscribes and resets the timer.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;


public class TooltipTextObjectOnClick : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerExitHandler, IDragHandler
{
	public string highlightText;

	public Texture2D highlightImage;

	protected GameObject myTextBox;

	public Vector2 offset;

	private float currentHoverTime;

	public float minimumHoverTime;

	private bool updateSubscribed;

	public virtual void MouseStartHover()
	{
		if (string.IsNullOrEmpty(highlightText) && highlightImage == null)
		{
			return;
		}
		if (myTextBox == null)
		{
			myTextBox = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/TooltipTextBox"), CanvasManager.PopupCanvas) as GameObject;
		}
		myTextBox.GetComponent<TooltipText>().SetText(highlightText, offset, highlightImage);
		// Unlike the hover variant, this uses InputManager.MousePosition.
		myTextBox.transform.position = (Vector2)InputManager.MousePosition + new Vector2(100f, -30f) + offset;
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

	private void ManualUpdate()
	{
		currentHoverTime += Time.deltaTime;
	}

	public virtual void MouseDrag()
	{
	}

	public virtual void MouseStopHover()
	{
		// Stopping coroutines first leaves only one pending hide.
		StopAllCoroutines();
		StartCoroutine(HoverStopped());
	}

	private IEnumerator HoverStopped()
	{
		yield return null;
		// Example: minimumHoverTime 1.5 with 0.5 elapsed waits a further 1.0 seconds. Once the
		// minimum is reached, the box goes after just one frame.
		if (currentHoverTime < minimumHoverTime)
		{
			yield return new WaitForSeconds(minimumHoverTime - currentHoverTime);
		}
		DestroyTextBox();
	}

	private void DestroyTextBox()
	{
		if (myTextBox != null)
		{
			UnityEngine.Object.Destroy(myTextBox);
		}
		myTextBox = null;
		// Unsubscribing here, which OnDestroy and OnDisable also reach, stops the manager from
		// calling ManualUpdate after the box is gone.
		EverythingManager.OnUpdate -= ManualUpdate;
		updateSubscribed = false;
		currentHoverTime = 0f;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		MouseStopHover();
	}

	private void OnDestroy()
	{
		DestroyTextBox();
	}

	private void OnDisable()
	{
		DestroyTextBox();
	}

	public void OnDrag(PointerEventData eventData)
	{
		MouseDrag();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// A repeat click cancels a pending hide. The timer is not reset, so it keeps counting from
		// the first click.
		StopAllCoroutines();
		if (!updateSubscribed)
		{
			EverythingManager.OnUpdate += ManualUpdate;
			updateSubscribed = true;
		}
		MouseStartHover();
	}
}
