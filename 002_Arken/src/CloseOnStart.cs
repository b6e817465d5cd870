/*
 * Deactivates its own GameObject on Start, after Awake and OnEnable have run.
 */
using UnityEngine;

public class CloseOnStart : MonoBehaviour
{
    private void Start() {
        gameObject.SetActive(false);
    }
}
