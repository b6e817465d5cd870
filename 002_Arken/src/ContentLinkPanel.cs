/*
 * Shows what the current content link points to and lets the user change its two link options, all
 * held in ContentEditingManager. OnEnable fills the labels and checkboxes at once and then refills
 * them on every selection change reported by SelectedContentManager, until OnDisable unhooks that
 * handler. SetContentTextValues reads the link path and tests its shape in a fixed order: empty,
 * the multiple-selection marker, "://", a "UID:" prefix, pipe-separated forms keyed by a prefix or
 * an inner "|B|" or "|F|" tag, and finally a plain library path. The first test that matches sets
 * all three labels and returns.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentLinkPanel : MonoBehaviour
{
    public DrasavoText contentNameText;
    public DrasavoText contentTypeText;
    public DrasavoText contentPackText;
    public DrasavoCheckbox useDefaultTintToggle;
    public DrasavoCheckbox visibleOnLowerLevelToggle;

    void OnEnable()
    {
        // Filling before subscribing means the panel shows the current link even if no selection
        // change follows.
        SetCorrectValues();

        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    void OnDisable()
    {
        // The event is reached through the type name, so it is static; without this removal a
        // disabled panel would keep being refreshed.
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    public void ActivateContentLink()
    {
        ContentEditingManager.ActivateLink();
    }

    private void SetCorrectValues()
    {
        SetContentTextValues();
        // Each checkbox is set through the WithoutNotify call and then refreshed, so showing the
        // stored value does not report a change back to ContentEditingManager.
        useDefaultTintToggle.SetIsOnWithoutNotify(ContentEditingManager.ContentLinkUseDefaultTint);
        useDefaultTintToggle.RefreshButton();
        visibleOnLowerLevelToggle.SetIsOnWithoutNotify(ContentEditingManager.ContentLinkVisibleOnLowerLevel);
        visibleOnLowerLevelToggle.RefreshButton();
    }

    private void SetContentTextValues()
    {
        // The path is parsed in the order of the checks below, so an earlier shape wins over a
        // later one, e.g. a "://" path containing "|" is always labelled as a web link.
        string contentPath = ContentEditingManager.ContentLinkPath;
        // A null or empty path leaves only the bare bold headings.
        if (string.IsNullOrEmpty(contentPath))
        {
            contentNameText.Text = "<b>Name:</b>";
            contentTypeText.Text = "<b>Type:</b>";
            contentPackText.Text = "<b>Pack:</b>";
            return;
        }

        // This is an exact string match on the marker text; any other text falls through to the
        // later checks.
        if (contentPath == "Multiple links selected")
        {
            contentNameText.Text = "<b>Name:</b> Multiple links selected";
            contentTypeText.Text = "<b>Type:</b>";
            contentPackText.Text = "<b>Pack:</b>";
            useDefaultTintToggle.SetIsOnWithoutNotify(ContentEditingManager.ContentLinkUseDefaultTint);
            useDefaultTintToggle.RefreshButton();
            return;
        }
        
        // Any path containing "://" counts as a web link, and the whole path is shown as its name.
        if(contentPath.Contains("://"))
        {
            contentNameText.Text = "<b>Name:</b> " + contentPath;
            contentTypeText.Text = "<b>Type:</b> Web Link";
            contentPackText.Text = "<b>Pack:</b>";
            return;
        }
        
        if(contentPath.StartsWith("UID:"))
        {
           // A comma means several UIDs are listed, so no single tile is looked up.
           if(contentPath.Contains(','))
				{
					contentNameText.Text = "<b>Name:</b> Multiple objects";
				}
				else
				{
					// Example: "UID:123|x" splits to "UID:123", Substring(4) gives "123", parsed
					// as the long 123; text that is not a number makes long.Parse throw.
					DrasavoMapTileUpgradeBase tile = MapManagerUpgrade.CurrentMap.GetMapTileForUID(long.Parse(contentPath.Split('|')[0].Substring(4)));
					if(tile != null)
					{
						contentNameText.Text = "<b>Name:</b> " + tile.TileInfo.PresetName;	
					}
					else
					{
						contentNameText.Text = "<b>Name:</b> Missing tile";
						
					}
				}
				contentTypeText.Text = "<b>Type:</b> Map object selection";
				contentPackText.Text = "<b>Pack:</b>";
            return;
        }

        // Pipe forms are told apart by prefix first and by the inner "|B|" and "|F|" tags last, so
        // a prefixed path that also contains a tag takes the prefix branch.
        if(contentPath.Contains('|'))
        {
            string[] splitValues = contentPath.Split('|');
            if(contentPath.StartsWith("WINDOW"))
            {
                // For "WINDOW|Dice" the second field, "Dice", is the shown name.
                contentNameText.Text = "<b>Name:</b> " + splitValues[1];
                contentTypeText.Text = "<b>Type:</b> Toolkit window";
                contentPackText.Text = "<b>Pack:</b>";
                return;
            }
            else if(contentPath.StartsWith("AMBON") || contentPath.StartsWith("AMBOFF"))
            {
                // For this form the first field is the library path and the third field is
                // appended to the content name.
                ContentItem content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(splitValues[0]);
                if(content == null)
                {
                    contentNameText.Text = "<b>Name:</b>  Missing asset";
                    contentTypeText.Text = "<b>Type:</b>  Ambience preset";
                    contentPackText.Text = "<b>Pack:</b>";
                    return;
                }

                contentNameText.Text = "<b>Name:</b> " + FilesManager.GetContentName(content.Content) + ": " + splitValues[2];
                contentTypeText.Text = "<b>Type:</b> Ambience Preset";
                string packName = FilesManager.GetContentPack(content.Content);
                string packCreator = FilesManager.GetContentCreator(content.Content);
                // The pack falls back to "Your content library" only when both pack and creator
                // are empty; creator "A" with an empty pack shows "A - ".
                contentPackText.Text = "<b>Pack:</b> " + (string.IsNullOrEmpty(packName) && string.IsNullOrEmpty(packCreator) ? "Your content library" : packCreator + " - " + packName);
                return;
            }
						else if(contentPath.StartsWith("FOLDER"))
						{
							 contentNameText.Text = "<b>Name:</b> " + splitValues[1];
							 contentTypeText.Text = "<b>Type:</b> Folder";
							 // Folder links carry their own name in the second field and the two
							 // pack parts in the third and fourth, with no library lookup.
							 contentPackText.Text = "<b>Pack:</b> " + splitValues[2] + " - " + splitValues[3];
							 return;
						}
						
						
						else if (contentPath.StartsWith("HKEY"))
						{
								contentNameText.Text = "<b>Name:</b> " + splitValues[1];
								contentTypeText.Text = "<b>Type:</b> Hotkey";
								contentPackText.Text = "<b>Pack:</b>";
								return;
						}
						else if (contentPath.StartsWith("SHOW"))
						{
								// Unlike the other lookups here, this form keeps the library path
								// in the second field.
								ContentItem content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(splitValues[1]);
								if(content == null)
								{
										contentNameText.Text = "<b>Name:</b>  Missing asset";
										contentTypeText.Text = "<b>Type:</b>  Show content to players";
										contentPackText.Text = "<b>Pack:</b>";
										return;
								}
								contentNameText.Text = "<b>Name:</b> " + FilesManager.GetContentName(content.Content) ;
								contentTypeText.Text = "<b>Type:</b> Show content to players";
								string packName = FilesManager.GetContentPack(content.Content);
								string packCreator = FilesManager.GetContentCreator(content.Content);
								contentPackText.Text = "<b>Pack:</b> " + (string.IsNullOrEmpty(packName) && string.IsNullOrEmpty(packCreator) ? "Your content library" : packCreator + " - " + packName);
								
								return;
						}
						else if(contentPath.Contains("|B|"))
						{
								// Bookmark and note-field forms keep the library path first and
								// append the third field to the content name.
								ContentItem content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(splitValues[0]);
								if(content == null)
								{
										contentNameText.Text = "<b>Name:</b>  Missing map";
										contentTypeText.Text = "<b>Type:</b>  Map Bookmark";
										contentPackText.Text = "<b>Pack:</b>";
										return;
								}
								contentNameText.Text = "<b>Name:</b> " + FilesManager.GetContentName(content.Content) + " - " + splitValues[2] ;
								contentTypeText.Text = "<b>Type:</b> Map Bookmark";
								string packName = FilesManager.GetContentPack(content.Content);
								string packCreator = FilesManager.GetContentCreator(content.Content);
								contentPackText.Text = "<b>Pack:</b> " + (string.IsNullOrEmpty(packName) && string.IsNullOrEmpty(packCreator) ? "Your content library" : packCreator + " - " + packName);
								return;
						}
						else if(contentPath.Contains("|F|"))
						{
								ContentItem content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(splitValues[0]);
								if(content == null)
								{
										contentNameText.Text = "<b>Name:</b>  Missing asset";
										contentTypeText.Text = "<b>Type:</b>  Note Field";
										contentPackText.Text = "<b>Pack:</b>";
										return;
								}
								contentNameText.Text = "<b>Name:</b> " + FilesManager.GetContentName(content.Content) + " - " + splitValues[2] ;
								contentTypeText.Text = "<b>Type:</b> Note Field";
								string packName = FilesManager.GetContentPack(content.Content);
								string packCreator = FilesManager.GetContentCreator(content.Content);
								contentPackText.Text = "<b>Pack:</b> " + (string.IsNullOrEmpty(packName) && string.IsNullOrEmpty(packCreator) ? "Your content library" : packCreator + " - " + packName);
								return;
						}
        }

        // Reached by plain paths and by pipe paths that match none of the forms above; the whole
        // string is used as the library path.
        ContentItem con = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(contentPath);
        if(con == null)
        {
            contentNameText.Text = "<b>Name:</b>  Missing asset";
            contentTypeText.Text = "<b>Type:</b>";
            contentPackText.Text = "<b>Pack:</b>";
            return;
        }

        contentNameText.Text = "<b>Name:</b> " + FilesManager.GetContentName(con.Content);
        // The type label comes from the content's meta type, not from the path.
        contentTypeText.Text = "<b>Type:</b> " + FilesManager.TypeNiceName(con.Content);
        string pName = FilesManager.GetContentPack(con.Content);
        string pCreator = FilesManager.GetContentCreator(con.Content);
        contentPackText.Text = "<b>Pack:</b> " + (string.IsNullOrEmpty(pName) && string.IsNullOrEmpty(pCreator) ? "Your content library" : pCreator + " - " + pName);
    }

    public void SetUseDefaultTint(bool val)
    {
        ContentEditingManager.SetContentLinkUseDefaultTint(val);
    }

    public void SetVisibleOnLowerLevels(bool val)
    {
        ContentEditingManager.SetContentLinkVisibleOnLowerLevel(val);
    }
}
