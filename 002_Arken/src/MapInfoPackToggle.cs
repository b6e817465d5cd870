/*
 * Labels the ArkenTextImageButton on the same object with a pack name when Initialize runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class MapInfoPackToggle : MonoBehaviour
{
  private ArkenTextImageButton myBtn;

  public void Initialize(string pack)
  {
    myBtn = this.GetComponent<ArkenTextImageButton>();
    myBtn.Text = pack;
  }
}
