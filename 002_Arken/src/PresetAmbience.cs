/*
 * Holds one ambience track's settings in a preset: the pack and name that identify it, its
 * creator, the flag read back as IsSFX, and the playback values timing, volume, panning and mute.
 * A copy constructor duplicates every field. Equality and the hash use name, pack, volume and
 * timing, so creator, panning, mute and the IsSFX flag never make two presets differ.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class PresetAmbience
{
   private string _pack;
   private string _creator;
   private string _ambience;
   private int _timing;
   private float _volume;
   private float _panning;
   private bool _loadFromSFX;
   private bool _muted;

   #region Init
   /// <summary>
   /// New presets start at volume 1, panning 0, unmuted, with timing left at its default of 0.
   /// </summary>
   public PresetAmbience(string pack, string name, string creator, bool sfx = false)
   {
      _pack = pack;
      _ambience = name;
      _creator = creator;
      _loadFromSFX = sfx;
      _volume = 1;
      _panning = 0;
      _muted = false;
   }

   /// <summary>
   /// Copies every field, so later setters on either object leave the other unchanged.
   /// </summary>
   public PresetAmbience(PresetAmbience preset)
   {
      _pack = preset.Pack;
      _ambience = preset._ambience;
      _creator = preset._creator;
      _timing = preset._timing;
      _volume = preset._volume;
      _panning = preset._panning;
      _loadFromSFX = preset._loadFromSFX;
      _muted = preset._muted;
   }
   #endregion
   #region SetProperties
   public void SetCreator(string creator) {
      _creator = creator;
   }

   public void SetTiming(int timing)
   {
      _timing = timing;
   }

   public void SetVolume(float volume)
   {
      _volume = volume;
   }

   public void SetPanning(float panning)
   {
      _panning = panning;
   }

   public void SetMuted(bool muted)
   {
      _muted = muted;
   }
   #endregion
   #region Properties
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

   public string Name
   {
      get
      {
         return _ambience;
      }
   }

   public int Timing
   {
      get
      {
         return _timing;
      }
   }

   public float Volume
   {
      get
      {
         return _volume;
      }
   }

   public float Panning
   {
      get
      {
         return _panning;
      }
   }

   public bool Muted
   {
      get
      {
         return _muted;
      }
   }


   public bool IsSFX {
      get
      {
         return _loadFromSFX;
      }
   }
   #endregion
   

   #region Operators
   public static bool operator ==(PresetAmbience s1, PresetAmbience s2)
   {
      if ((object)s1 == null) {
         return ((object)s2 == null);
      }
      if ((object)s2 == null) {
         return false;
      }
      
      return s1._ambience == s2._ambience && s1._pack == s2._pack && s1._volume == s2.Volume && s1._timing == s2._timing;
   }

   public static bool operator !=(PresetAmbience s1, PresetAmbience s2)
   {
      return !(s1 == s2);
   }

   public override bool Equals(object obj)
   {
      if (obj == null || obj.GetType() != this.GetType()) {
         return false;
      }
      return this == (PresetAmbience)obj;
   }

   /// <summary>
   /// Hashes the same four fields equality compares, so equal presets hash alike; a null string
   /// adds 0, and unchecked lets the multiply-add wrap on overflow instead of throwing.
   /// </summary>
   public override int GetHashCode()
   {
      unchecked {
         int hash = 17;
         hash = hash * 31 + (_ambience == null ? 0 : _ambience.GetHashCode());
         hash = hash * 31 + (_pack == null ? 0 : _pack.GetHashCode());
         // Maps -0 to 0, so the two, which compare equal, give the same hash.
         hash = hash * 31 + (_volume == 0f ? 0f : _volume).GetHashCode();
         hash = hash * 31 + _timing;
         return hash;
      }
   }
   #endregion
}
