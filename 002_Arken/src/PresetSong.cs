/*
 * Holds one song entry of a preset: name, pack, creator, artist data and per-track volumes keyed
 * by string, with name, pack and creator read-only.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class PresetSong
{
   private List<string> _artists;
   private string _artist;
   private string _song;
   private string _pack;
   private string _creator;

   private Dictionary<string, float> _trackVolumes;

   #region Properties
   public string Name
   {
      get {
         return _song;
      }
   }

   public string Pack {
      get {
         return _pack;
      }
   }

   public string Creator {
      get {
         return _creator;
      }
   }

   /// <summary>
   /// Returns the stored dictionary itself, so callers edit the volumes in place.
   /// </summary>
   public Dictionary<string, float> TrackVolumes {
      get {
         return _trackVolumes;
      }
   }

   #endregion
}
