/*
 * Every frame, shows the login panel only while no valid user is set.
 */
using UnityEngine;

public class LoginCanvas : MonoBehaviour
{
    public GameObject loginPanel;

    private void Update()
    {
        loginPanel.SetActive(!AccountManager.validUser);
    }
}
