/*
 * Holds one analytics record and serializes it as a flat JSON object with Username, Software,
 * Platform, EventType and Value keys.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;

public class LoggedEvent
{
	public string eventType;
	public string value;
	public string username;
	public string software;
	public string platform;

	public LoggedEvent(){}


	/// <summary>
	/// The current user name is salted and MD5-hashed, and only the first four hash bytes are kept,
	/// read by BitConverter as an int and written in decimal, so the result can be negative.
	/// </summary>
	public LoggedEvent(string eType, string eValue)
	{
		eventType = eType;
		value = eValue;
		software = "MastersToolkit";
		platform = "Windows";
		username = AccountManager.currentUser + "SALT_PLACEHOLDER";
		MD5 md5 = MD5.Create();
		byte[] encoded =md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(username));
		username = BitConverter.ToInt32(encoded, 0).ToString();
	}

	/// <summary>
	/// Runs the two-argument constructor first, then replaces the software name.
	/// </summary>
	public LoggedEvent(string eType, string eValue, string eSoftware) : this(eType, eValue)
	{
		software = eSoftware;
	}

	public string ToJSON()
	{
		string jsonString = "{";

		jsonString += "\"" + "Username" + "\"" + ":" + "\"" + username + "\"" + ",";
		jsonString += "\"" + "Software" + "\"" + ":" + "\"" + software + "\"" + ",";
		jsonString += "\"" + "Platform" + "\"" + ":" + "\"" + platform + "\"" + ",";
		jsonString += "\"" + "EventType" + "\"" + ":" + "\"" +eventType + "\"" + ",";
		jsonString += "\"" + "Value" + "\"" + ":" + "\"" + value + "\"";
		jsonString += "}";
		return jsonString;
	}
}
