/*
 * Carries the identity of an ambience preset: its name, pack and creator, given as strings or read
 * from an AmbiencePreset.
 */
using System;
using UnityEngine;

[Serializable]
public class ArkenAmbiencePresetMeta : ArkenBaseMeta
{
    public ArkenAmbiencePresetMeta(string name, string pack, string creator) : base(pack, name, creator)
    {
    }

    public ArkenAmbiencePresetMeta(AmbiencePreset amb) : base(amb.Pack, amb.Name, amb.Creator)
    {
    }
}
