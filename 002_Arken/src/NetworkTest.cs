/*
 * Tracks whether the network is reachable, in static state that other classes read through
 * connected. Start clears the flags and runs TestNetwork, which repeats a one-off GET request
 * every ten seconds. Each result updates _connected and marks _testedConnection.
 * OnNetworkConnectivity is raised only for the first result after start or after
 * RefreshNetworkTest. GettingPacksFailed and SetOfflineMode force the offline state and raise the
 * event directly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkTest : MonoBehaviour
{
    public static NetworkTest instance;

	public static bool _connected;

	public static event BoolEvent OnNetworkConnectivity;

	/// <summary>
	/// True only once a test has finished and succeeded; before the first result it reads false
	/// even when the network is up.
	/// </summary>
	public static bool connected
	{
		get
		{
			return _connected && _testedConnection;
		}
	}

	public static bool _testedConnection;

	private static bool testing;
    private static bool initialConnectionEstablished;

    private const bool SIMULATE_OFFLINE = false;

    public GameObject loadingScreen;

    void Awake(){
        // The static RefreshNetworkTest starts its coroutine through this instance, so it depends
        // on Awake having run.
        instance = this;
    }

	IEnumerator TestNetwork()
	{
		while (true)
		{
			yield return TestNetworkOneOff();
			yield return new WaitForSeconds(10f);
		}
	}

	
	IEnumerator SimulateFailedNetworkTest()
	{	
		yield return new WaitForSeconds(3f);
		_connected = false;
		_testedConnection = true;
		if (OnNetworkConnectivity != null)
		{
			OnNetworkConnectivity(_connected);
		}
	}

	IEnumerator TestNetworkOneOff()
	{
		testing = true;
        yield return new WaitForSeconds(0.1f);
		using (UnityWebRequest www = UnityWebRequest.Get("google.com"))
		{
			www.chunkedTransfer = false;
			www.SetRequestHeader("Content-Type", "application/x-php");
			yield return www.SendWebRequest();

			if (!string.IsNullOrEmpty(www.error))
			{
				_connected = false;
				Debug.Log("Network connection error: " + www.error);
			}
			else if(!_connected)
			{
				_connected = true;
                SendAnalytics.AddEvent(new LoggedEvent("Software Launch", Launcher.instance.GetCurrentVersion("QuavobexLauncher"), "Quavobex Launcher"));
			}
		}
		_testedConnection = true;
        // The event fires once per cycle; later periodic tests update the flags silently until
        // RefreshNetworkTest re-arms it.
        if(!initialConnectionEstablished)
        {
            initialConnectionEstablished = true;
            if(OnNetworkConnectivity != null)
            {
                OnNetworkConnectivity(_connected);
            }         
        }
		testing = false;
    }

	void Start () {
        _connected = false;
        _testedConnection = false;
        StartCoroutine(TestNetwork());
	}

    public static void RefreshNetworkTest(){
        // The testing flag keeps one-off tests from overlapping; a refresh asked for during a
        // running test is ignored and does not re-arm the event.
        if(!testing){
            initialConnectionEstablished = false;
            instance.StartCoroutine(instance.TestNetworkOneOff());
        }
    }

    public static void GettingPacksFailed() {
        _connected = false;
        if(OnNetworkConnectivity != null){
            OnNetworkConnectivity(false);
        }
        PromptManager.AlertPrompt("An error occurred authenticating your allowed content. Try restarting your Launcher.\nIf this problem persists, reach out to the developers.");
    }

    /// <summary>
    /// Marking the connection as tested but down makes connected read false until a later periodic
    /// test succeeds.
    /// </summary>
    public void SetOfflineMode()
    {     
        _testedConnection = true;
        _connected = false;
        loadingScreen.SetActive(true);
        if(OnNetworkConnectivity != null)
        {
            OnNetworkConnectivity(_connected);
        }
    }
    

}
