/*
 * Logs the account out, shows the login canvas and then deactivates each listed canvas, in that
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

public class LogoutButton : MonoBehaviour
{
    public GameObject loginCanvas;
    public List<GameObject> canvasesToClose;


    public void Logout(){
        AccountManager.Logout();
        loginCanvas.SetActive(true);
        for(int i = 0; i < canvasesToClose.Count; i++){
            canvasesToClose[i].SetActive(false);
        }
    }
}
