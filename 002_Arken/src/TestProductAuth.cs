/*
 * Pressing Space posts userName and a fixed key field to the licensing product-check endpoint and
 * logs the returned product list with every <br/> turned into a newline. Each press starts a
 * separate request.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class TestProductAuth : MonoBehaviour
{
    public string userName;
    
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            StartCoroutine(GetProducts());
        }
    }

    IEnumerator GetProducts()
	{
        Debug.Log("Getting products");
        WWWForm form = new WWWForm();
        form.AddField("username", userName);
        form.AddField("key", "YOUR_API_KEY");
        using (var www = UnityWebRequest.Post("https://store.example/wp-content/plugins/licensing/ProductCheck.php", form))
        {
            // Sends the form in one piece with a known length rather than in chunks.
            www.chunkedTransfer = false;
            www.SetRequestHeader("User-Agent", "DefaultBrowser");
            www.certificateHandler = new DownloaderNew.CCH();
            yield return www.SendWebRequest();

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
                // Besides logging, a failed request is reported to NetworkTest.GettingPacksFailed,
                // unlike CheckProductsOwned, which only logs.
                NetworkTest.GettingPacksFailed();
            }
            else
            {
                string outText = www.downloadHandler.text.Replace("<br/>", "\n");
                Debug.Log("Product list: " + outText);
            }
        }
    }
}
