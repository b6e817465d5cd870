/*
 * Groups a soundscape's songs, ambiences and sound effects under a name, pack and creator, with
 * shuffle and repeat settings. The list getters return the stored lists, so adding or removing
 * through them changes the preset. Pack and creator have setters.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SoundscapePreset
{
   private string _name;
   private string _pack;
   private string _creator;

   private bool _shuffle;
   private int _repeat;

   private List<PresetSong> _songs;
   private List<PresetAmbience> _ambiences;
   private List<PresetSFX> _sfx;

   #region Properties
   public string Name
   {
      get
      {
         return _name;
      }
   }

   public string Pack
   {
      get
      {
         return _pack;
      }
   }

   public string Creator
   {
      get
      {
         return _creator;
      }
   }

   public void SetPack(string pack)
   {
      _pack = pack;
   }

   public void SetCreator(string creator)
   {
      _creator = creator;
   }

   public List<PresetSong> Songs
   {
      get { return _songs; }
   }

   public List<PresetAmbience> Ambience
   {
      get { return _ambiences; }
   }

   public List<PresetSFX> SFX
   {
      get { return _sfx; }
   }
   #endregion
   
   

}
