/*
 * Collects a short feedback form and posts it once. SubmitPressed hides the canvas, turns the
 * toggles into small integer codes and starts SendFeedback. When the request ends, with or without
 * an error, CloseForm thanks the user and destroys the form object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class SubmitFeedback : MonoBehaviour
{
   public Toggle enjoyedToggle;
   public Toggle didntEnjoyToggle;

   public Toggle purchaseToggle;
   public Toggle wontPurchaseToggle;
   public Toggle alreadyPurchasedToggle;

   public TMP_InputField feedbackField;

   public void SubmitPressed()
   {
      // Only the canvas is disabled, because the coroutine runs on this object and needs it alive
      // until the request finishes.
      GetComponent<Canvas>().enabled = false;

      // -1 means neither toggle is on, 1 enjoyed and 0 didn't; if both are on, enjoyedToggle wins
      // because it is checked first.
      int enjoyed = -1;
      if (enjoyedToggle.isOn)
      {
         enjoyed = 1;
      }
      else if (didntEnjoyToggle.isOn)
      {
         enjoyed = 0;
      }

      // -1 means no choice, 1 would buy, 0 won't and 2 already owns; when several are on, the
      // earliest checked toggle wins.
      int wouldBuy = -1;
      if (purchaseToggle.isOn)
      {
         wouldBuy = 1;
      }
      else if (wontPurchaseToggle.isOn)
      {
         wouldBuy = 0;
      }
      else if (alreadyPurchasedToggle.isOn)
      {
         wouldBuy = 2;
      }

      string feedback = feedbackField.text;

      StartCoroutine(SendFeedback(enjoyed, wouldBuy, feedback));
   }

   private IEnumerator SendFeedback(int enjoyed, int wouldBuy, string feedback)
   {
      WWWForm form = new WWWForm();
      form.AddField("key", "YOUR_API_KEY");
      form.AddField("enjoyed", enjoyed);
      form.AddField("wouldpurchase", wouldBuy);
      form.AddField("feedback", feedback);
      using (UnityWebRequest www = UnityWebRequest.Post("https://accounts.example/feedback.php", form))
      {
         www.chunkedTransfer = false;
         www.SetRequestHeader("User-Agent", "DefaultBrowser");
         yield return www.SendWebRequest();
         if (!string.IsNullOrEmpty(www.error))
         {
            Debug.Log(www.error);
         }
         // CloseForm runs after any outcome, so the thank-you message also appears after a logged
         // error.
         CloseForm();
      }
   }

   private void CloseForm()
   {
      PromptManager.AlertPrompt("Thankyou for submitting your feedback!");
      Destroy(this.gameObject);
   }
}
