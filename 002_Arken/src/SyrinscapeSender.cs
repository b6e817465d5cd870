/*
 * Talks to the Syrinscape online web API through coroutines. Start subscribes to token changes and
 * applies the current token at once; a non-empty token fetches the soundset list. A successful
 * fetch marks the token valid and starts mood, element and global-element requests, whose results
 * are stored in SyrinscapeManager. Public methods queue play and stop calls, volume changes and
 * icon downloads. Each API request except icon downloads and TestRequest raises a shared counter
 * and sends it as the x parameter, so their URLs differ.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class SyrinscapeSender : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several senders exist, the last one to wake is the one stored.
    /// </summary>
    public static SyrinscapeSender instance;

    /// <summary>
    /// The current auth token, replaced whenever AccountManager reports a change and appended to
    /// each API URL.
    /// </summary>
    private string token;

    /// <summary>
    /// Static, so it is shared by every sender and keeps rising across requests; each request
    /// increments it just before building its URL.
    /// </summary>
    private static int sendValue;

    public MusicMasterSlider globalVolumeSlider;

    /// <summary>
    /// After the first reported failure, later failures skip both their alert and their log line,
    /// except a 401 on the soundset list; no method here sets this flag back to false.
    /// </summary>
    private bool errorHasOccured;

    private void Awake()
    {
        SyrinscapeSender.instance = this;
    }

    /// <summary>
    /// Subscribing and then calling TokenSet with the current value means a token set before this
    /// component started is still used.
    /// </summary>
    private void Start()
    {
        AccountManager.OnSyrinscapeTokenChanged += TokenSet;
        TokenSet(AccountManager.SyrinscapeToken);
    }

    private void OnDestroy()
    {
        AccountManager.OnSyrinscapeTokenChanged -= TokenSet;
    }

    /// <summary>
    /// A null or empty token marks the token invalid without any network call; otherwise validity
    /// is decided later by the response to GetSoundsetList.
    /// </summary>
    public void TokenSet(string t)
    {
        this.token = t;
        if (!string.IsNullOrEmpty(this.token))
        {
            // Returning here leaves validity unchanged until the soundset request answers.
            base.StartCoroutine(this.GetSoundsetList());
            return;
        }
        AccountManager.SetSyrinscapeTokenValid(false);
    }

    public string Token
    {
        get
        {
            return this.token;
        }
        private set
        {
        }
    }

    /// <summary>
    /// Unlike SetGlobalVol, this does not first check AccountManager.ValidSyrinscapeToken.
    /// </summary>
    public void GetGlobalVol()
    {
        base.StartCoroutine(this.GetGlobalVolume());
    }

    private IEnumerator GetGlobalVolume()
    {
        // Incremented before the URL is built, so this request's x differs from the earlier ones.
        SyrinscapeSender.sendValue++;
        using (UnityWebRequest request = UnityWebRequest.Get(string.Concat(new string[]
        {
            "https://www.syrinscape.com/online/frontend-api/state/global/?auth_token=",
            this.token,
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        })))
        {
            yield return request.SendWebRequest();
            // A non-empty error string marks failure; only the first failure reported across these
            // requests raises an alert.
            if (!string.IsNullOrEmpty(request.error))
            {
                if (!this.errorHasOccured)
                {
                    PromptManager.AlertPrompt("A problem occurred trying to get data from the Syrinscape servers");
                    // The logged URL has the word token where the real auth token goes. It reads
                    // sendValue after the yield, so the x shown can be higher than the one sent if
                    // other requests started in the meantime.
                    Debug.Log("https://www.syrinscape.com/online/frontend-api/state/global/?auth_token=token&x=" + SyrinscapeSender.sendValue.ToString() + " --- " + request.error);
                    this.errorHasOccured = true;
                }
            }
            else
            {
                this.ParseGlobalValues(request.downloadHandler.text);
            }
        }
        yield break;
    }

    private void ParseGlobalValues(string result)
    {
        Debug.Log("Global value parse: " + result);
        SimpleJSON.JSON.Parse(result);
    }

    /// <summary>
    /// Dropped silently unless the token has already been confirmed valid.
    /// </summary>
    public void SetGlobalVol(float volume)
    {
        if (AccountManager.ValidSyrinscapeToken)
        {
            base.StartCoroutine(this.SetGlobalVolume(volume));
        }
    }

    private IEnumerator SetGlobalVolume(float value)
    {
        SyrinscapeSender.sendValue++;
        WWWForm form = new WWWForm();
        // The volume is formatted with the current culture, which EverythingManager sets to en-US
        // at start, so a dot decimal separator is sent.
        form.AddField("volume", value.ToString());
        using (UnityWebRequest request = UnityWebRequest.Post(string.Concat(new string[]
        {
            "https://www.syrinscape.com/online/frontend-api/state/global/?auth_token=",
            this.token,
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        }), form))
        {
            // UnityWebRequest.Post builds the form-encoded body, and switching the method
            // afterward sends that same body as a PATCH to the global state.
            request.method = "PATCH";
            yield return request.SendWebRequest();
            // The alert and log happen only while no earlier error has been reported.
            if (!string.IsNullOrEmpty(request.error) && !this.errorHasOccured)
            {
                PromptManager.AlertPrompt("A problem occurred trying to process this command");
                Debug.Log("https://www.syrinscape.com/online/frontend-api/state/global/?auth_token=token&x=" + SyrinscapeSender.sendValue.ToString() + " --- " + request.error);
                this.errorHasOccured = true;
            }
        }
        
        
        yield break;
    }

    /// <summary>
    /// Ignored unless the token is confirmed valid; otherwise starts a POST of the new level to the
    /// element's set_current_volume endpoint, addressed by the element's PK.
    /// </summary>
    public void SetSingleVolume(SyrinscapeElement element, float newValue)
    {
        if (AccountManager.ValidSyrinscapeToken)
        {
            base.StartCoroutine(this.SetIndividualVolume(element, newValue));
        }
    }

    private IEnumerator SetIndividualVolume(SyrinscapeElement element, float newValue)
    {
        SyrinscapeSender.sendValue++;
        // The logged URL substitutes the word token for the auth token.
        Debug.Log(string.Concat(new string[]
        {
            "Sending volume request: ",
            "https://www.syrinscape.com/online/frontend-api/",
            "elements/",
            element.PK,
            "/set_current_volume/?auth_token=",
            "token",
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        }));
        WWWForm form = new WWWForm();
        // newValue is formatted with the current culture, as in SetGlobalVolume.
        form.AddField("current_volume", newValue.ToString());
        using (UnityWebRequest request = UnityWebRequest.Post(string.Concat(new string[]
        {
            "https://www.syrinscape.com/online/frontend-api/",
            "elements/",
            element.PK,
            "/set_current_volume/?auth_token=",
            this.token,
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        }), form))
        {
            request.method = "POST";
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error) && !this.errorHasOccured)
            {
                PromptManager.AlertPrompt("A problem occurred trying to process this command");
                Debug.Log("https://www.syrinscape.com/online/frontend-api/elements/" + element.PK + "/set_current_volume/?auth_token=token&x=" + SyrinscapeSender.sendValue.ToString() + " --- " + request.error);
                this.errorHasOccured = true;
            }
        }
        yield break;
    }

    /// <summary>
    /// Sends stopped=true to the global state, but only when the token is confirmed valid.
    /// </summary>
    private void StopMood()
    {
        if (AccountManager.ValidSyrinscapeToken)
        {
            base.StartCoroutine(this.SetStopped(true));
        }
    }

    private IEnumerator SetStopped(bool value)
    {
        SyrinscapeSender.sendValue++;
        WWWForm form = new WWWForm();
        // Written out because bool.ToString gives True and False with capitals, while lowercase
        // true and false are sent here.
        form.AddField("stopped", value ? "true" : "false");
        using (UnityWebRequest request = UnityWebRequest.Post(string.Concat(new string[]
        {
            "https://www.syrinscape.com/online/frontend-api/state/global/?auth_token=",
            this.token,
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        }), form))
        {
            // As in SetGlobalVolume, the form built for Post is sent as a PATCH.
            request.method = "PATCH";
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error) && !this.errorHasOccured)
            {
                PromptManager.AlertPrompt("A problem occurred trying to process this command");
                Debug.Log("https://www.syrinscape.com/online/frontend-api/state/global/?auth_token=token&x=" + SyrinscapeSender.sendValue.ToString() + " --- " + request.error);
                this.errorHasOccured = true;
            }
        }
        yield break;
    }

    /// <summary>
    /// The first request made with a new token; its outcome sets the token's validity and, on
    /// success, starts loading soundsets, moods and elements.
    /// </summary>
    private IEnumerator GetSoundsetList()
    {
        SyrinscapeSender.sendValue++;
        using (UnityWebRequest request = UnityWebRequest.Get("https://www.syrinscape.com/online/frontend-api/soundsets/?auth_token=" + this.token + "&x=" + SyrinscapeSender.sendValue.ToString()))
        {
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error))
            {
                // A 401 is handled even after an earlier error, so a rejected token is always
                // marked invalid; other errors are handled only when no error has been reported
                // yet.
                if (!this.errorHasOccured || request.error.Contains("401"))
                {
                    // An error text containing 401, such as an unauthorized response, marks the
                    // token invalid. A network error, or an error whose lowercased text mentions
                    // ssl, shows the connection alert. Any other error is only logged.
                    if (request.error.Contains("401"))
                    {
                        AccountManager.SetSyrinscapeTokenValid(false);
                    }
                    else if (request.isNetworkError)
                    {
                        PromptManager.AlertPrompt("Could not connect to Syrinscape servers");
                    }
                    else if (request.error.ToLower().Contains("ssl"))
                    {
                        PromptManager.AlertPrompt("Could not connect to Syrinscape servers");
                    }
                    Debug.Log("https://www.syrinscape.com/online/frontend-api/soundsets/?auth_token=token --- " + request.error);
                    this.errorHasOccured = true;
                }
            }
            else
            {
                // Validity becomes true only here, on a successful soundset fetch.
                AccountManager.SetSyrinscapeTokenValid(true);
                this.ShowSoundsets(request.downloadHandler.text);
            }
        }
        yield break;
    }

    private void ShowSoundsets(string result)
    {
        // The manager is initialized before any soundset from this response is added.
        SyrinscapeManager.Initialize();
        // Each array child supplies name, uuid, url and pk. The mood and element requests for that
        // soundset start at once and run concurrently with those of the other soundsets.
        foreach (JSONNode node in SimpleJSON.JSON.Parse(result).Children)
        {
            SyrinscapeSoundset soundset = new SyrinscapeSoundset(node["name"], node["uuid"], node["url"], node["pk"]);
            SyrinscapeManager.AddSoundset(soundset);
            base.StartCoroutine(this.GetMoodList(soundset));
            base.StartCoroutine(this.GetElements(soundset));
        }
        // Started after the loop has added every soundset, because LoadGlobalElements matches each
        // global element to a soundset by its URL.
        base.StartCoroutine(this.GetGlobalElements());
    }

    private IEnumerator GetMoodList(SyrinscapeSoundset soundset)
    {
        SyrinscapeSender.sendValue++;
        // Moods are requested per soundset, filtered by the soundset's UUID.
        using (UnityWebRequest request = UnityWebRequest.Get(string.Concat(new string[]
        {
            "https://www.syrinscape.com/online/frontend-api/moods/?soundset__uuid=",
            soundset.UUID,
            "&auth_token=",
            this.token,
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        })))
        {
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error))
            {
                if (!this.errorHasOccured)
                {
                    PromptManager.AlertPrompt("A problem occurred trying to process this command");
                    Debug.Log(string.Concat(new string[]
                    {
                        "https://www.syrinscape.com/online/frontend-api/moods/?soundset__uuid=",
                        soundset.UUID,
                        "&auth_token=token --- ",
                        request.error
                    }));
                    this.errorHasOccured = true;
                }
            }
            else
            {
                // Only the soundset's name is passed on; ShowMoods looks the soundset up again.
                this.ShowMoods(soundset.Name, request.downloadHandler.text);
            }
        }
        yield break;
    }

    private void ShowMoods(string soundsetName, string result)
    {
        // The soundset is found again by name, so where the moods land depends on how
        // GetSoundsetFromName resolves that name.
        foreach (JSONNode node in SimpleJSON.JSON.Parse(result).Children)
            SyrinscapeManager.GetSoundsetFromName(soundsetName).AddMood(new SyrinscapeMood(node["name"], node["url"], node["pk"]));
    }

    private IEnumerator GetElements(SyrinscapeSoundset soundset)
    {
        SyrinscapeSender.sendValue++;
        using (UnityWebRequest request = UnityWebRequest.Get(string.Concat(new string[]
        {
            "https://www.syrinscape.com/online/frontend-api/elements/?soundset__uuid=",
            soundset.UUID,
            "&auth_token=",
            this.token,
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        })))
        {
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error))
            {
                // A failure here does not set errorHasOccured, so each soundset whose element
                // fetch fails can raise its own alert until some other request sets the flag.
                if (!this.errorHasOccured)
                {
                    PromptManager.AlertPrompt("A problem occurred trying to access your Syrinscape content");
                    Debug.Log(string.Concat(new string[]
                    {
                        "https://www.syrinscape.com/online/frontend-api/elements/?soundset__uuid=",
                        soundset.UUID,
                        "&auth_token=token --- ",
                        request.error
                    }));
                }
            }
            else
            {
                this.ShowElements(soundset.Name, request.downloadHandler.text);
            }
        }
        yield break;
    }

    private void ShowElements(string soundsetName, string result)
    {
        // Each element reads name, url, icon, element_type, pk and initial_volume from its JSON
        // node.
        foreach (JSONNode node in JSONNode.Parse(result).Children)
            SyrinscapeManager.GetSoundsetFromName(soundsetName).AddElement(new SyrinscapeElement(node["name"], node["url"], node["icon"], node["element_type"], node["pk"], node["initial_volume"]));
    }

    /// <summary>
    /// Starts a play request; unlike the volume methods, it does not check token validity first.
    /// </summary>
    public void PlaySyrinscapeObject(SyrinscapeObject ssObj)
    {
        base.StartCoroutine(this.PlaySyrinscapeRequest(ssObj));
    }

    private IEnumerator GetGlobalElements()
    {
        SyrinscapeSender.sendValue++;
        // One request returns the global elements for all soundsets together.
        using (UnityWebRequest request = UnityWebRequest.Get("https://www.syrinscape.com/online/frontend-api/global-elements/?auth_token=" + this.token + "&x=" + SyrinscapeSender.sendValue.ToString()))
        {
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error))
            {
                if (!this.errorHasOccured)
                {
                    PromptManager.AlertPrompt("A problem occurred trying to access your Syrinscape content");
                    Debug.Log("https://www.syrinscape.com/online/frontend-api/global-elements/?auth_token=token --- " + request.error);
                    this.errorHasOccured = true;
                }
            }
            else
            {
                this.LoadGlobalElements(request.downloadHandler.text);
            }
        }
        yield break;
    }

    private void LoadGlobalElements(string result)
    {
        // An empty body is reported as an access problem, and this alert does not consult
        // errorHasOccured.
        if (string.IsNullOrEmpty(result))
        {
            PromptManager.AlertPrompt("A problem occurred trying to access your Syrinscape content");
            return;
        }
        // Each global element names the soundset it belongs to by that soundset's URL.
        foreach (JSONNode node in JSONNode.Parse(result).Children)
        {
            SyrinscapeSoundset soundset = SyrinscapeManager.GetSoundsetFromURL(node["soundset"]);
            // When GetSoundsetFromURL returns null, the element is dropped.
            if (soundset != null)
                soundset.AddGlobalElement(new SyrinscapeElement(node["name"], node["url"], node["icon"], node["element_type"], node["pk"], node["initial_volume"]));
        }
    }

    private IEnumerator PlaySyrinscapeRequest(SyrinscapeObject ssObj)
    {
        SyrinscapeSender.sendValue++;
        // The logged URL substitutes the word token for the auth token.
        Debug.Log(string.Concat(new string[]
        {
            "Sending request: ",
            ssObj.URL,
            "play/?auth_token=",
            "token",
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        }));
        // The object's URL is joined directly to play/, so it must end in a slash; a URL ending in
        // elements/5/ becomes elements/5/play/?auth_token=… with the counter after it.
        using (UnityWebRequest request = UnityWebRequest.Get(string.Concat(new string[]
        {
            ssObj.URL,
            "play/?auth_token=",
            this.token,
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        })))
        {
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error) && !this.errorHasOccured)
            {
                PromptManager.AlertPrompt("A problem occurred trying to access your Syrinscape content");
                Debug.Log(string.Concat(new string[]
                {
                    ssObj.URL,
                    "play/?auth_token=token&x=",
                    SyrinscapeSender.sendValue.ToString(),
                    " --- ",
                    request.error
                }));
                this.errorHasOccured = true;
            }
        }
        
        yield break;
    }

    /// <summary>
    /// Counterpart of PlaySyrinscapeObject that requests the object's stop/ endpoint; it does not
    /// check token validity either.
    /// </summary>
    public void StopSyrinscapeObject(SyrinscapeObject ssObj)
    {
        base.StartCoroutine(this.StopSyrinscapeRequest(ssObj));
    }

    private IEnumerator StopSyrinscapeRequest(SyrinscapeObject ssObj)
    {
        SyrinscapeSender.sendValue++;
        using (UnityWebRequest request = UnityWebRequest.Get(string.Concat(new string[]
        {
            ssObj.URL,
            "stop/?auth_token=",
            this.token,
            "&x=",
            SyrinscapeSender.sendValue.ToString()
        })))
        {
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error) && !this.errorHasOccured)
            {
                PromptManager.AlertPrompt("A problem occurred trying to access your Syrinscape content");
                // Only the error text is logged here, without the URL.
                Debug.Log(request.error);
                this.errorHasOccured = true;
            }
        }
        yield break;
    }

    /// <summary>
    /// Downloads the element's icon as a texture and hands it to the element.
    /// </summary>
    public void GetElementIcon(SyrinscapeElement element)
    {
        base.StartCoroutine(this.GetElementIconRequest(element));
    }

    private IEnumerator GetElementIconRequest(SyrinscapeElement element)
    {
        // Skips elements with no icon path, and also a path that holds the literal text null.
        if (!string.IsNullOrEmpty(element.IconPath) && element.IconPath != "null")
        {
            // The icon URL is fetched as given, without the auth token or the counter.
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(element.IconPath))
            {
                yield return request.SendWebRequest();
                if (!string.IsNullOrEmpty(request.error))
                {
                    // An icon failure only logs and never alerts, but it still sets
                    // errorHasOccured and so silences later alerts.
                    if (!this.errorHasOccured)
                    {
                        Debug.Log(request.error);
                        this.errorHasOccured = true;
                    }
                }
                else
                {
                    // The texture comes from the DownloadHandlerTexture that
                    // UnityWebRequestTexture.GetTexture attaches to the request.
                    element.SetIcon(((DownloadHandlerTexture)request.downloadHandler).texture);
                }
            }
        }
        yield break;
    }

    private IEnumerator TestRequest()
    {
        using (UnityWebRequest request = UnityWebRequest.Get("https://www.syrinscape.com/online/frontend-api/samples/233/play/?auth_token=" + this.token))
        {
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error) && !this.errorHasOccured)
            {
                Debug.LogError("https://www.syrinscape.com/online/frontend-api/samples/233/play/?auth_token=token --- " + request.error);
                this.errorHasOccured = true;
            }
        }
        yield break;
    }
}
