/*
 * Drives one sort-column header for a panel implementing IOrderable: its orderEnabled indicator
 * shows only while the panel sorts by this header's order key, rotated by direction.
 */
using UnityEngine;

public class FilePanelOrdering : MonoBehaviour
{
    public string order;
    public GameObject orderEnabled;
    private bool ascending;

    /// <summary>The panel this is linked to must implement the <see cref="IOrderable" /> interface</summary>
    public GameObject myPanelWithInterface;

    private IOrderable myPanel;

    void Start()
    {
        myPanel = myPanelWithInterface.GetComponent<IOrderable>();

        if (myPanel != null)
        {
            myPanel.OnOrderChanged += FilterSet;
        }

        ascending = true;

        FilterSet();
    }

    private void FilterSet()
    {
        orderEnabled.SetActive(myPanel.SortType == order);
        orderEnabled.transform.eulerAngles = new Vector3(0, 0, ascending ? 270 : 90);
    }

    /// <summary>
    /// Pressing the already active column flips the direction; pressing a different column starts
    /// ascending.
    /// </summary>
    public void FilterPressed()
    {
        if (myPanel.SortType == order)
        {
            ascending = !ascending;
        }
        else
        {
            ascending = true;
        }

        myPanel.SetOrderBy(order, ascending);
    }
}
