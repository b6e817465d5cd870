/*
 * Makes buttons that share a group name act like radio buttons through one static event. A press
 * broadcasts the pressed object and its group, and every instance in that group updates its
 * toggled state. Broadcasting null clears the whole group.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class MultiMenuHighlight : MonoBehaviour
{
    [SerializeField]
    private string myButtonGroup;
    private bool myButtonSelected;
    public bool startActive;
    /// <summary>
    /// When false, pressing a button that is already selected deselects it.
    /// </summary>
    public bool staysToggledOnMultiClick;
    /// <summary>
    /// When false, clicks clear the group instead of selecting this button.
    /// </summary>
    public bool selectsOnClick = true;
    public TextButton textBtn;

    public static event GameObjectStringEvent OnButtonPressed;

    void Start()
    {

        if (selectsOnClick)
        {
            GetComponent<DrasavoButton>().onClick.AddListener(ButtonPressed);
        }
        else
        {
            GetComponent<DrasavoButton>().onClick.AddListener(ClearSelection);
        }

        // The subscription happens in Start, so a startActive broadcast reaches only instances
        // whose Start has already run.
        OnButtonPressed += ButtonPressedEvent;

        if (startActive)
        {
            GetComponent<DrasavoButton>().onClick.Invoke();
        }
    }

    public string ButtonGroup
    {
        get { return myButtonGroup; }
    }

    public void SetButtonGroup(string group)
    {
        myButtonGroup = group;
    }

    public void ButtonPressed()
    {
        if (OnButtonPressed != null)
        {
            OnButtonPressed(this.gameObject, myButtonGroup);
        }

    }

    public void ClearSelection()
    {
        ClearSelection(myButtonGroup);
    }

    public void ClearSelection(string group)
    {
        if (OnButtonPressed != null)
        {
            OnButtonPressed(null, group);
        }
    }

    /// <summary>
    /// Other groups are ignored. Visuals change only when the state actually flips.
    /// </summary>
    void ButtonPressedEvent(GameObject obj, string group)
    {
        if (group != myButtonGroup)
        {
            return;
        }

        var prevState = myButtonSelected;
        if(myButtonSelected && obj == this.gameObject && !staysToggledOnMultiClick)
        {
            myButtonSelected = false;
        }
        else
        {
            myButtonSelected = (obj == this.gameObject);
        }
        if (prevState != myButtonSelected)
        {
            GetComponent<DrasavoButton>().SetToggled(myButtonSelected);
            if (textBtn != null)
            {
                textBtn.SetToggled(myButtonSelected);
            }
        }
        
    }

    public bool Selected
    {
        get { return myButtonSelected; }
        // The setter does nothing; state changes only through the group event and RemoveHighlight.
        private set { }
    }

    /// <summary>
    /// Clears this button locally without a broadcast, so the rest of the group is untouched.
    /// </summary>
    public void RemoveHighlight()
    {
        myButtonSelected = false;
        GetComponent<DrasavoButton>().SetToggled(myButtonSelected);

        if (textBtn != null)
        {
            textBtn.SetToggled(myButtonSelected);
        }
    }



    void OnDestroy()
    {
        // The event is static, so without this the destroyed instance would still be invoked.
        OnButtonPressed -= ButtonPressedEvent;
    }

}
