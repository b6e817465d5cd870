/*
 * Lists the items shown to players, adding an entry for each OnContentShown event while the
 * component exists.
 */
using UnityEngine;

public class ShownContentWindow : MonoBehaviour
{
    public Transform holder;

    public DrasavoCheckbox clearContentWhenMinimisedToggle;

    public void Awake()
    {
        ShownContentManager.OnContentShown += AddShownContent;
        // The checkbox starts from the saved setting, which defaults to on.
        clearContentWhenMinimisedToggle.isOn = ConfigFileManager.GetVariable("ClearShowToPlayersWhenMinimised", true);
    }

    void AddShownContent(ContentItem item)
    {
        GameObject bObj = Instantiate(Resources.Load("Prefabs/UI/ShownContent/ShownContentItem"), holder) as GameObject;
        // Newest entries appear at the top.
        bObj.transform.SetAsFirstSibling();

        bObj.GetComponent<ShownContentButton>().Initialize(item);
    }

    void OnDestroy()
    {
        ShownContentManager.OnContentShown -= AddShownContent;
    }

    /// <summary>
    /// Only saves the setting; OnDisable reads the checkbox itself.
    /// </summary>
    public void SetShowContentWhenMinimised(bool val)
    {
        ConfigFileManager.SetConfigVariable("ClearShowToPlayersWhenMinimised", val);
    }

    void OnDisable()
    {
        // When the option is on, hiding this window closes every entry, which also takes each item
        // off the player screen.
        if (clearContentWhenMinimisedToggle.isOn)
        {
            foreach (ShownContentButton b in holder.GetComponentsInChildren<ShownContentButton>())
            {
                b.Close();
            }
        }
    }
}
