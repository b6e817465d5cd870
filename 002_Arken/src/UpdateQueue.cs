/*
 * Lists queued updates as rows under holder, one per software ID. OnSoftwareUpdateQueued
 * instantiates a queue button from Resources, initialises it and puts it at the top. Completion or
 * cancellation destroys that row. The updates dictionary maps each ID to its row, so a second
 * queue event for the same ID is ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpdateQueue : MonoBehaviour
{
    public Transform holder;
    public GameObject updateQueueText;

    Dictionary<string, GameObject> updates;

    private void Awake()
    {
        // Created before subscribing, so any event that arrives finds the dictionary ready.
        updates = new Dictionary<string, GameObject>();

        UpdateManager.OnSoftwareUpdateQueued += UpdateQueued;
        UpdateManager.OnSoftwareUpdateComplete += UpdateFinished;
        UpdateManager.OnSoftwareUpdateCancelled += UpdateFinished;
    }

    private void OnDestroy()
    {
        UpdateManager.OnSoftwareUpdateQueued -= UpdateQueued;
        UpdateManager.OnSoftwareUpdateComplete -= UpdateFinished;
        UpdateManager.OnSoftwareUpdateCancelled -= UpdateFinished;
    }

    void UpdateQueued(string software, string patch)
    {
        if (updates.ContainsKey(software))
        {
            return;
        }

        GameObject updateQ = Instantiate(Resources.Load("Prefabs/UI/UpdateQueueButton"), holder) as GameObject;
        updateQ.GetComponent<UpdateQueueButton>().Initialize(software, patch);
        // Making it the first sibling places the newest queued item at the top of the list.
        updateQ.transform.SetAsFirstSibling();
        Debug.Log("Update queue added: " + software);

        updates.Add(software, updateQ);
        UIUtilities.RefreshLayoutOneFrameDelay(holder as RectTransform);
    }

    void UpdateFinished(string software)
    {
        Debug.Log("Update complete! " + software);
        Debug.Log("Updates has software 1: " + updates.ContainsKey(software));

        if (updates.ContainsKey(software))
        {
            Destroy(updates[software]);
            // Removing the key lets the same software be queued again later. An event for an ID
            // with no row does nothing.
            updates.Remove(software);
        }

        Debug.Log("Updates has software 2: " + updates.ContainsKey(software));
    }
}
