/*
 * Component holding three public flags, playlist, ambience and sfx, set in the inspector.
 */
using UnityEngine;

public class RemoveAllMissingContent : MonoBehaviour
{
    public bool playlist;

    public bool ambience;

    public bool sfx;
}
