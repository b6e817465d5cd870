/*
 * Names one sound effect in a preset by pack and name, with a creator. Equality and the hash use
 * only pack and name, so SetCreator can change the creator without changing either.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class PresetSFX
{
   private string _pack;
   private string _creator;
   private string _name;

   #region Init
   public PresetSFX(string pack, string name, string creator)
   {
      _pack = pack;
      _name = name;
      _creator = creator;
   }

   /// <summary>
   /// Copies all three fields into a new object.
   /// </summary>
   public PresetSFX(PresetSFX preset)
   {
      _pack = preset._pack;
      _name = preset._name;
      _creator = preset._creator;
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

   public string Name
   {
      get
      {
         return _name;
      }
   }

   public string Creator
   {
      get
      {
         return _creator;
      }
   }
   #endregion

   #region SetProperties
   public void SetCreator(string creator) {
      _creator = creator;
   }
   #endregion

   #region Operators
   public static bool operator ==(PresetSFX s1, PresetSFX s2)
   {
      if ((object)s1 == null) {
         return ((object)s2 == null);
      }
      if ((object)s2 == null) {
         return false;
      }
      return s1._name == s2._name && s1._pack == s2._pack;
   }

   public static bool operator !=(PresetSFX s1, PresetSFX s2)
   {
      return !(s1 == s2);
   }

   public override bool Equals(object obj)
   {
      if (obj == null || obj.GetType() != this.GetType()) {
         return false;
      }
      return this == (PresetSFX)obj;
   }

   public override int GetHashCode()
   {
      // Combines the name and pack hashes, treating null as 0; multiplying the name hash by 397
      // before the XOR keeps a swapped name and pack from cancelling to the same value.
      return ((_name != null ? _name.GetHashCode() : 0) * 397) ^ (_pack != null ? _pack.GetHashCode() : 0);
   }

   /// <summary>
   /// Runs after deserialization by a formatter that honours OnDeserialized; its body is empty.
   /// </summary>
   [OnDeserialized]
   public void Test(StreamingContext context) {
      
   }
   #endregion
}
