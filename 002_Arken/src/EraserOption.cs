/*
 * Binds one eraser flag to a Toggle: OnEnable reads the flag from MapOptions, and Pressed writes
 * the new value back.
 */
using UnityEngine;
using UnityEngine.UI;

public class EraserOption : MonoBehaviour {
    public MapOptions.EraserOptions option;
    private void OnEnable() {
        GetComponent<Toggle>().isOn = MapOptions.eraserOptions.HasFlag(option);
    }
    public void Pressed(bool value) {
        MapOptions.ChangeEraserOptions(option, value);
    }

}
