/*
 * Deactivates this object every frame unless AdminUser is true. An admin account without AdminUser
 * keeps the object only when showIfSimulatingPlayer is set.
 */
using UnityEngine;

public class HideIfNotAdmin : MonoBehaviour
{
    public bool showIfSimulatingPlayer;

    private void Update()
    {
        if (!AccountManager.AdminUser)
        {
            if (!AccountManager.AdminUserAccount)
            {
                gameObject.SetActive(false);
            }
            else
            {
                if (!showIfSimulatingPlayer)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
