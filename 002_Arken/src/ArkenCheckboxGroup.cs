/*
 * Makes ArkenCheckboxes behave as radio buttons. A static event shared by every instance
 * broadcasts a group name and value, and each member of that group turns itself on only when the
 * value is its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ArkenCheckbox))]
public class ArkenCheckboxGroup : MonoBehaviour
{
    public int myToggleVal;
    public string myToggleGroup;
    public bool startActive;

    public bool toggleable;

    private static event StringIntEvent OnGroupToggled;

    void Awake()
    {
        GetComponent<ArkenCheckbox>().onValueChanged.AddListener(Toggled);
        OnGroupToggled += GroupToggled;
    }

    private void OnDestroy()
    {
        GetComponent<ArkenCheckbox>().onValueChanged.RemoveListener(Toggled);
        OnGroupToggled -= GroupToggled;
    }

    private void Toggled(bool val)
    {
        // With toggleable set, unchecking does not broadcast, so the box can be turned off on its
        // own; without it, the broadcast switches the same box back on.
        if (toggleable && !val)
            return;

        if (OnGroupToggled != null)
            OnGroupToggled(myToggleGroup, myToggleVal);
    }

    private void GroupToggled(string group, int toggleVal)
    {
        if (group != myToggleGroup)
            return;

        // Changes are made without notify so they don't re-enter Toggled, and RefreshButton then
        // repaints. Two members sharing a value would both end up on.
        if (toggleVal != myToggleVal)
        {
            GetComponent<ArkenCheckbox>().SetIsOnWithoutNotify(false);
            GetComponent<ArkenCheckbox>().RefreshButton();
        }
        else
        {
            GetComponent<ArkenCheckbox>().SetIsOnWithoutNotify(true);
            GetComponent<ArkenCheckbox>().RefreshButton();
        }
    }
}
