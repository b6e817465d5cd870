/*
 * On start, queues two analytics events: a launch event with the device identifier and a version
 * event with the version text.
 */
using UnityEngine;
using System.Security.Cryptography;

public class LogLaunch : MonoBehaviour {

	// Use this for initialization
	void Start () {
		LoggedEvent e = new LoggedEvent("LaunchEvent",SystemInfo.deviceUniqueIdentifier);
		LoggedEvent f = new LoggedEvent("VersionEvent", UpdateVersionText.thisVersion);
		SendAnalytics.AddEvent(e);
		SendAnalytics.AddEvent(f);
	}

}
