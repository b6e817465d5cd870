/*
 * When the attached Button is clicked, flips each object in objects and shows the first object's
 * state on an attached DrasavoButton. Errors during setup are logged with this GameObject as the
 * context and then rethrown.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleObjectsButton : MonoBehaviour
{

    public GameObject[] objects;
    public bool refreshUI;
    void Start()
    {
        try
        {
            // The setup is wrapped so that a failure, such as a missing Button, logs the offending
            // object before the exception propagates.
            GetComponent<Button>().onClick.AddListener(SetObjectStates);

            if (GetComponent<DrasavoButton>())
            {
                if(objects.Length != 0)
                {
                    GetComponent<DrasavoButton>().toggledOn = objects[0].activeSelf;
                    GetComponent<DrasavoButton>().RefreshButton();
                }
            }
        }
        catch (System.Exception)
        {
            Debug.Log("Problematic object: ", gameObject);
            throw;
        }
    }

    public void SetObjectStates()
    {
        // Each object is inverted on its own, so objects that start in mixed states stay mixed.
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(!objects[i].activeSelf);
        }

        if (GetComponent<DrasavoButton>())
        {
            if(objects.Length != 0)
            {
                GetComponent<DrasavoButton>().toggledOn = objects[0].activeSelf;
                GetComponent<DrasavoButton>().RefreshButton();
            }
        }

        if (refreshUI)
        {
            // Optionally rebuilds the parent's layout one frame later, after the activation
            // changes take effect.
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
        }
    }
}
