/*
 * Downloads a list of messages once packs are authorised online, keeps those whose conditions hold
 * for the current user, and shows them on request. Start subscribes StartMessagePull to
 * PackAuthManager.OnPacksAuthorizedOnline. StartMessagePull checks connectivity and starts the
 * GetMessages coroutine, which passes the downloaded text to ParseMessages. Each text block
 * becomes an ArkenMessage holding ArkenMessageCondition checks. Messages that pass are added to
 * validMessages and switch on openMessagesObj, and ShowMessages opens one alert prompt per
 * message.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Collections;

public class MessageManager : MonoBehaviour
{
    public GameObject openMessagesObj;
    /// <summary>
    /// Created in Start. ParseMessages appends to it, and nothing here removes entries.
    /// </summary>
    List<ArkenMessage> validMessages;
    void Start()
    {
        validMessages = new List<ArkenMessage>();
        PackAuthManager.OnPacksAuthorizedOnline += this.StartMessagePull;
    }

    void StartMessagePull()
    {
        if (!NetworkTest.connected)
            return;
        StartCoroutine(GetMessages());
    }

    IEnumerator GetMessages()
    {
        Debug.Log("Getting patch notes");
        UnityWebRequest version = new UnityWebRequest("https://downloads.example/Messages.txt?dl=1");

        version.downloadHandler = new DownloadHandlerBuffer();

        version.SendWebRequest();

        // Yielding null polls once per frame until the request finishes; on any error the
        // coroutine stops without parsing.
        while (!version.isDone)
        {
            yield return null;
        }
        if (!string.IsNullOrEmpty(version.error))
        {
            yield break;
        }
        ParseMessages(version.downloadHandler.text);
        version.downloadHandler.Dispose();
    }

    void ParseMessages(string text)
    {
        string[] sep = new string[]{"--------"};
        // Blocks are split on "--------", and each needs at least three lines after trimming: a
        // name, a condition line and the message text. For example,
        // "Welcome\nSHOWALL:true\nHi<br>there" gives the name "Welcome", one condition and the
        // message "Hi\nthere"; lines after the third are ignored.
        foreach (string m in text.Split(sep, System.StringSplitOptions.RemoveEmptyEntries))
        {
            if (m.Trim().Split('\n').Length < 3)
                continue;
            ArkenMessage AM = new ArkenMessage(m.Trim());
            if (AM.Evaluate())
                validMessages.Add(AM);
        }
        if (validMessages.Count > 0)
            openMessagesObj.SetActive(true);
    }

    public void ShowMessages()
    {
        foreach (ArkenMessage AM in validMessages)
        {
            PromptManager.AlertPrompt(AM.Message);
        }
    }

    public class ArkenMessage
    {
        string _name;
        List<ArkenMessageCondition> _conditions;
        string _message;

        public ArkenMessage(string message)
        {
            string[] parts = message.Split('\n');
            _name = parts[0].Trim();
            _message = parts[2].Trim().Replace("<br>", "\n");

            // Conditions are "|"-separated TYPE:VALUE pairs. A pair that does not split into
            // exactly two parts on ":" is dropped, so a block with no usable pairs passes every
            // condition check.
            string[] cond = parts[1].Split('|');

            _conditions = new List<ArkenMessageCondition>();
            foreach (string c in cond)
            {
                string[] sp = c.Split(':');
                if (sp.Length == 2)
                    _conditions.Add(new ArkenMessageCondition(sp[0].Trim(), sp[1].Trim()));
            }
        }

        public bool Evaluate()
        {
            foreach (ArkenMessageCondition AMC in _conditions)
            {
                if (!AMC.Evaluate)
                    return false;
            }
            // Once every condition passes, a config flag "dontshow|<name>" set to true still hides
            // the message.
            return !ConfigFileManager.GetVariable("dontshow|" + _name, false);
        }

        public string Name{get{return _name;}}
        public string Message{get{return _message;}}
    }

    public class ArkenMessageCondition
    {
        string _evalType;
        string _evalValue;
        public ArkenMessageCondition(string eType, string eValue)
        {
            _evalType = eType;
            _evalValue = eValue;
        }

        public bool Evaluate
        {
            get
            {
                // Unknown types make the message fail. For TOOLKITPURCHASED and TRIALACTIVATED,
                // any value other than "true" inverts the check. "TRIALREMAINING:3600" passes only
                // when fewer than 3600 trial seconds remain, and a non-numeric value makes
                // long.Parse throw.
                switch (_evalType)
                {
                    case "HASPACK":
                        return PackAuthManager.PackAuthenticated(_evalValue);
                    case "NOPACK":
                        return !PackAuthManager.PackAuthenticated(_evalValue);
                    case "USER":
                        return AccountManager.currentUser == _evalValue;
                    case "SHOWALL":
                        return _evalValue == "true";
                    case "TOOLKITPURCHASED":
                        if (_evalValue == "true")
                            return PackAuthManager.ItemPurchased("MastersToolkit");
                        return !PackAuthManager.ItemPurchased("MastersToolkit");
                    case "TRIALACTIVATED":
                        if (_evalValue == "true")
                            return PackAuthManager.TrialHasBeenActivated("MastersToolkit");
                        return !PackAuthManager.TrialHasBeenActivated("MastersToolkit");
                    case "TRIALREMAINING":
                        return PackAuthManager.GetTrialSecondsRemaining("MastersToolkit") < long.Parse(_evalValue);
                    case "TRIALELAPSED":
                        return PackAuthManager.GetTrialSecondsElapsed("MastersToolkit") > long.Parse(_evalValue);
                    default:
                        return false;
                }
            }
        }
    }

}
