/*
 * On Start, posts userName and a key field as a form to the licensing product-check endpoint and
 * logs the raw reply text, or the error string if the request fails.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class CheckProductsOwned : MonoBehaviour
{
    public string userName;
    
    private void Start()
    {
        StartCoroutine(GetProducts());
    }
    
    IEnumerator GetProducts()
	{
        Debug.Log("Getting products");
        WWWForm form = new WWWForm();
        form.AddField("username", userName);
        form.AddField("key", "YOUR_API_KEY");
        using (var www = UnityWebRequest.Post("https://store.example/wp-content/plugins/licensing/ProductCheck.php", form))
        {
            // With chunked transfer off, the form body is sent in one piece with a known length
            // instead of in chunks.
            www.chunkedTransfer = false;
            www.SetRequestHeader("User-Agent", "DefaultBrowser");
            www.certificateHandler = new DownloaderNew.CCH();
            
            yield return www.SendWebRequest();

            // A failed request is only logged; nothing retries it.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
            }
            else
            {
                string outText = www.downloadHandler.text.Replace("<br/>", "\n");
                Debug.Log("OWNED PRODUCTS: " + www.downloadHandler.text);
            }
        }
    }
}
