/*
 * Component holding a reference to a standalone note window.
 */
using UnityEngine;

public class PointToNoteScipt : MonoBehaviour
{
    public StandaloneNoteWindow noteWindow;

}
