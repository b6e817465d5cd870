/// <summary>
/// Holds static rich-text prompt strings. Two of them say the content will appear as a content link
/// on the map and list three ways to activate it, with align tags left-aligning the list; the
/// encyclopedia one adds that the content counts as encyclopedia media.
/// </summary>
public class PromptTextReference
{
    public static string contentDropText = $"This content will appear as a content link on your map.\nThe following will activate the link:\n\n" +
        $"<align=left>-Double Clicking on the content link\n" +
        $"-Holding ALT and clicking on the Content Link icon\n" +
        $"-Right click on the content and select 'Activate link'</align>";

    public static string ambienceDropText = "";

    public static string contentDropTextEncyclopediaMedia = $"This content is considered 'encyclopedia media', and will\nbe placed on the map as a content link.\n" +
        $"The following will activate the link:\n\n<align=left>-Double Clicking on the content link\n" +
        $"-Holding ALT and clicking on the Content Link icon\n" +
        $"-Right click on the content and select 'Activate link'</align>";
}
