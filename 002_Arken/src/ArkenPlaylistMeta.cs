/*
 * Carries a playlist's name, pack and creator, given directly or read from an ArkenPlaylist.
 */
using System;
using UnityEngine;

[Serializable]
public class ArkenPlaylistMeta : ArkenBaseMeta
{
    public ArkenPlaylistMeta(string name, string pack, string creator) : base(pack, name, creator)
    {
    }

    public ArkenPlaylistMeta(ArkenPlaylist pl) : base(pl.Pack, pl.Name, pl.Creator)
    {

    }
}
