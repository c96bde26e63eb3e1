/*
 * A list whose entries are either plain values or DSValueWithKey<T> wrappers carrying a string
 * key. The int indexer unwraps entries, and the string indexer finds the first entry with a
 * matching key by linear search. Keyed Add and Insert, RemoveByKey, GetKeyList and GetHashtable
 * work on the wrappers. Paths such as ICollection<T>.Add and Insert(index, value) store values
 * unwrapped. Remove, IndexOf and Contains match both stored objects and the values held inside
 * wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GALRALIX.Lib.Utils
{
	public class DSListWithKey<T>: DSArrayList,IList<T>
	{
		public virtual T this[int index] 
		{
			get
			{ 
				// A wrapped entry yields its Value; null or an entry of another type yields
				// DSConvert.GetEmpty<T>().
				var v = base [index];
				if (v == null) {
					return DSConvert.GetEmpty<T>();
				}
				else if (v is DSValueWithKey<T>) {
					return ((DSValueWithKey<T>)v).Value;
				}
				else if (v is T) {
					return (T)v;
				}
				else {
					return DSConvert.GetEmpty<T> ();
				}
			} 
			set
			{ 
				var t = base [index];
				// A wrapper keeps its key and only its Value changes; any other entry is replaced
				// outright.
				if (t is DSValueWithKey<T>) {
					((DSValueWithKey<T>)t).Value = value;
					return;
				}
				base [index] = value;
			}
		}
		public virtual T this[string key]
		{
			get
			{ 
				var i = GetKeyIndex (key);
				if (i >= 0) {
					return this [i];
				}
				return DSConvert.GetEmpty<T> ();
			} 
			set
			{ 
				var i = GetKeyIndex (key);
				if (i >= 0) {
					var t = base [i];
					if (t != null && t is DSValueWithKey<T>) {
						((DSValueWithKey<T>)t).Value = value;
						return;
					}
				} else {
					// An unknown key appends a new wrapper at the end of the list.
					base.Add (new DSValueWithKey<T> (value, key));
				}
			}
		}

		public int GetKeyIndex(string key)
		{
			for (int a = 0; a < Count; a++) {
				var v = base [a];
				// Keys are compared as strings via DSConvert.GetString and the first match wins;
				// unwrapped entries never match.
				if (v is DSValueWithKey<T> && DSConvert.GetString (((DSValueWithKey<T>)v).Key) == key) {
					return a;
				}
			}
			return -1;
		}

		public string GetIndexKey(int index)
		{
			var v = base [index];
			if (v != null && v is DSValueWithKey<T>) {
				return DSConvert.GetString (((DSValueWithKey<T>)v).Key);

			}
			return null;
		}


		public void Add(T value,string key)
		{
			base.Add (new DSValueWithKey<T> (value, key));
		}

		public void Insert(int index,T value,string key)
		{
			base.Insert (index, new DSValueWithKey<T> (value, key));
		}



		public void RemoveByKey(string key)
		{
			var i = GetKeyIndex (key);
			if (i >= 0) {
				base.RemoveAt (i);
			}
		}

		public override void Remove (object item)
		{
			// base.Remove takes out the first entry equal to item. The loop then removes every
			// remaining entry that is item, or wraps it, by reference. It steps a back so the
			// entry shifted into the freed slot is checked too.
			base.Remove (item);
			for (int a = 0; a < Count; a++) {
				var v = base [a];
				if (v == item || (v is DSValueWithKey<T>&& (object)((DSValueWithKey<T>)v).Value == item) ) {
					base.RemoveAt (a);
					a--;
				}
			}
		}

		public override int IndexOf (object item)
		{
			var r= base.IndexOf (item);
			if (r >= 0) {
				return r;
			}
			for (int a = 0; a < Count; a++) {
				var v = base [a];
				if (v == item || (v is DSValueWithKey<T>&& (object)((DSValueWithKey<T>)v).Value == item) ) {
					return a;
				}
			}
			return -1;
		}


		/// <summary>
		/// A bubble sort of Count passes that swaps whole entries, so keys stay with their values.
		/// A value sort returns without change unless T implements IComparable. Ascending moves
		/// nulls to the front and descending moves them to the back. Example: keys ["b",null,"a"]
		/// ascending become [null,"a","b"].
		/// </summary>
		public virtual void Sort(bool is_sort_desc = false,bool sort_by_key = false)
		{
			if (!sort_by_key)
			{
				if (!typeof (IComparable).IsAssignableFrom (typeof (T)))
				{
					return;
				}
			}
			var count = Count;

			for (int k = 0; k < count; k++) {
				for (int j = 1; j < count; j++) {
					if (sort_by_key)
					{
						var k0 = GetIndexKey (j - 1);
						var k1 = GetIndexKey (j);
						if (k0 != k1 && (
							(!is_sort_desc && k0 != null && (k1 == null || k0.CompareTo (k1) > 0))
							||
							(is_sort_desc && k1 != null && (k0 == null || k1.CompareTo (k0) > 0))
						))
						{
							var v1 = base [j - 1];
							var v2 = base [j];
							base [j - 1] = v2;
							base [j] = v1;
							continue;
						}
					}
					else{
						
						var v0 = (IComparable)this [j];
						var v1 = ((IComparable)this [j - 1]);
						if (v0 == v1) {
							continue;
						}
					
						if(
							(is_sort_desc &&  v0 != null && (v1 == null || v0.CompareTo (v1) > 0 ))
							||
							(!is_sort_desc && v1 != null && (v0 == null || v1.CompareTo (v0) > 0 ))
						) {
							var v2 = base [j - 1];
							var v3 = base [j];
							base [j - 1] = v3;
							base [j] = v2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns distinct keys in list order, with one null standing for all unwrapped entries;
		/// an empty list gives null rather than an empty list.
		/// </summary>
		public virtual IList<string> GetKeyList()
		{
			
			if (this.Count <= 0) {
				return null;
			}

			var r = new DSArrayList<string> ();


			for (int a = 0; a < Count; a++) {
				var v = GetIndexKey (a);
				if (r.IndexOf(v) < 0) {
					r.Add (v);
				}
			}
			return r;
		}

		public virtual IList<T> GetValueList()
		{
			if (this.Count <= 0) {
				return null;
			}

			var r = new DSArrayList<T> ();


			for (int a = 0; a < Count; a++) {
				var v = this [a];
				r.Add (v);
			}
			return r;
		}

		/// <summary>
		/// Gives null when the list is empty; a repeated key keeps the value of its last entry.
		/// </summary>
		public virtual DSHashtable<T> GetHashtable()
		{
			if (this.Count <= 0) {
				return null;
			}
			var r = new DSHashtable<T> ();
			for (int a = 0; a < Count; a++) {
				var v = GetIndexKey (a);
				r [v] = this [a];
			}
			return r;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			for (int a = 0; a < Count; a++) {
				array [arrayIndex + a] = this [a];
			}
		}


		/// <summary>
		/// Count is read once at the start, so items added during enumeration are not yielded.
		/// </summary>
		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			var count = Count;
			for (int i = 0; i < count; i++)
			{
				yield return this[i];
			}

		}

		public bool Contains(T item)
		{
			if (base.Contains (item)) {
				return true;
			}
			for (int a = 0; a < Count; a++) {
				var v = base [a];
				if (v == (object)item || (v is DSValueWithKey<T>&& (object)((DSValueWithKey<T>)v).Value == (object)item) ) {
					return true;
				}
			}
			return false;
		}


		public int IndexOf(T value)
		{
			return IndexOf ((object)value);
		}

		void ICollection<T>.Add(T item)
		{
			base.Add (item);
		}

		bool ICollection<T>.Remove(T item)
		{
			base.Remove (item);
			for (int a = 0; a < Count; a++) {
				var v = base [a];
				if (v == (object)item || (v is DSValueWithKey<T>&& (object)((DSValueWithKey<T>)v).Value == (object)item) ) {
					base.RemoveAt (a);
					a--;
				}
			}
			return true;
		}

		public void Insert(int index, T value)
		{
			base.Insert (index, value);
		}
	}
}
