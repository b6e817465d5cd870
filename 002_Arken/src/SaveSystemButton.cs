/*
 * Writes the system currently held by SystemManager to file when Save is invoked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class SaveSystemButton : MonoBehaviour {
    public void Save() {
        SystemManager.SaveSystemToFile(SystemManager.currentSystem.System);
    }
}
