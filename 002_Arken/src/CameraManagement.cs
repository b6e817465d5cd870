/*
 * Finds the scene's main, player map, player UI, export and dice cameras and keeps them in static
 * fields, so other code can fetch, enable or disable them by the Cameras enum and ask which one is
 * under the mouse. Awake runs Initialize, which fills the fields before hooking player-screen
 * activation to the player camera.
 */
using UnityEngine;

public class CameraManagement : MonoBehaviour {

	static Camera mainCam;
	static Camera playerCam;
	static Camera playerUICam;
	static Camera exportCam;
	static Camera diceCam;
	public enum Cameras
	{
		Main,
		Player,
		Export,
		PlayerUI,
		Dice,
		// The GM's map view: GetCamera answers the main camera for it.
		Map
	}

	void Awake () {
		Initialize();
	}

	/// <summary>
	/// Each call adds another handler to the player-screen event, so calling it again beyond Awake
	/// makes activation run EnableCamera more than once.
	/// </summary>
	public static void Initialize () {
		AllocateCameras();
		DisplayManager.OnPlayerScreenActivated += ActivatePlayerCam;
	}
	
	/// <summary>
	/// A missing tagged object makes the lookup return null and the GetComponent call then throws;
	/// the export camera is matched by object name, not by tag.
	/// </summary>
	static void AllocateCameras()
	{
		mainCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		playerCam = GameObject.FindGameObjectWithTag("PlayerMapCam").GetComponent<Camera>();
		playerUICam = GameObject.FindGameObjectWithTag("PlayerMapUICam").GetComponent<Camera>();
		exportCam = GameObject.Find("ExportMapCam").GetComponent<Camera>();
		diceCam = GameObject.FindGameObjectWithTag("DiceCam").GetComponent<Camera>();
	}

	public static void ActivatePlayerCam()
	{
		EnableCamera(Cameras.Player);
	}

	public static void EnableCamera(Cameras cam)
	{
		switch(cam)
		{
			default: return;
			case Cameras.Main:
				mainCam.enabled = true;
			break;
			case Cameras.Player: case Cameras.PlayerUI:
				playerCam.enabled = true;
			break;
			case Cameras.Export:
			break;
		}
	}

	public static void DisableCamera(Cameras cam)
	{
		switch(cam)
		{
			default: return;
			case Cameras.Main:
				mainCam.enabled = false;
			break;
			case Cameras.Player:
				playerCam.enabled = false;
			break;
			case Cameras.PlayerUI:
				playerUICam.enabled = false;
			break;
			case Cameras.Export:
			break;
		}
	}

	public static Camera GetCamera(Cameras cam = Cameras.Main){
		switch(cam)
		{
			case Cameras.Main: return mainCam;
			case Cameras.Player: return playerCam;
			case Cameras.PlayerUI: return playerUICam;
			case Cameras.Export: return exportCam;
			case Cameras.Dice: return diceCam;
		}
		return mainCam;
      
    }

	/// <summary>
	/// Screen 0 is checked first, so it always answers the main camera; the player camera comes
	/// only when the mouse screen equals the PlayerScreen display number, and any other screen
	/// gives null.
	/// </summary>
	public static Camera MouseOnCamera
	{
		get
		{
			int screen = InputManager.MouseScreen;
			if(screen == 0){
                return mainCam;
            }
			else if(screen == DisplayManager.DisplayNoForScreen("PlayerScreen"))
            {
            	return playerCam;
            }
            return null;
		}
	}
	
	

}
