/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;
using SimpleFileBrowser;
using TMPro;
using Debug = UnityEngine.Debug;

public class AccountLinkingPanel : MonoBehaviour
{
    
}
