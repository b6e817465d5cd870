/*
 * Component with no fields or methods declared in its body.
 */
using UnityEngine;

public class GetAllAssetIDS : MonoBehaviour
{
}
