/*
 * Static global flags, readable and writable from anywhere while the program runs.
 */
using UnityEngine;

public class AdminSettings
{
    public static bool defaultPlacementMode = false;
    public static bool locksAreSuperLocked = false;
    public static bool simulatePlayer = false;
    public static bool canRenameOfficialContent = true;
}
