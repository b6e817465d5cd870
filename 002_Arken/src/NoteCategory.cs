/*
 * Shows a category label in upper case and flips its dropdown graphic vertically on each press, so
 * two presses restore it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NoteCategory : MonoBehaviour
{
    public TextMeshProUGUI categoryName;
    public RectTransform dropdownUI;

    public void Initialize(string category)
    {
        categoryName.text = category.ToUpper();
    }

    public void CategoryPressed()
    {
        dropdownUI.localScale = new Vector3(dropdownUI.localScale.x, dropdownUI.localScale.y * -1, dropdownUI.localScale.z);
    }
}
