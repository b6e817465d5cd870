/*
 * Fills this object with one untranslated, top-left aligned text entry per comma-separated name in
 * the backers asset, creating one per frame so a long list does not stall loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KSBackerText : MonoBehaviour
{
    public TextAsset backers;

    private void Start() {
        StartCoroutine(LoadBackers());
    }

    private IEnumerator LoadBackers() {
        string[] backerArray = backers.text.Split(',');

        // Names are trimmed, but an empty entry, such as one after a trailing comma, still gets a
        // blank text.
        foreach(string backer in backerArray) {
            ArkenText text = (Instantiate(Resources.Load("Prefabs/UI/ArkenText"), transform) as GameObject).GetComponent<ArkenText>();
            text.isTranslated = false;
            text.Text = backer.Trim();
            text.alignment = TMPro.TextAlignmentOptions.TopLeft;
            text.selectedTextSize = 2;
            text.RefreshTextWithoutUIRefresh();

            yield return null;
        }
    }
}
