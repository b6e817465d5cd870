/*
 * Identifies a tile preset by pack, name and tile type, plus a creator that can be reassigned.
 * Equality and the hash use the three identity fields, so changing the creator never alters them.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PresetTile
{
   private string _name;
   private string _pack;
   private string _creator;
   private DrasavoTile.TileType _tileType;

   #region Init
   public PresetTile(string pack, string name, string creator, DrasavoTile.TileType tileType)
   {
      _pack = pack;
      _name = name;
      _creator = creator;
      _tileType = tileType;
   }
   #endregion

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
      get { return _creator; }
   }

   public void SetCreator(string value)
   {
      _creator = value;
   }

   public DrasavoTile.TileType TileType
   {
      get
      {
         return _tileType;
      }
   }
   #endregion

   #region Operators
   public static bool operator ==(PresetTile v1, PresetTile v2)
   {
      if ((object)v1 == null) {
         return ((object)v2 == null);
      }
      if ((object)v2 == null) {
         return false;
      }
      return (v1._name == v2._name && v1._pack == v2._pack && v1._tileType == v2._tileType);
   }
   public static bool operator !=(PresetTile v1, PresetTile v2)
   {
      return !(v1 == v2);
   }
   public override bool Equals(object obj)
   {
      if (obj == null || obj.GetType() != this.GetType()) {
         return false;
      }
      return this == (PresetTile)obj;
   }
   /// <summary>
   /// Hashes pack, name and the enum member's name joined into one string, the same fields equality
   /// compares; pack "ab" with name "c" hashes like pack "a" with name "bc", but equality still
   /// tells them apart.
   /// </summary>
   public override int GetHashCode()
   {

      return (_pack + _name + Enum.GetName(typeof(DrasavoTile.TileType), _tileType)).GetHashCode();
   }

   /// <summary>
   /// Gives "name, creator - pack"; the tile type is left out.
   /// </summary>
   public override string ToString()
   {
      return $"{_name}, {_creator} - {_pack}";
   }
   #endregion
}
