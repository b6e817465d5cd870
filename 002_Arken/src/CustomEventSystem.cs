/*
 * Subclasses EventSystem without adding or overriding any members.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomEventSystem : EventSystem
{
    
}
