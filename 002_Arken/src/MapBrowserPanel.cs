/*
 * Detail panel for the map picked in the browser. SetSelectedMap fills the text fields and
 * thumbnail from the item's DrasavoMapMeta. Edits to the description are written back to that meta
 * and saved. Opening loads the map and closes the Map Browser window.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapBrowserPanel : MonoBehaviour
{
    ContentItem selectedMap;

    public DrasavoText mapNameText;
    public DrasavoUIRawImage mapThumbnailImg;
    public DrasavoText mapCreatorText;
    public DrasavoText mapContentPackText;
    public DrasavoText mapCreationDateText;
    public DrasavoText mapLastModifiedText;
    public DrasavoInputField mapDescriptionField;

    public void SetSelectedMap(ContentItem map)
    {
        selectedMap = map;

        DrasavoMapMeta m = selectedMap.As<DrasavoMapMeta>();

        mapNameText.Text = m.Name;
        // An empty creator shows "None listed". An empty pack shows "User created", otherwise it
        // shows, for example, "PackName - CreatorName".
        mapCreatorText.Text = string.IsNullOrEmpty(m.MapCreator) ? "None listed" : m.MapCreator;
        mapCreationDateText.Text = m.CreationDate;
        mapLastModifiedText.Text = m.LastModified;
        mapContentPackText.Text = string.IsNullOrEmpty(m.Pack) ? "User created" : (m.Pack + " - " + m.Creator);
        mapDescriptionField.text = m.Description;
        if(m.Thumbnail != null)
        {
            // With a thumbnail, the image's parent is turned on and the image is drawn untinted.
            // Without one, the texture is cleared and the image turns black; the parent stays in
            // whatever state it was in.
            mapThumbnailImg.transform.parent.gameObject.SetActive(true);
            mapThumbnailImg.texture = m.Thumbnail.GetTexture();
            mapThumbnailImg.color = Color.white;
        }
        else
        {
            mapThumbnailImg.texture = null;
            mapThumbnailImg.color = Color.black;
        }

        // The layout is rebuilt one frame later, after the new text sizes apply.
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    public void SetDescription(string t)
    {
        // SetSelectedMap must have run first, since this writes to the meta of selectedMap.
        selectedMap.As<DrasavoMapMeta>().SetDescription(t);
        FilesManager.SaveFile(selectedMap);
    }

    public void OpenSelectedMap()
    {
        MapManagerUpgrade.LoadMap(selectedMap);
        WindowManager.WindowObjectForName("Map Browser", "map browser").GetComponent<DrasavoWindowUI>().CloseWindow();
    }

    private void OnDisable()
    {
        Debug.Log("Disbled!");
    }
}
