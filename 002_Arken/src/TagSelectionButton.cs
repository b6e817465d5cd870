/*
 * Shows one selected tag. Removing it raises the static OnTagRemoved with the tag and its content
 * type, which TagsHeader handles, and then destroys the button.
 */
using UnityEngine;

public class TagSelectionButton : MonoBehaviour
{
    public ArkenText myText;

    private string myTag;
    private string contentType;

    public static event StringStringEvent OnTagRemoved;
    public void Initialize(string tagName,string cType)
    {
        myTag = tagName;
        contentType = cType;
        myText.Text = myTag;
    }

    public void RemoveTag()
    {
        if (OnTagRemoved != null)
        {
            OnTagRemoved(myTag, contentType);
        }
        Destroy(gameObject);
    }
}
