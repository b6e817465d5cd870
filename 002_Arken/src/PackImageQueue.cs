/*
 * Queues pack identifiers and sends one HTTP HEAD request at a time for each pack's square image,
 * then reports the image's Content-Length through a static event. Update and the coroutine share
 * the static queue and the awaitingRequest flag. Update sets the flag before it starts the
 * coroutine, and the coroutine clears it only at its end, so requests never overlap. Awake creates
 * the queue, so it must run before AddURLToTest.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PackImageQueue : MonoBehaviour
{
    public static PackImageQueue instance;

    private static Queue<string> identifiers;
    private static bool awaitingRequest;

    public static event StringLongEvent OnFileSizeFound;

    private void Awake()
    {
        instance = this;

        identifiers = new Queue<string>();
        awaitingRequest = false;
    }

    public void AddURLToTest(string url)
    {
        identifiers.Enqueue(url);
    }

    private void Update()
    {
        if (identifiers.Count > 0 && !awaitingRequest)
        {
            awaitingRequest = true;
            StartCoroutine(GetContentFileSize(identifiers.Dequeue()));
        }
    }

    IEnumerator GetContentFileSize(string identifier)
    {
        // Replace changes only spaces that come from the identifier, so "My Pack" becomes
        // "My%20Pack".
        string uri = $"https://quavobex-content.example/StoreContent/Pack%20Images%20Square/{identifier}.jpg".Replace(" ", "%20");
        using (UnityWebRequest uwr = UnityWebRequest.Head(uri))
        {
            uwr.certificateHandler = new DownloaderNew.CCH();
            yield return uwr.Send();

            while (uwr.result == UnityWebRequest.Result.InProgress)
            {
                yield return null;
            }

            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("Could not get pack image");
            }
            else
            {
                // The header is parsed as a byte count and passed to listeners together with the
                // identifier.
                var size = uwr.GetResponseHeader("Content-Length");

                if (OnFileSizeFound != null) {
                    OnFileSizeFound.Invoke(identifier, long.Parse(size));
                }
            }
        }

        // Failed requests also reach this line, so the queue keeps moving after an error.
        awaitingRequest = false;
    }
}
