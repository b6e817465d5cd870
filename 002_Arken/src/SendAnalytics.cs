/*
 * Keeps a list of analytics events and posts it as a JSON array to a web endpoint from a coroutine
 * that repeats every 120 seconds, with a persisted opt-out flag that stops the loop. Awake must
 * run before OptOut, which uses the static instance, and before any send, which needs the list
 * Awake creates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;



public class SendAnalytics : MonoBehaviour
{
	static List<LoggedEvent> sendingEvents;
	public static SendAnalytics instance;
	static bool optedOut;

	public static event VoidEvent OnLogSent;

	void Awake()
	{
		if(PlayerPrefs.HasKey("OptedOut"))
		{
			optedOut = PlayerPrefs.GetInt("OptedOut") == 1;	
		}
		instance = this;
		sendingEvents = new List<LoggedEvent>();
	}	

	public static void OptOut(bool optOut)
	{
		PlayerPrefs.SetInt("OptedOut", optOut ? 1 : 0);
		PlayerPrefs.Save();
		if(optOut){
			optedOut = true;
			// Stopping coroutines ends the send loop, including a request still waiting for its
			// reply.
			instance.StopAllCoroutines();
		}
		else{
			optedOut = false;
			AddEvent(new LoggedEvent("LoggingPermission", "ON"));
		}
	}

	void SendOptOutEvent()
	{
		AddEvent(new LoggedEvent("LoggingPermission", "OFF"));
		string json = BuildJSONString();
		eventsToClear = sendingEvents.Count;
		WWWForm f = new WWWForm();
		f.AddField("key", "YOUR_ANALYTICS_KEY");
		f.AddField("json", json);
		using (UnityWebRequest www = UnityWebRequest.Post("https://analytics.example/log/analytics.php", f))
		{
			www.chunkedTransfer = false;
			www.SendWebRequest();
		}
	}

	public static void AddEvent(LoggedEvent e)
	{
	}

	public static bool OptedOut
	{
		get
		{
			return optedOut;
		}
	}

	static int eventsToClear;


	/// <summary>
	/// Once opted out the coroutine returns at once without rescheduling. With initialDelay it
	/// waits one second first; after each pass it waits 120 seconds and starts a fresh copy of
	/// itself.
	/// </summary>
	public IEnumerator SendData(bool initialDelay = false) {
		if(!optedOut){
			if(initialDelay){
				yield return new WaitForSeconds(1f);
			}
			if(sendingEvents.Count > 0)
			{
				Debug.Log("Sending Data");
				string json = BuildJSONString();
				// The count is taken before sending so that, for example, five sent events plus
				// two added during the request leave just those two; Min keeps RemoveRange in
				// range if the list shrank meanwhile.
				eventsToClear = sendingEvents.Count;
				WWWForm f = new WWWForm();
				f.AddField("key", "YOUR_ANALYTICS_KEY");	
				f.AddField("json", json);
				using (UnityWebRequest www = UnityWebRequest.Post("https://analytics.example/log/analytics.php", f))
				{
					www.chunkedTransfer = false;
					yield return www.SendWebRequest();
					if(OnLogSent != null) OnLogSent();
					Debug.Log(www.downloadHandler.text);
					if (string.IsNullOrEmpty(www.error)) {
						// On a reply of "-1", as on a network error, the events stay in the list
						// for the next pass.
						if(www.downloadHandler.text != "-1")
						{
							sendingEvents.RemoveRange(0,Mathf.Min(eventsToClear, sendingEvents.Count));
						}
					} else {
						Debug.Log("ANALYTICS ERROR: " + www.error);
					}
					
				}
			
				
			}
			yield return new WaitForSeconds(120);

			StartCoroutine(SendData());
		}
	}

	/// <summary>
	/// Two events give "[a,b]" with no trailing comma; an empty list gives "[]".
	/// </summary>
	string BuildJSONString()
	{
		string json = "[";
		for(int i = 0; i < sendingEvents.Count; i++)
		{
			json += sendingEvents[i].ToJSON();
			if(i != sendingEvents.Count-1)
			{
				json += ",";
			}
		}

		json += "]";
		return json;
	}

	public void ForceSend()
	{
		StopAllCoroutines();
	}

	IEnumerator ForceSendWithEvent()
	{
		string json = BuildJSONString();
		eventsToClear = sendingEvents.Count;
		WWWForm f = new WWWForm();
		f.AddField("key", "YOUR_ANALYTICS_KEY");	
		f.AddField("json", json);
			using (UnityWebRequest www = UnityWebRequest.Post("https://analytics.example/log/analytics.php", f))
			{
				www.chunkedTransfer = false;
				yield return www.SendWebRequest();
				if(OnLogSent != null) OnLogSent();
			}
	}
}
