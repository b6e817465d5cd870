/*
 * Runs per-frame visual effects for one map object from the effect list on its tile preset, driven
 * by the EverythingManager.OnUpdate event instead of Unity's own Update. Initialize binds the
 * preset and subscribes ManualUpdate and EffectRemoved. OnEnable re-subscribes after OnDisable has
 * cleared the flags. Each tick, ManualUpdate hands every enabled effect to a Process method by its
 * type. Shake and float add to a shared positionAdjustment, which is then pushed through a
 * kinematic Rigidbody2D and written back to the preset as a temporary position. Disabled effects,
 * OnDisable and OnDestroy all go through EffectRemoved, which puts back the renderer, collider,
 * light or scale that an effect changed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapObjectEffects : MonoBehaviour
{
    /// <summary>
    /// Supplies the effect list, base position, flags and light settings. ManualUpdate reads it on
    /// every tick, so it must be set through Initialize before the first OnUpdate call.
    /// </summary>
    private DrasavoTilePresetBase myPreset;
    private MapObjectUpgrade myObject;
    private Rigidbody2D rigid;
    private Renderer myRenderer;
    /// <summary>
    /// Sum of this tick's shake and float offsets. It is reset to zero at the start of each
    /// ManualUpdate.
    /// </summary>
    private Vector2 positionAdjustment;
    /// <summary>
    /// True when the last applied tick had a non-zero offset. It keeps ManualUpdate running for one
    /// more tick, so the object is put back at its base position after offsets stop or the effect
    /// list empties.
    /// </summary>
    private bool offsetApplied;
    /// <summary>
    /// These two flags stop Initialize and OnEnable from adding the same handler twice. OnDisable
    /// and OnDestroy clear them.
    /// </summary>
    private bool updateSubscribe;
    private bool subscribed;
    private bool effectEndedProcessed;
    private bool destroy;
    /// <summary>
    /// Temporary position at the last throttled map-change notice. A notice is sent only after the
    /// object has moved more than updateDistance from it: moving 0.1 sends none, while moving 0.13
    /// sends one and resets this value.
    /// </summary>
    private Vector2 positionAtLastUpdate;
    private float updateDistance = 0.128f;

    /// <summary>
    /// State for ProcessLightBlink. It waits blinkWaitTime seconds, then toggles the light a number
    /// of times before waiting again.
    /// </summary>
    private float lightBlinkTimer;
    private float blinkWaitTime = 1.0f;
    private int noOfBlinks;
    private int maxBlinkCount;
    private bool lightBlinking;

    public void Initialize(DrasavoTilePresetBase preset)
    {
        myPreset = preset;
        myObject = GetComponent<MapObjectUpgrade>();
        myRenderer = GetComponent<Renderer>();
        effectEndedProcessed = false;

        if (!subscribed)
        {
            myPreset.OnEffectRemoved += EffectRemoved;
            subscribed = true;
        }

        // Baseline for the updateDistance throttle in ManualUpdate.
        positionAtLastUpdate = transform.position;

        if (!updateSubscribe)
        {
            EverythingManager.OnUpdate += ManualUpdate;
            Debug.Log("Subscribed to effect removal!");
            updateSubscribe = true;
        }
    }

    private void OnEnable()
    {
        // Adds the preset handler only when a preset is already known. On the first enable, before
        // Initialize, only the update handler is added.
        if (!updateSubscribe)
        {
            EverythingManager.OnUpdate += ManualUpdate;
            if (myPreset != null && !subscribed)
            {
                myPreset.OnEffectRemoved += EffectRemoved;
                subscribed = true;
            }
            updateSubscribe = true;
        }
    }

    /// <summary>
    /// Undoes what a named effect changed, matching on its name. It is called by the preset's
    /// removal event, by ManualUpdate for disabled effects not yet marked processed, and with new
    /// ObjectEffectBase instances from OnDisable and OnDestroy.
    /// </summary>
    private void EffectRemoved(ObjectEffectBase effect)
    {
        Debug.Log("Removing effect: " + effect.Name);
        try
        {
            if (effectEndedProcessed)
            {
                return;
            }

            if (effect.Name == "Blink" && myRenderer != null)
            {
                myRenderer.enabled = true;
                myObject.TempSetDropShadow(true);
                // A blocking tile gets its collider back, and the map is told about the change,
                // because ProcessBlinkEffect may have switched the collider off.
                if (myObject.MyTile.TileInfo.Blocking.BlocksAnything)
                {
                    myObject.GetComponent<Collider2D>().enabled = true;
                    MapManagerUpgrade.MapChanged(
                        myPreset.Position.ToVector2(),
                        UIUtilities.ObjectTrueRadius(myObject.gameObject),
                        myPreset.MapLevel
                    );
                }

                if (myPreset.HasLight && myObject.GetComponentInChildren<ZippyLights2D>() != null)
                {
                    myObject.GetComponentInChildren<ZippyLights2D>().hidden = false;
                }
            }
            else if (effect.Name == "Light Flicker")
            {
                myPreset.LightProperties.SetFlicker(false);
            }
            else if (effect.Name == "Light Blink")
            {
                if (myObject.GetComponentInChildren<ZippyLights2D>() != null)
                {
                    myObject.GetComponentInChildren<ZippyLights2D>().hidden = false;
                }
            }
            else if (effect.Name == "Pulse")
            {
                myObject.transform.localScale = myObject.MyTile.TileInfo.ScaleAsVector3;
            }

            // Marks the effect so that ManualUpdate does not call this again for the same disabled
            // effect.
            effect.SetEffectDisableProcessed();
        }
        catch (System.Exception e)
        {
            Debug.Log("Remove effects crash! -- " + e.Message);
            Debug.Log("My object: " + myObject);
            Debug.Log("My renderer: " + myRenderer);
            Debug.Log("Collider: " + myObject.GetComponent<Collider2D>());
            Debug.Log("Stack trace: " + e.StackTrace);
            throw e;
        }
    }

    private void ManualUpdate()
    {
        // Destruction is deferred. The component removes itself only if no effects remain.
        // Otherwise the flag is dropped, so effects added after FlagDestroy keep it alive.
        if (destroy)
        {
            if (myPreset.AllEffectsNew.Count == 0)
            {
                Destroy(this);
            }
            else
            {
                destroy = false;
            }
        }

        // Nothing to do when there are no effects and no offset left to undo.
        if (myPreset.AllEffectsNew.Count == 0 && !offsetApplied)
        {
            return;
        }

        // A moving preset loses its rigidbody so it does not fight the move. Otherwise an existing
        // Rigidbody2D is reused or a kinematic one is added, because shake and float only apply
        // when rigid is set.
        if (myPreset.Moving)
        {
            if (rigid != null)
            {
                Destroy(rigid);
                rigid = null;
            }
        }
        else if (rigid == null)
        {
            rigid = GetComponent<Rigidbody2D>();
            if (rigid == null)
            {
                rigid = gameObject.AddComponent<Rigidbody2D>();
            }
            rigid.isKinematic = true;
        }

        positionAdjustment = Vector2.zero;

        foreach (ObjectEffectBase effect in myPreset.AllEffectsNew)
        {
            // Only Blink, Light Flicker, Light Blink and Pulse have restore steps here. Other
            // disabled effects are just skipped.
            if (!effect.Enabled)
            {
                if (!effect.EffectDisableProcessed)
                {
                    if (effect.Name == "Blink")
                    {
                        EffectRemoved(effect);
                    }


                    if (effect.Name == "Light Flicker")
                    {
                        EffectRemoved(effect);
                    }

                    if (effect.Name == "Light Blink")
                    {
                        EffectRemoved(effect);
                    }

                    if (effect.Name == "Pulse")
                    {
                        EffectRemoved(effect);
                    }
                }

                continue;
            }

            // Dispatch uses the first type that matches, so an effect is handled by at most one
            // branch.
            if (effect is ObjectEffectShake shakeEffect)
            {
                ProcessShakeEffect(shakeEffect);
            }
            else if (effect is ObjectEffectRotate rotateEffect)
            {
                ProcessRotateEffect(rotateEffect);
            }
            else if (effect is ObjectEffectRotatePivot rotatePivotEffect)
            {
                ProcessRotatePivotEffect(rotatePivotEffect);
            }
            else if (effect is ObjectEffectFloat floatEffect)
            {
                ProcessFloatEffect(floatEffect);
            }
            else if (effect is ObjectEffectTileScroll tileScrollEffect)
            {
                ProcessTileScrollEffect(tileScrollEffect);
            }
            else if (effect is ObjectEffectLineScroll lineScrollEffect)
            {
                ProcessLineScrollEffect(lineScrollEffect);
            }
            else if (effect is ObjectEffectBlink blink)
            {
                ProcessBlinkEffect(blink);
            }
            else if (effect is ObjectEffectLightFlicker)
            {
                myPreset.LightProperties.SetFlicker(true);
            }
            else if (effect is ObjectEffectPulse pulseEffect)
            {
                ProcessPulseEffect(pulseEffect);
            }
            else if (effect is ObjectEffectLightBlink lightBlink)
            {
                ProcessLightBlink(lightBlink);
            }
        }

        // Runs while there is an offset, and for one tick after it ends. For example, when a shake
        // stops, the adjustment is zero but offsetApplied is true. The body is set to the base
        // position, offsetApplied becomes false, and later ticks skip this block.
        if ((positionAdjustment != Vector2.zero || offsetApplied) && rigid != null)
        {
            offsetApplied = positionAdjustment != Vector2.zero;
            rigid.position = myPreset.Position.ToVector2() + positionAdjustment;

            myPreset.SetTempPosition(myPreset.Position.ToVector2() + positionAdjustment);
            // Map-change notices here are limited to lit or blocking presets of the Object, Light
            // and ContentLink placement types, and are throttled by updateDistance.
            if (myPreset.HasLight || myPreset.Blocking.BlocksAnything)
            {
                if (
                myObject.MyTile._placementType == MapOptions.ObjectPlacementType.Object ||
                myObject.MyTile._placementType == MapOptions.ObjectPlacementType.Light ||
                myObject.MyTile._placementType == MapOptions.ObjectPlacementType.ContentLink)
                {
                    if (Vector2.Distance(positionAtLastUpdate, myPreset.TempPosition) > updateDistance)
                    {
                        positionAtLastUpdate = myPreset.TempPosition;
                        MapManagerUpgrade.MapChanged(
                            myPreset.Position.ToVector2(),
                            UIUtilities.ObjectTrueRadius(myObject.gameObject),
                            myPreset.MapLevel
                        );
                    }
                }
            }

            if (myPreset.HasDropShadow)
            {
                myObject.UpdateDropShadow();
            }
        }
    }

    /// <summary>
    /// Adds a random offset inside a circle of radius 0.1 × Intensity; an Intensity of 2 gives up
    /// to 0.2. It is skipped for tileable or moving presets and when no rigidbody exists.
    /// </summary>
    private void ProcessShakeEffect(ObjectEffectShake shakeEffect)
    {
        if (myPreset is DrasavoTilePresetTileable)
        {
            return;
        }
        
        if (myPreset.Moving)
        {
            return;
        }
                
        if (rigid != null)
        {
            positionAdjustment += Random.insideUnitCircle * 0.1f * shakeEffect.Intensity;
        }
    }

    /// <summary>
    /// Cosine of π·time/Speed gives one full swing every 2 × Speed seconds, so Speed 1 gives a
    /// 2-second cycle. The swing runs along up, scaled by Distance and rotated by −Direction. It is
    /// skipped while the preset is selected during an interaction.
    /// </summary>
    private void ProcessFloatEffect(ObjectEffectFloat floatEffect)
    {
        if (myPreset is DrasavoTilePresetTileable)
        {
            return;
        }

        if (MapObjectTransforms.instance.Interacting && SelectedContentManager.IsPresetSelected(myPreset))
        {
            return;
        }

        if (myPreset.Moving)
        {
            return;
        }

        if (rigid != null)
        {
            float movement = Mathf.Cos(Mathf.PI * Time.time / floatEffect.Speed);
            Vector2 addedPosition = Vector2.up * floatEffect.Distance * movement;
            positionAdjustment += MathUtilities.RotateVector(addedPosition, -floatEffect.Direction);
        }
    }

    /// <summary>
    /// With a rigidbody, the new angle is the current z angle plus TrueSpeed × fixedDeltaTime.
    /// Without one, the transform turns by TrueSpeed × deltaTime. Map-change notices are sent every
    /// tick, with no distance throttle.
    /// </summary>
    private void ProcessRotateEffect(ObjectEffectRotate rotateEffect)
    {
        if (myPreset is DrasavoTilePresetTileable)
        {
            return;
        }

        if (rigid != null)
        {
            rigid.rotation = transform.eulerAngles.z + rotateEffect.TrueSpeed * Time.fixedDeltaTime;
        }
        else
        {
            transform.Rotate(new Vector3(0f, 0f, rotateEffect.TrueSpeed * Time.deltaTime));
        }
        
        if (myPreset.HasDropShadow)
        {
            myObject.UpdateDropShadow();
        }

        if (myPreset.HasLight || myPreset.Blocking.BlocksAnything)
        {
            MapManagerUpgrade.MapChanged(myPreset.Position.ToVector2(), UIUtilities.ObjectTrueRadius(myObject.gameObject), myPreset.MapLevel);
        }
    }

    /// <summary>
    /// Turns the object around the preset's pivot, taken in local space and converted to world
    /// space, so its position changes as well. The new position and angle are stored on the preset
    /// as temporary values.
    /// </summary>
    private void ProcessRotatePivotEffect(ObjectEffectRotatePivot rotateEffect)
    {
        if (myPreset.Moving)
        {
            return;
        }

        transform.RotateAround(transform.TransformPoint(myPreset.Pivot.ToVector3), new Vector3(0f, 0f, 1f), rotateEffect.TrueSpeed * Time.deltaTime);

        myPreset.SetTempPosition(transform.position);
        myPreset.SetTempRotation(transform.eulerAngles.z);

        if (myPreset.HasDropShadow)
        {
            myObject.UpdateDropShadow();
        }

        if (myPreset.Blocking.BlocksAnything || myPreset.HasLight || myPreset is DrasavoTilePresetContentLink)
        {
            MapManagerUpgrade.MapChanged(myPreset.Position.ToVector2(), UIUtilities.ObjectTrueRadius(myObject.gameObject), myPreset.MapLevel);
        }
    }

    /// <summary>
    /// Only tileable presets scroll. The scroll direction is turned by the effect direction and the
    /// material's own _Rotation. The x step is also divided by the tile's SpriteRatio, so both axes
    /// advance evenly.
    /// </summary>
    private void ProcessTileScrollEffect(ObjectEffectTileScroll tileScroll)
    {
        if (!(myPreset is DrasavoTilePresetTileable))
        {
            return;
        }

        Vector2 position = myRenderer.material.GetVector("_PositionOffset");
        float rotation = myRenderer.material.GetFloat("_Rotation");
        Vector2 movement = -MathUtilities.RotateVector(Vector2.up * tileScroll.Speed, -tileScroll.Direction - rotation);
        myRenderer.material.SetVector("_PositionOffset", new Vector4(position.x + movement.x * Time.deltaTime * 2.56f / myObject.MyTile.SpriteRatio, position.y + movement.y * Time.deltaTime * 2.56f, 0f, 0f));
    }

    /// <summary>
    /// Only repeatable presets scroll. The texture x offset advances by Speed × 2.56 × deltaTime,
    /// negated when Reverse is set, and divided by the preset width and the sprite ratio. The y
    /// offset is held at zero.
    /// </summary>
    private void ProcessLineScrollEffect(ObjectEffectLineScroll tileScroll)
    {
        if (!(myPreset is DrasavoTilePresetRepeatable))
        {
            return;
        }

        Vector2 position = myRenderer.material.mainTextureOffset;
        myRenderer.material.mainTextureOffset = new Vector2(position.x + tileScroll.Speed * 2.56f * Time.deltaTime * (tileScroll.Reverse ? -1 : 1) / ((DrasavoTilePresetRepeatable)myObject.MyTile.TileInfo).Width / myObject.MyTile.SpriteRatio, 0f);
    }

    /// <summary>
    /// Visible during the first half of each Speed-second period. With Speed 2, the object shows
    /// while time mod 2 is below 1. The shadow, the collider of a blocking tile and the light
    /// follow the same value.
    /// </summary>
    private void ProcessBlinkEffect(ObjectEffectBlink blink)
    {
        bool value = Time.time % blink.Speed < blink.Speed / 2.0f;

        myRenderer.enabled = value;
        myObject.TempSetDropShadow(value);
        if (myObject.MyTile.TileInfo.Blocking.BlocksAnything)
        {
            myObject.GetComponent<Collider2D>().enabled = value;
            MapManagerUpgrade.MapChanged(
                myPreset.Position.ToVector2(),
                UIUtilities.ObjectTrueRadius(myObject.gameObject),
                myPreset.MapLevel
            );
        }

        if (myPreset.HasLight && myObject.GetComponentInChildren<ZippyLights2D>() != null)
        {
            myObject.GetComponentInChildren<ZippyLights2D>().hidden = !value;
        }

        effectEndedProcessed = false;
    }

    private void ProcessPulseEffect(ObjectEffectPulse pulse)
    {
        // Position within a cycle of OnTime plus OffTime seconds. Scaling happens only in the
        // OnTime part.
        float timeSincePulseStarted = Time.time % (pulse.OnTime + pulse.OffTime);

        if (timeSincePulseStarted < pulse.OnTime)
        {
            // Rises from 0 to 1 at mid-pulse and falls back to 0. With OnTime 1 at t = 0.25, |0.75
            // − 0.5| × 2 = 0.5, and 1 − 0.5 = 0.5. At t = 0.5 the value is 1. With ScaleAmount
            // 1.5, the peak scale is 1.5 × the base.
            float pulseMagnitude = Mathf.Abs((pulse.OnTime - timeSincePulseStarted) / pulse.OnTime - 0.5f) * 2.0f;
            pulseMagnitude = Mathf.Abs(1.0f - pulseMagnitude);
            myObject.transform.localScale = myObject.MyTile.TileInfo.ScaleAsVector3 + myObject.MyTile.TileInfo.ScaleAsVector3 * pulseMagnitude * (pulse.ScaleAmount - 1.0f);
        }
        else
        {
            myObject.transform.localScale = myObject.MyTile.TileInfo.ScaleAsVector3;
        }

        if (myPreset.Blocking.BlocksAnything)
        {
            MapManagerUpgrade.MapChanged(myPreset.Position.ToVector2(), UIUtilities.ObjectTrueRadius(myObject.gameObject), myPreset.MapLevel);
        }

        effectEndedProcessed = false;
    }

    /// <summary>
    /// Each toggle counts as one blink step. After maxBlinkCount × 2 toggles, which are on/off
    /// pairs, the light is shown again and the next wait becomes WaitTime plus a random variance.
    /// With maxBlinkCount 2, it toggles four times.
    /// </summary>
    private void ProcessLightBlink(ObjectEffectLightBlink blink)
    {
        lightBlinkTimer += Time.deltaTime;
        if (!lightBlinking)
        {
            if (lightBlinkTimer > blinkWaitTime)
            {
                lightBlinking = true;
                lightBlinkTimer = 0.0f;
                maxBlinkCount = Random.Range(1, blink.MaxNoOfBlinks);
            }
        }
        else
        {
            if (lightBlinkTimer >= blink.TimeBetweenBlinks)
            {
                if (myPreset.HasLight && myObject.GetComponentInChildren<ZippyLights2D>() != null)
                {
                    myObject.GetComponentInChildren<ZippyLights2D>().hidden = !myObject.GetComponentInChildren<ZippyLights2D>().hidden;
                }
                noOfBlinks++;
                lightBlinkTimer = 0.0f;

                if (maxBlinkCount * 2 <= noOfBlinks)
                {
                    lightBlinking = false;
                    if (myObject.GetComponentInChildren<ZippyLights2D>() != null)
                    {
                        myObject.GetComponentInChildren<ZippyLights2D>().hidden = false;
                    }
                    noOfBlinks = 0;
                    blinkWaitTime = blink.WaitTime + Random.Range(-blink.WaitTimeVarianceValue, blink.WaitTimeVarianceValue);
                }
            }
        }
    }

    /// <summary>
    /// Only sets a flag. ManualUpdate removes the component on its next tick, if no effects remain
    /// by then.
    /// </summary>
    public void FlagDestroy()
    {
        destroy = true;
    }

    /// <summary>
    /// Unsubscribes, then restores all four named effects through new instances, so the object is
    /// not left hidden, scaled or with its light off. The added rigidbody is removed as well.
    /// </summary>
    private void OnDestroy()
    {
        EverythingManager.OnUpdate -= ManualUpdate;
        myPreset.OnEffectRemoved -= EffectRemoved;
        subscribed = false;
        updateSubscribe = false;

        EffectRemoved(new ObjectEffectBase("Pulse"));
        EffectRemoved(new ObjectEffectBase("Light Flicker"));
        EffectRemoved(new ObjectEffectBase("Light Blink"));
        EffectRemoved(new ObjectEffectBase("Blink"));

        if (rigid != null)
        {
            Destroy(rigid);
            rigid = null;
        }
    }

    /// <summary>
    /// Unsubscribes, so OnEnable can subscribe again. Only Blink and Pulse are restored here. Light
    /// flicker and light blink states are left as they are.
    /// </summary>
    private void OnDisable()
    {
        EverythingManager.OnUpdate -= ManualUpdate;
        myPreset.OnEffectRemoved -= EffectRemoved;
        subscribed = false;
        updateSubscribe = false;

        if (this.gameObject != null)
        {
            EffectRemoved(new ObjectEffectBase("Blink"));
            EffectRemoved(new ObjectEffectBase("Pulse"));
        }
    }
}
