/*
 * Hides this button on enable unless the pack path has a Tiles folder or the user is an admin;
 * Upgrade starts the content upgrade.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeCartographerContentBUtton : MonoBehaviour
{
    private void OnEnable()
    {
        if (!FilesManager.DirectoryExists(FilePathLocation.ReturnPackPath("", "") + "Tiles") && !AccountManager.AdminUser)
        {
            this.gameObject.SetActive(false);
            return;
        }
    }

    public void Upgrade()
    {
        CartographerUpgrade.UpgradeContent(false);
    }

}
