/*
 * Exposes full fog reset and full fog clearing as UI button callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetFogOfWarOption : MonoBehaviour
{
	public void ResetFog()
	{
        FogOfWarOptions.SetFullFog();
    }

	public void ClearFog()
	{
		FogOfWarOptions.ClearFullFog();
	}
}
