/*
 * Plays a one-shot ping marker. Initialize stores the map point, plays the sound for the ping
 * type, and sets the first sprite and the size. Each Update then keeps the marker over that map
 * point, on the main view or the player screen, and steps the sprite animation until the object
 * destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapPingObject : MonoBehaviour
{
    public List<Sprite> myAnimSprites;
    public Image myRenderer;
    public int pingType = 0;

    private float timeSinceUpdate;
    private int currentFrame;
    private float frameRate = 30;

    private Vector2 position;
    private bool playerScreen;

    public void Initialize(Vector2 pos, bool pScreen = false)
    {
        position = pos;
        playerScreen = pScreen;
        switch (pingType)
        {
            case 0:
                // The value after the x position is 1 / pingSize clamped to 0.5–2, e.g. size 4
                // gives 0.5. Ping types other than 0–2 play no sound.
                UISoundManager.PlaySound(UISoundManager.SoundType.Ping, InputManager.mousePosition.x, Mathf.Clamp(1f / MapOptions.pingSize, 0.5f, 2), ConfigFileManager.GetVariable("PingVolume", 1f));
                break;
            case 1:
                UISoundManager.PlaySound(UISoundManager.SoundType.PingA, InputManager.mousePosition.x, Mathf.Clamp(1f / MapOptions.pingSize, 0.5f, 2), ConfigFileManager.GetVariable("PingVolume", 1f)); 
                break;
            case 2:
                UISoundManager.PlaySound(UISoundManager.SoundType.PingQ, InputManager.mousePosition.x, Mathf.Clamp(1f / MapOptions.pingSize, 0.5f, 2), ConfigFileManager.GetVariable("PingVolume", 1f));
                break;
        }

        myRenderer.sprite = myAnimSprites[0];
        transform.localScale = Vector3.one * MapOptions.pingSize;

        Debug.Log("Pos: " + position + " -- " + transform.position);
    }

    // Update is called once per frame
    void Update()
    {
        if(!playerScreen)
            transform.position = MapRaycast.MapToScreen(position, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
        else
            GetComponent<RectTransform>().anchoredPosition = MapRaycast.MapToPlayerAnchoredScreen(position, CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber) as RectTransform);

        timeSinceUpdate += Time.deltaTime;
        // A frame advances once more than 1/30 s has built up, and the timer then restarts.
        if(timeSinceUpdate > 1 / frameRate)
        {
            myRenderer.sprite = myAnimSprites[currentFrame++ % myAnimSprites.Count];
            timeSinceUpdate = 0;
        }

        // With 10 sprites the object is destroyed as soon as the counter reaches 9, after sprite 8
        // is shown; with a single sprite it is destroyed on the first Update.
        if((currentFrame % myAnimSprites.Count) == (myAnimSprites.Count - 1))
            Destroy(gameObject);

    }
}
