/*
 * A map browser entry that shows a map's thumbnail and name from its DrasavoMapMeta. A double left
 * click loads the map. A left-button drag creates a draggable that carries the content item.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.EventSystems;


public class MapBrowserButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{
	public RawImage myImg;
	public ContentItem myContent;
	public DrasavoText myText;
	public Texture2D defaultImg;

	public void Initialize(ContentItem item)
	{
		myContent = item;

		// A map with no thumbnail falls back to the defaultImg texture.
		if(item.As<DrasavoMapMeta>().Thumbnail == null)
		{
			myImg.texture = defaultImg;
		}
		else
		{
			myImg.texture = item.As<DrasavoMapMeta>().Thumbnail.GetTexture();
		}

		myText.Text = item.As<DrasavoMapMeta>().Name;
	}

	public ContentItem Content
	{
		get
		{
			return myContent;
		}
	}

	public void SelectContent()
	{
		MapManagerUpgrade.LoadMap(myContent);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// The double click comes from InputManager's flag, not from eventData's click count.
		if (eventData.button == PointerEventData.InputButton.Left && InputManager.doubleLeftClicked)
		{
			SelectContent();
		}
	}

	public void OnDrag(PointerEventData eventData)
	{

        if (eventData.button != PointerEventData.InputButton.Left) { return; }

        UIUtilities.CreateDraggable(myContent);
	}

	void OnDestroy()
	{
	}
}
