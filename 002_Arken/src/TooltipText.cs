/*
 * Shows a tooltip box next to the pointer, with text and an optional thumbnail. SetText fills the
 * box, places it and starts SetImageSize. SetImageSize waits one frame, sizes the rect from the
 * measured text, then starts RefreshLayout, which waits another frame, rebuilds the layout and
 * only then shows the background image. Update does nothing until sizeCalculated is set. After
 * that it follows the pointer every frame, flips the box to the left side when its right edge
 * would cross the canvas, and lifts it when its bottom edge falls below zero.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class TooltipText : MonoBehaviour
{
	public DrasavoText myText;

	public RawImage thumbnailImg;

	private bool flipped;

	private bool sizeCalculated;

	private Vector2 offset;

	private float canvasWidth;

	private RectTransform myRect;

	public Sprite multiLineSprite;

	public void SetText(string text, Vector2 o, Texture2D img = null)
	{
		myRect = GetComponent<RectTransform>();
		offset = o;
		if (text != null)
		{
			// Literal backslash-n sequences in the input become real line breaks, so text coming
			// from data can span lines.
			text = text.Replace("\\n", "\n");
		}
		if (!string.IsNullOrEmpty(text))
		{
			myText.Text = text;
			// Multi-line text swaps in multiLineSprite and moves the pivot to 75% of the height.
			if (myText.text.IndexOf('\n') > -1)
			{
				GetComponent<Image>().sprite = multiLineSprite;
				GetComponent<RectTransform>().pivot = new Vector2(0f, 0.75f);
			}
		}
		if (img != null)
		{
			thumbnailImg.texture = img;
			thumbnailImg.gameObject.SetActive(value: true);
		}
		StartCoroutine(SetImageSize());
		// The first placement is 30 units right of the pointer plus offset.
		base.transform.position = (Vector2)InputManager.MousePosition + new Vector2(flipped ? (-30f - offset.x) : (30f + offset.x), offset.y);
		// When InputManager.MouseScreen is not zero, the position is also shifted by half the
		// popup canvas size.
		if (InputManager.MouseScreen != 0)
		{
			base.transform.position -= (Vector3)(CanvasManager.PopupCanvas.GetComponent<RectTransform>().sizeDelta / 2f);
		}
		canvasWidth = ((RectTransform)CanvasManager.PopupCanvas).sizeDelta.x;
	}

	private IEnumerator SetImageSize()
	{
		yield return null;
		// Empty text gives 300x300 with a thumbnail and 0x0 without one. Otherwise padding is
		// added to the text bounds, for example 200x40 bounds with no thumbnail gives 290x50.
		if (myText.text.Length == 0)
		{
			((RectTransform)base.transform).sizeDelta = new Vector2((thumbnailImg.texture == null) ? 0 : 300, (thumbnailImg.texture == null) ? 0 : 300);
		}
		else
		{
			((RectTransform)base.transform).sizeDelta = (Vector2)myText.textBounds.size + new Vector2((thumbnailImg.texture == null) ? 90 : 300, (thumbnailImg.texture == null) ? 10 : 300);
		}
		sizeCalculated = true;
		if (myText.text.IndexOf('\n') > -1)
		{
			// Example: text bounds 145 high with no thumbnail lowers offset.y by 40.
			offset -= new Vector2(0f, myText.textBounds.size.y + ((thumbnailImg.texture == null) ? 0 : 80) - 105f);
		}
		StartCoroutine(RefreshLayout());
	}

	private IEnumerator RefreshLayout()
	{
		yield return null;
		LayoutRebuilder.ForceRebuildLayoutImmediate(base.transform as RectTransform);
		GetComponent<Image>().enabled = true;
	}

	private void Update()
	{
		if (!sizeCalculated)
		{
			return;
		}
		// Example: on a 1920 canvas, localPosition.x 600 plus width 400 plus 960 plus 60 gives
		// 2020, which exceeds 1920, so the box flips.
		if (!flipped && ((RectTransform)base.transform).localPosition.x + ((RectTransform)base.transform).sizeDelta.x + canvasWidth / 2f + 60f > canvasWidth)
		{
			Flip();
		}
		base.transform.position = (Vector2)InputManager.MousePositionRelative + new Vector2(flipped ? (-20f - offset.x) : (20f + offset.x), -20f + offset.y);
		float bottomEdge = base.transform.position.y - myRect.rect.height;
		// A negative bottomEdge means the box hangs below zero, so it is raised by exactly that
		// amount.
		if (bottomEdge < 0f)
		{
			base.transform.position += new Vector3(0f, 0f - bottomEdge, 0f);
		}
	}

	private void Flip()
	{
		flipped = !flipped;
		// The text and thumbnail get the same -1 scale, which cancels the parent's mirroring so
		// they are not drawn backwards.
		base.transform.localScale = new Vector3(flipped ? (-1) : 1, 1f, 1f);
		myText.transform.localScale = new Vector3(flipped ? (-1) : 1, 1f, 1f);
		thumbnailImg.transform.localScale = new Vector3(flipped ? (-1) : 1, 1f, 1f);
		UIUtilities.RefreshLayoutOneFrameDelay(myRect);
	}
}
