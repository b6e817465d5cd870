/*
 * Keeps a list of values, each paired with an integer order, and keeps those orders a gapless run
 * from 0 to Count-1 as entries are added, inserted, moved and removed. The backing list stays in
 * insertion order, and the order numbers alone carry the sequence, so Ordered and ReverseOrdered
 * sort a fresh copy on each read. Lookups scan linearly and return the first match by value or by
 * order. Each change to an entry's order goes through KVPEntry, which passes the new order on to
 * any DrasavoTilePresetBase value.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

[System.Serializable]
public class KVPOrderedList<T>
{
   #region Properties & Values
   [Serializable]
   public class KVPEntry<T1>
   {
      private int _order;
      private T1 _value;

      /// <summary>
      /// When the value is a DrasavoTilePresetBase, its sort order is kept equal to this entry's
      /// order. That holds here and in every setter below.
      /// </summary>
      public KVPEntry(int order, T1 value) { 
         _order = order;
         _value = value;
         if (_value is DrasavoTilePresetBase) {
            (_value as DrasavoTilePresetBase).SetSortOrder(_order);
         }
      }

      public int Order
      {
         get { return _order; }
      }

      public T1 Value {
         get{
            return _value;
         }
      }

      public void SetOrder(int order) {
         _order = order;
         if (_value is DrasavoTilePresetBase) {
            (_value as DrasavoTilePresetBase).SetSortOrder(_order);
         }
      }

      /// <summary>
      /// Shifts the order by val instead of setting it; AddEntryAtPosition calls it with 1 to open
      /// a gap.
      /// </summary>
      public void SetOrderRelative(int val) {
         _order += val;
         if (_value is DrasavoTilePresetBase)
         {
            (_value as DrasavoTilePresetBase).SetSortOrder(_order);
         }
      }

      public void SetValue(T1 value) {
         _value = value;
         if (_value is DrasavoTilePresetBase) {
            (_value as DrasavoTilePresetBase).SetSortOrder(_order);
         }
      }

      #region Operators
      /// <summary>
      /// Casting to object keeps the null tests from calling this operator again; two nulls are
      /// equal, and one null against a non-null is not.
      /// </summary>
      public static bool operator ==(KVPEntry<T1> s1, KVPEntry<T1> s2) {

         if ((object)s1 == null) {
            return ((object)s2 == null);
         }
         if ((object)s2 == null) {
            return false;
         }
         return s1._order == s2._order && Equals(s1.Value, s2.Value);
      }

      public static bool operator !=(KVPEntry<T1> s1, KVPEntry<T1> s2) {
         return !(s1 == s2);
      }
      public override bool Equals(object obj) {
         if (obj == null || obj.GetType() != this.GetType()) {
            return false;
         }
         return this == (KVPEntry<T1>)obj;
      }
      public override int GetHashCode() {
         return (_order.ToString() + _value.ToString()).GetHashCode();
      }
      #endregion
   }
   /// <summary>
   /// Kept in insertion order, so after inserts, moves or removes an index into this list no longer
   /// matches the entry's order.
   /// </summary>
   private List<KVPEntry<T>> _entries;
   #endregion 
   #region Init
   public KVPOrderedList()
   {
      _entries = new List<KVPEntry<T>>();
   }
   #endregion
   #region Get
   /// <summary>
   /// Returns the first entry whose order equals the argument, or null if no entry has it.
   /// </summary>
   public KVPEntry<T> GetKVPForOrder(int order) {
      foreach (var entry in _entries) {
         if (entry.Order == order) {
            return entry;
         }
      }
      return null;
   }

   public KVPEntry<T> GetKVPForEntry(T entry)
   {
      foreach (var entryObj in _entries)
      {
         if (Equals(entryObj.Value, entry))
         {
            return entryObj;
         }
      }
      return null;
   }

   /// <summary>
   /// Returns -1 when no entry holds an equal value; RemoveEntry checks for that value to stop
   /// early.
   /// </summary>
   public int GetOrderForEntry(T entry)
   {
      foreach (var entryObj in _entries)
      {
         if (Equals(entryObj.Value, entry))
         {
            return entryObj.Order;
         }
      }
      return -1;
   }

   public List<T> AllMatchingEntries(T entry)
   {
      List<T> temp = new List<T>();
      foreach (var entryObj in _entries)
      {
         if (entryObj.Value.Equals(entry))
         {
            temp.Add(entryObj.Value);
         }
      }
      return temp;
   }

   /// <summary>
   /// Looks up by order and returns that entry's value, or default(T) (null for reference types)
   /// when no entry has that order; RemoveNullEntries depends on this.
   /// </summary>
   public T GetEntryForValue(int order)
   {
      foreach (var entryObj in _entries)
      {
         if (entryObj.Order == order)
         {
            return entryObj.Value;
         }
      }
      return default(T);
   }

   /// <summary>
   /// Sorts ascending by order into a new list on every read; the entry objects are shared, so
   /// changing one through the result changes it here too.
   /// </summary>
   public List<KVPEntry<T>> Ordered {
      get {
         return _entries.OrderBy(x => x.Order).ToList();
      }
   }

   public List<KVPEntry<T>> ReverseOrdered {
      get {
         return _entries.OrderByDescending(x => x.Order).ToList();
      }
   }

   public int Count
   {
      get
      {
         return _entries.Count;
      }
   }

   /// <summary>
   /// Counts entries whose value is not null; for a value type T every entry counts.
   /// </summary>
   public int NonNullCount {
      get {
         int count = 0;
         foreach (var entry in _entries) {
            if (entry.Value != null) {
               count++;
            }
         }
         return count;
      }
   }

   public bool Contains(T value) {
      foreach (var entry in _entries) {
         if (entry.Value != null) {
            if (entry.Value.Equals(value)) {
               return true;
            }
         }
      }
      return false;
   }
   

   /// <summary>
   /// Orders come back in backing-list order, not sorted.
   /// </summary>
   public List<int> AllEntryOrders {
      get {
         var temp = new List<int>();
         foreach (var entryObj in _entries) {
            temp.Add(entryObj.Order);
         }
         return temp;
      }
   }

   public List<T> AllValues
   {
      get
      {
         var temp = new List<T>();
         foreach (var entryObj in _entries)
         {
            temp.Add(entryObj.Value);
         }
         return temp;
      }
   }
   #endregion
   #region Values
   /// <summary>
   /// The new entry takes order Count, the next free number while orders run 0..Count-1; with three
   /// entries it gets 3, and 3 is returned.
   /// </summary>
   public int AddEntry(T entry)
   {
      int position = _entries.Count;
      _entries.Add(new KVPEntry<T>(_entries.Count, entry));
      return position;
   }

   /// <summary>
   /// Positions past the end are clamped to Count, every entry at or after the position moves up
   /// one, then the new entry takes the freed number: with A0 B1 C2, inserting at 1 gives B2, C3
   /// and the new entry 1.
   /// </summary>
   public int AddEntryAtPosition(T entry, int position)
   {
      if (position > _entries.Count) {
         position = _entries.Count;
      }


      // The shift runs before the new entry is added, so the new entry keeps the requested order.
      for (int i = _entries.Count, x = 0; x < i; x++) {
         KVPEntry<T> tempEntry = _entries[x];
         
         if (tempEntry.Order >= position) {
            tempEntry.SetOrderRelative(1);
         }
      }
      _entries.Add(new KVPEntry<T>(position, entry));
      return position; 

      
   }

   /// <summary>
   /// Removes the first entry with an equal value, then moves every higher order down one so the
   /// run stays gapless: removing B from A0 B1 C2 leaves A0 C1. Nothing changes if the value is
   /// absent.
   /// </summary>
   public void RemoveEntry(T entry)
   {
      int entryPos = GetOrderForEntry(entry);
      if (entryPos == -1) {
         return;
      }
      
      _entries.Remove(GetKVPForEntry(entry));

      foreach (var entryObj in _entries)
      {
         if (entryObj.Order > entryPos)
         {
            entryObj.SetOrder(entryObj.Order - 1); 
         }
      }
   }

   /// <summary>
   /// Same gap-closing removal as RemoveEntry, chosen by order; orders outside 0..Count-1 are
   /// ignored, and every call writes a log line first.
   /// </summary>
   public void RemoveEntryFromPosition(int order) {
      Debug.Log("Removing entry: " + order);
      if (order < 0 || order >= Count) {
         return;
      }
      int entryPos = order;
      _entries.Remove(GetKVPForOrder(order));

      foreach (var entryObj in _entries) {
         if (entryObj.Order > entryPos) {
            entryObj.SetOrder(entryObj.Order - 1);
         }
      }
   }

   /// <summary>
   /// Moving earlier, entries from the target up to just below the old order go up one; moving
   /// later, entries just above the old order up to the target go down one. With A0 B1 C2 D3,
   /// moving D to 1 gives B2 C3 D1. Returns -1 if the value is absent or already at that order,
   /// else the requested order.
   /// </summary>
   public int SetNewOrder(T entry, int order)
   {
      var entryObj = GetKVPForEntry(entry);
      if (entryObj == null)
      {
         return -1;
      }
      // True when the entry moves toward lower orders.
      var directionToTravel = (order < entryObj.Order);

      if (entryObj.Order == order) {
         return -1;
      }

      foreach (var entryOBJT in _entries) {
         if (directionToTravel) {
            if (order <= entryOBJT.Order && entryObj.Order > entryOBJT.Order) {
               entryOBJT.SetOrder(entryOBJT.Order + 1);
            }
         } else {
            if (order >= entryOBJT.Order && entryObj.Order < entryOBJT.Order) {
               entryOBJT.SetOrder(entryOBJT.Order - 1);
            }
         }
      }
      // The final order is clamped to 0..Count-1 before it is stored.
      entryObj.SetOrder(Mathf.Clamp(order, 0, _entries.Count-1));
      
      return order;
   }

   /// <summary>
   /// Exchanges only the orders of the first entries holding each value; no other entry is
   /// renumbered.
   /// </summary>
   public void Swap(T entry1, T entry2) {
      var A = GetKVPForEntry(entry1);
      var B = GetKVPForEntry(entry2);

      int oldA = A.Order;
      int oldB = B.Order;
      A.SetOrder(oldB);
      B.SetOrder(oldA);

   }

   /// <summary>
   /// Collects the orders whose value is null, then removes them from the highest down: each
   /// removal renumbers only the orders above it, so the lower numbers still queued stay correct.
   /// With nulls at 1 and 3, removing 3 first leaves 1 valid.
   /// </summary>
   public void RemoveNullEntries() {
      List<int> removeArray = new List<int>();
      for (int i = 0; i < _entries.Count; i++) {
         if (GetEntryForValue(i) == null) {
            removeArray.Add(i);
         }
      }
      for (int i = removeArray.Count - 1; i >= 0; i--) {
         RemoveEntryFromPosition(removeArray[i]);
      }
   }
   #endregion
}
