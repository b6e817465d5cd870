/*
 * Panel that toggles the "Locked" overlay and forwards lock-all requests to OverlayManager. Start
 * records the overlay value found on opening and ticks the checkbox only if that value is 2.
 * Turning the checkbox on sets the overlay to 2. Turning it off, or destroying the panel, writes
 * the recorded value back, so closing the panel undoes its override. The LockAll methods pass
 * their flag straight through.
 */
using UnityEngine;

public class LockPanel : MonoBehaviour
{
	private int lockValueWhenOpened;

	public DrasavoCheckbox lockEnabledCheckbox;

	private void Start()
	{
		lockValueWhenOpened = MapOptions.overlayState["Locked"];
		lockEnabledCheckbox.isOn = lockValueWhenOpened == 2;
	}

	public void SetShowLockOverlay(bool val)
	{
		if (val)
		{
			MapOptions.SetOverlaySetting("Locked", 2);
		}
		else
		{
			MapOptions.SetOverlaySetting("Locked", lockValueWhenOpened);
		}
	}

	public void LockAllTiles(bool lockContent)
	{
		OverlayManager.LockAllTiles(lockContent);
	}

	public void LockAllObjects(bool lockContent)
	{
		OverlayManager.LockAllObjects(lockContent);
	}

	public void LockAllRepeatables(bool lockContent)
	{
		OverlayManager.LockAllRepeatables(lockContent);
	}

	public void LockAllAnimations(bool lockContent)
	{
		OverlayManager.LockAllAnimations(lockContent);
	}

	public void LockAllTerrainLayer(bool lockContent)
	{
		OverlayManager.LockAllTerrainLayer(lockContent);
	}

	public void LockAllObjectLayer(bool lockContent)
	{
		OverlayManager.LockAllObjectLayer(lockContent);
	}

	public void LockEverything(bool lockContent)
	{
		OverlayManager.LockEverything(lockContent);
	}

	private void OnDestroy()
	{
		MapOptions.SetOverlaySetting("Locked", lockValueWhenOpened);
	}
}
