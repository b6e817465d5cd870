/*
 * Holds Sprite references set on the component, with no logic of its own: volume and blocking
 * toggles, lock, hidden, selection and animation overlays, content type badges and play and stop
 * buttons. Awake stores the component in the static instance, and other code reaches the sprites
 * through it; with several such components, the last one to wake wins.
 */
using UnityEngine;

public class SpriteReference : MonoBehaviour
{
    public static SpriteReference instance;

    public Sprite volumeOnSprite;

    public Sprite volumeOffSprite;

    public Sprite lockOverlaySprite;

    public Sprite superLockSprite;

    public Sprite hiddenOverlaySprite;

    public Sprite lightSourceSprite;

    public Sprite contentLinkOverlaySprite;

    public Sprite selectionOverlaySprite;

    public Sprite animationPlayOverlaySprite;

    public Sprite animationStopOverlaySprite;

    public Sprite blockingToggleOnSprite;

    public Sprite blockingToggleOffSprite;

    public Sprite blockingDirectionLeftSprite;

    public Sprite blockingDirectionRightSprite;

    public Sprite contentSpriteImage;

    public Sprite contentSpriteAnimated;

    public Sprite contentSpriteVideo;

    public Sprite contentSpriteGrouped;

    public Sprite playBtnSprite;

    public Sprite stopBtnSprite;

    public Sprite communityFolderIconSprite;

    private void Awake()
    {
        instance = this;
    }
}
