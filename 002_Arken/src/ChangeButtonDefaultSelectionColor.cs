using TMPro;
using UnityEngine;
using UnityEngine.UI;

// could use this for multiple choice styled buttons
public class ChangeButtonDefaultSelectionColor : MonoBehaviour
{
    public Color c;
    

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<DrasavoImageButton>().SetSelectionColour(c);
    }
}
