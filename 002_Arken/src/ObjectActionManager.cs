using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Every method is empty; triggering an action currently has no effect.
/// </summary>
public class ObjectAction
{
    private SoundEffect sfx;
    private AmbientEffect loop;

    private void Initialize()
    {

    }

    public void TriggerAction()
    {

    }

    private void TriggerSFX()
    {

    }

    private void TriggerLoopingSound()
    {

    }
}

/// <summary>
/// Empty MonoBehaviour; attaching it adds no behaviour.
/// </summary>
public class ObjectActionManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
