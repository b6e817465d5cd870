/*
 * Carries an SFX palette's name, pack and creator, given directly or read from an SFXPalette.
 */
using System;
using UnityEngine;

[Serializable]
public class ArkenSFXPaletteMeta : ArkenBaseMeta
{
    public ArkenSFXPaletteMeta(string name, string pack, string creator) : base(pack, name, creator)
    {
    }

    public ArkenSFXPaletteMeta(SFXPalette sfx) : base(sfx.Pack, sfx.Name, sfx.Creator)
    {
    }
}
