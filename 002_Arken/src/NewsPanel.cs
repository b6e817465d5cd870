/*
 * Downloads a news text once when started and shows it, or a fixed fallback message if the request
 * reports an error.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class NewsPanel : MonoBehaviour
{
    public TextMeshProUGUI newsText;

    private void Start()
    {
        StartCoroutine(GetNews());
    }

    IEnumerator GetNews()
    {
        WWW news = new WWW("https://downloads.example/NewsTicker.txt");
        yield return news;

        if (!string.IsNullOrEmpty(news.error))
        {
            newsText.text = "No news right now";
            yield break;
        }

        newsText.text = news.text;
        // Forces an immediate layout rebuild of the parent so the new text's size applies at once.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);

        Canvas.ForceUpdateCanvases();
    }
}
