/*
 * Hashtable types that add index-based access, delimited-text and JSON output, and per-key
 * metadata. DSHashtable builds its key list into t_keys the first time an index is asked for. The
 * indexer setter, Add, Remove, Clear and SetByKey all clear that cache, and GetKeyList drops it as
 * well. So a key's index holds only until the next such call, and the order is whatever the
 * Hashtable enumerates. FromString and ToString(sp, sp1) convert between a table and key/value
 * text. The typed subclasses fix the value type of DSHashtable<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GALRALIX.Lib.Utils
{
	/// <summary>
	/// Hashtable that caches its key order in t_keys so index-based access stays stable until a key
	/// is set, added or removed.
	/// </summary>
	public class DSHashtable : Hashtable, IDSHashtable,IDSJson
	{
		protected IList t_keys;
		public DSHashtable()
		{

		}

		/// <summary>
		/// Only the first character of sp and of sp1 is used. Each piece splits at its first sp1,
		/// so values may themselves contain sp1. Pieces without sp1 or with an empty key are
		/// skipped, and a later duplicate key overwrites an earlier one. Only for "&amp;" and "="
		/// are values run through DSConvert.QStrDecode. Example: "a=1&amp;b=x=y" stores a and b
		/// with decoded "1" and "x=y". A null string gives null and an empty string gives an empty
		/// table.
		/// </summary>
		public static DSHashtable FromString(String s,String sp,String sp1)
		{
			if (s == null) {
				return null;
			}
			var ht = new DSHashtable ();
			if (s == "") {
				return ht;
			}
			var kvarr = s.Split ( sp [0]);
			for (int a = 0; a < kvarr.Length; a++) {
				if (kvarr [a] == null || kvarr [a] == "") {
					continue;
				}
				var va = kvarr [a].Split (new char[] { sp1 [0] }, 2);
				if (va.Length > 1 && va[0] != null && va[0] != "") {
					if (sp == "&" && sp1 == "=") {
						ht [va [0]] = DSConvert.QStrDecode (va [1]);
					} else {
						ht [va [0]] = va [1];
					}
				}
			}
			return ht;
		}

		#region Implementation of IDSHashtable


		public override object this[Object key] {
			get {
				return base [key];
			} 
			set {
				t_keys = null;
				base [key] = value;
			}
		}

		public override void Add(Object key, Object value)
		{
			t_keys = null;
			base.Add (key, value);
		}

		public override void Remove(Object key)
		{
			t_keys = null;
			base.Remove (key);
		}

		public override void Clear()
		{
			t_keys = null;
			base.Clear ();
		}


		public virtual object GetByKey(Object key)
		{
			return this [key];
		}

		public virtual void SetByKey(Object key, Object v)
		{
			t_keys = null;
			this[key] = v;
		}

		public virtual Object GetByIndex(int index)
		{
			var k = GetKey (index);
			return GetByKey (k);
		}

		public virtual void SetByIndex(int index, Object v)
		{
			var k = GetKey (index);
			SetByKey (k, v);
		}


		/// <summary>
		/// Writes through the target's indexer, so keys already in ht are overwritten and its other
		/// keys are kept.
		/// </summary>
		public void CopyTo(IDSHashtable ht)
		{
			
			var keys = this.GetKeyList ();
			for (int a = 0; a < keys.Count; a++) {
				ht [keys [a]] = this [keys [a]];
			}
		}

		public DSHashtable CloneObj()
		{
			var ht = new DSHashtable ();
			this.CopyTo (ht);
			return ht;
		}


		/// <summary>
		/// Builds a fresh copy on each call and drops the t_keys cache, so the next GetKey rebuilds
		/// it.
		/// </summary>
		public IList GetKeyList()
		{
			t_keys = null;
			var r = this.Keys;
			if (r == null) {
				return new DSArrayList<object> ();
			}
			return new DSArrayList<object> (r);
		}

		public IList GetValueList()
		{
			if (this.Values == null) {
				return new DSArrayList<object> ();
			}
			return new DSArrayList<object> (this.Values);
		}

		/// <summary>
		/// Builds and caches the key list on first use so repeated index lookups reuse it; a
		/// negative or too-large index gives null.
		/// </summary>
		public object GetKey(int index)
		{
			if (t_keys == null) {
				t_keys = this.GetKeyList ();
			}
			if (t_keys == null || index < 0 || index >= t_keys.Count) {
				return null;
			}
			return t_keys[index];
		}

		public object GetValue(int index)
		{
			var k = this.GetKey (index);
			return this.GetByKey (k);
		}

		#endregion

		/// <summary>
		/// Pairs as "key" + sp1 + "value", joined by sp, in key order; FromString reads it back.
		/// </summary>
		public string ToString(string sp, string sp1)
		{
			var sb = new System.Text.StringBuilder();
			var keys = GetKeyList();
			for (int a = 0; a < keys.Count; a++)
			{
				if (a > 0) sb.Append(sp);
				sb.Append(keys[a]).Append(sp1).Append(this[keys[a]]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Same as writing through the indexer.
		/// </summary>
		public virtual void Set(object key, object value)
		{
			this[key] = value;
		}

		/// <summary>
		/// sort_type 0 keeps the table's own key order, 1 sorts by key text and 2 by value text
		/// (both ordinal, so "10" comes before "9").
		/// </summary>
		public IList GetSortedKeyList(int sort_type = 0)
		{
			IList keys = GetKeyList();
			if (sort_type != 1 && sort_type != 2)
			{
				return keys;
			}
			// Keys or values become text by concatenation, so a null sorts as an empty string,
			// ahead of any non-empty text.
			var sorted = keys.Cast<object>().OrderBy(k => sort_type == 1 ? (k + "") : (this[k] + ""), StringComparer.Ordinal).ToList();
			return new DSArrayList<object>(sorted);
		}

		/// <summary>
		/// False marks a table of request values that the server is not to keep.
		/// </summary>
		public bool SaveInDB { get; protected set; } = true;

		public void SetSaveInDB(bool save)
		{
			SaveInDB = save;
		}

		public IEnumerable<DictionaryEntry> WithKey()
		{
			return this.Cast<DictionaryEntry> ();
		}

		/// <summary>
		/// Pairs are applied from the last to the first. Trailing pairs with null keys are ignored,
		/// but once a non-null key is met, every earlier pair is written too. With a repeated key
		/// the earlier argument wins, since it is written last: Create("a",1,"a",2) stores a=1.
		/// </summary>
		public static DSHashtable Create(
			String k0=null,Object o0 =null,String k1=null,Object o1=null
			,String k2=null,Object o2=null,String k3=null,Object o3=null
			,String k4=null,Object o4=null,String k5=null,Object o5=null
			,String k6=null,Object o6 =null,String k7=null,Object o7=null
			,String k8=null,Object o8=null,String k9=null,Object o9=null
			,String k10=null,Object o10=null,String k11=null,Object o11=null
			,String k12=null,Object o12=null,String k13=null,Object o13=null
			,String k14=null,Object o14=null,String k15=null,Object o15=null
			,String k16=null,Object o16 =null,String k17=null,Object o17=null
			,String k18=null,Object o18=null,String k19=null,Object o19=null
			)
		{
			DSHashtable r = new DSHashtable ();
			Int64 i = 0;
			if (i>0 || k19 != null)
			{
				r [k19] = o19;
				i++;
			}
			if (i>0 || k18 != null)
			{
				r [k18] = o18;
				i++;
			}
			if (i>0 || k17 != null)
			{
				r [k17] = o17;
				i++;
			}
			if (i>0 || k16 != null)
			{
				r [k16] = o16;
				i++;
			}
			if (i>0 || k15 != null)
			{
				r [k15] = o15;
				i++;
			}
			if (i>0 || k14 != null)
			{
				r [k14] = o14;
				i++;
			}
			if (i>0 || k13 != null)
			{
				r [k13] = o13;
				i++;
			}
			if (i>0 || k12 != null)
			{
				r [k12] = o12;
				i++;
			}
			if (i>0 || k11 != null)
			{
				r [k11] = o11;
				i++;
			}
			if (i>0 || k10 != null)
			{
				r [k10] = o10;
				i++;
			}
			if (i>0 || k9 != null)
			{
				r [k9] = o9;
				i++;
			}
			if (i>0 || k8 != null)
			{
				r [k8] = o8;
				i++;
			}
			if (i>0 || k7 != null)
			{
				r [k7] = o7;
				i++;
			}
			if (i>0 || k6 != null)
			{
				r [k6] = o6;
				i++;
			}
			if (i>0 || k5 != null)
			{
				r [k5] = o5;
				i++;
			}
			if (i>0 || k4 != null)
			{
				r [k4] = o4;
				i++;
			}
			if (i>0 || k3 != null)
			{
				r [k3] = o3;
				i++;
			}
			if (i>0 || k2 != null)
			{
				r [k2] = o2;
				i++;
			}
			if (i>0 || k1 != null)
			{
				r [k1] = o1;
				i++;
			}
			if (i>0 || k0 != null)
			{
				r [k0] = o0;
				i++;
			}
			return r;
		}






		#region Implementation of IDSJson

		/// <summary>
		/// Keys are written as JSON-encoded strings, with a null key written as "". Values go
		/// through DSJson.ToJsonString, in GetKeyList order.
		/// </summary>
		public string ToJson()
		{
			var sb = new DSStringBuilder ();
			sb.Append ("{");
			var keys = this.GetKeyList ();
			for (int a = 0; a < keys.Count; a++)
			{
				var k = "\"" + DSJson.JsonEncode ( (keys [a] == null ? "":keys[a].ToString() )) + "\":" + DSJson.ToJsonString (this [keys [a]]);
				if (a != 0)
				{
					sb.Append (",");

				}
				sb.Append (k);
			}
			sb.Append ("}");
			return sb.ToString ();
		}
		#endregion
	}

	public class DSHashtableWithMetadata : DSHashtable
	{
		/// <summary>
		/// Created on the first non-null SetMetadata. It is one flat table with entries keyed as
		/// key + "." + meta_key.
		/// </summary>
		protected DSHashtable Metadata;
		public virtual Object GetMetadata(String key, String meta_key)
		{
			if (Metadata == null) {
				return null;
			}
			return Metadata [key + "." + meta_key];
		}

		public virtual void SetMetadata(string key, string meta_key, object meta_data)
		{
			// Storing null before any metadata exists is a no-op, so no table is created just to
			// hold nothing.
			if (Metadata == null && meta_data == null) {
				return;
			}
			if (Metadata == null) {
				Metadata = new DSHashtable ();
			}
			Metadata [key + "." + meta_key] = meta_data;
		}

		public virtual void ClearAllMetadata()
		{
			Metadata = null;
		}

		/// <summary>
		/// Metadata is dropped along with the entries so that a cleared table carries none of the
		/// old per-key data.
		/// </summary>
		public override void Clear()
		{
			ClearAllMetadata ();
			base.Clear ();
		}
	}


	public class DSHashtableInt : DSHashtable<int>
	{

		public override int this[Object key]
		{
			get { var t=base[key];
					if (base[key]==null) {
						return 0;
					}
				    return base [key];
			} 
			set { base [key] = value;}
		}
	}


	public class DSHashtableDouble : DSHashtable<Double>
	{
		#region Overrides of DSHashtable<double>

		public override double this[Object key]
		{
			get { var t=base[key];
				if (base[key]==null) {
					return 0;
				}
				return (double)base [key];
			} 
			set { base [key] = value;}
		}

		#endregion
	}

	public class DSHashtableLong : DSHashtable<Int64>
	{
		#region Overrides of DSHashtable<long>

		public override Int64 this[Object key]
		{
			get { var t=base[key];
				if (base[key]==null) {
					return 0;
				}
				return base [key];
			} 
			set { base [key] = value;}
		}

		#endregion
	}



	public class DSHashtableString: DSHashtable<String>
	{

	}

	public class DSHashtableDateTime: DSHashtable<DSDateTime>
	{

	}

	public class DSHashtableArrayList : DSHashtable<DSArrayList>
	{

	}

	public class DSHashtableWithIndex : DSHashtable<DSValueWithIndex>
	{}
}
