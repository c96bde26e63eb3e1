/*
 * ArrayList-based list types with JSON output and a variant that carries metadata. DSArrayList
 * adds a Create helper, size and reverse helpers and ToJson. DSArrayListWithMetadata keeps a
 * second list, parallel to its items, holding one DSHashtable or null per item. Its Add, Insert,
 * RemoveAt, Remove and Clear keep the two lists in step. The remaining classes fix the element
 * type of DSArrayList<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GALRALIX.Lib.Utils
{
	public class DSArrayList : ArrayList,IDSArrayList,IDSJson
	{

		
		#region Constructors and Destructors

		public DSArrayList(int c): base(c)
		{}

		public DSArrayList () : base ()
		{
		}

		public DSArrayList (ICollection c) : base (c)
		{
		}

		#endregion


		/// <summary>
		/// Pairs each item with its position, counting from 0, through LINQ's indexed Select.
		/// </summary>
		public IEnumerable<DSValueWithIndex<Object>> WithIndex()
		{
			return this.Cast<Object> ().Select ((value, index) => new DSValueWithIndex<Object> (value, index));
		}

		/// <summary>
		/// Arguments are scanned from o19 down and each is inserted at the front, so list order
		/// matches argument order. Trailing nulls are dropped, but nulls before the last non-null
		/// argument are kept. Create(1,null,3) gives [1,null,3] and Create(1,null) gives [1].
		/// </summary>
		public static DSArrayList Create(
			Object o0 =null,
			Object o1=null
			,Object o2 =null,
			Object o3=null
			,Object o4 =null,
			Object o5=null
			,Object o6 =null,
			Object o7=null,
			Object o8 =null,
			Object o9=null,
			Object o10 =null,
			Object o11=null,
			Object o12 =null,
			Object o13=null,
			Object o14 =null,
			Object o15=null,
			Object o16 =null,
			Object o17=null,
			Object o18 =null,
			Object o19=null
			)
		{
			DSArrayList r = new DSArrayList ();
			Int64 i = 0;
			if (i>0 || o19 != null)
			{
				r.Insert (0,o19);
				i++;
			}
			if (i>0 || o18 != null)
			{
				r.Insert (0,o18);
				i++;
			}
			if (i>0 || o17 != null)
			{
				r.Insert (0,o17);
				i++;
			}
			if (i>0 || o16 != null)
			{
				r.Insert (0,o16);
				i++;
			}
			if (i>0 || o15 != null)
			{
				r.Insert (0,o15);
				i++;
			}
			if (i>0 || o14 != null)
			{
				r.Insert (0,o14);
				i++;
			}
			if (i>0 || o13 != null)
			{
				r.Insert (0,o13);
				i++;
			}
			if (i>0 || o12 != null)
			{
				r.Insert (0,o12);
				i++;
			}
			if (i>0 || o11 != null)
			{
				r.Insert (0,o11);
				i++;
			}
			if (i>0 || o10 != null)
			{
				r.Insert (0,o10);
				i++;
			}
			if (i>0 || o9 != null)
			{
				r.Insert (0,o9);
				i++;
			}
			if (i>0 || o8 != null)
			{
				r.Insert (0,o8);
				i++;
			}
			if (i>0 || o7 != null)
			{
				r.Insert (0,o7);
				i++;
			}
			if (i>0 || o6 != null)
			{
				r.Insert (0,o6);
				i++;
			}
			if (i>0 || o5 != null)
			{
				r.Insert (0,o5);
				i++;
			}
			if (i>0 || o4 != null)
			{
				r.Insert (0,o4);
				i++;
			}
			if (i>0 || o3 != null)
			{
				r.Insert (0,o3);
				i++;
			}
			if (i>0 || o2 != null)
			{
				r.Insert (0,o2);
				i++;
			}
			if (i>0 || o1 != null)
			{
				r.Insert (0,o1);
				i++;
			}
			if (i>0 || o0 != null)
			{
				r.Insert (0,o0);
				i++;
			}
			return r;
		}


		#region Implementation of IDSArrayList


		/// <summary>
		/// Only dimension 0 exists; any other dimension reports size 0.
		/// </summary>
		public long GetSize(int dimension=0)
		{
			if (dimension != 0) {
				return 0;
			}
			return this.Count;
		}


		#endregion

		/// <summary>
		/// Reverses this list in place and returns the same instance, not a copy.
		/// </summary>
		public DSArrayList GetReverse()
		{
			this.Reverse ();
			return this;
		}

		#region Implementation of IDSJson

		/// <summary>
		/// Each item goes through DSJson.ToJsonString, and the results are joined by commas inside
		/// square brackets.
		/// </summary>
		public string ToJson()
		{
			var r = this;
			if (r == null) {
				return "[]";
			}
			var sb = new DSStringBuilder ();
			sb.Append ("[");
			for (int a = 0; a < r.Count; a++) {
				var v = DSJson.ToJsonString (r [a]);
				if (a != 0)
				{
					sb.Append (",");

				}
				sb.Append (v);
			}
			sb.Append ("]");
			return sb.ToString ();
		}

		#endregion
	}



	public class DSArrayListWithMetadata : DSArrayList
	{
		/// <summary>
		/// Null until metadata is first needed; once created, it has one slot per item, null where
		/// an item has no metadata.
		/// </summary>
		protected DSArrayList<DSHashtable> Metadata;
		public virtual Object GetMetadata(int index, String meta_key)
		{
			// A missing metadata list, a short one, or an index at or past Count all read as null.
			if (index >= Count || Metadata == null || index >= Metadata.Count) {
				return null;
			}
			return Metadata [index] == null ? null : Metadata [index] [meta_key];
		}

		public virtual void SetMetadata(int index, string meta_key, object meta_data)
		{
			if (index >= Count) {
				return;
			}
			if (Metadata == null && meta_data == null) {
				return;
			}
			// Padding with one null per existing item keeps Metadata[i] aligned with item i.
			if (Metadata == null) {
				Metadata = new DSArrayList<DSHashtable> ();
				for (int a = 0; a < Count; a++) {
					Metadata.Add (null);
				}
			}
			if (Metadata [index] == null && meta_data == null) {
				return;
			}
			if (Metadata [index] == null) {
				Metadata [index] = new DSHashtable ();
			}
			Metadata [index] [meta_key] = meta_data;
		}

		public virtual void ClearAllMetadata()
		{
			Metadata = null;
		}

		public override void Clear()
		{
			ClearAllMetadata ();
			base.Clear ();
		}

		/// <summary>
		/// Adds a null slot to keep the two lists aligned, but only once Metadata exists.
		/// </summary>
		public override int Add(object value)
		{
			var r = base.Add (value);
			if (Metadata != null) {
				Metadata.Add (null);
			}
			return r;
		}

		/// <summary>
		/// Creates and pads Metadata if needed, then stores ht beside the new item and returns the
		/// item's index.
		/// </summary>
		public virtual int AddWithMetadata(object value,DSHashtable ht)
		{
			if (Metadata == null) {
				Metadata = new DSArrayList<DSHashtable> ();
				for (int a = 0; a < Count; a++) {
					Metadata.Add (null);
				}
			}
			var r= base.Add (value);
			Metadata.Add (ht);
			return r;
		}

		public override void Insert(int index, object value)
		{
			base.Insert (index, value);
			if (Metadata != null) {
				Metadata.Insert (index, (object)null);
			}
		}

		public override void RemoveAt(int index)
		{
			base.RemoveAt (index);
			if (Metadata != null) {
				Metadata.RemoveAt (index);
			}
		}

		public override void Remove(object obj)
		{
			// With metadata present, removal goes through RemoveAt so the matching slot goes too;
			// only the first equal item is removed.
			if (Metadata != null) {
				var l = this.IndexOf(obj);
				if (l >= 0)
				{
					this.RemoveAt (l);
				}
			}
			else {
				base.Remove (obj);
			}
		}
	}

	public class DSArrayListInt : DSArrayList<Int32>
	{
		#region Overrides of DSArrayList<int>

		public override int this[int index]
		{
			get { var t= base[index];
				return base [index];
			} 
			set { base [index] = value;}
		}
		#endregion
	}

	public class DSArrayListInt64 : DSArrayList<Int64>
	{
		#region Overrides of DSArrayList<long>

		public override Int64 this[int index]
		{
			get { var t= base[index];
				return base [index];
			} 
			set { base [index] = value;}
		}

		#endregion
	}
	public class DSArrayListByte : DSArrayList<Byte>
	{
		#region Overrides of DSArrayList<byte>

		public override Byte this[int index]
		{
			get { var t= base[index];
				return base [index];
			} 
			set { base [index] = value;}
		}
		#endregion
	}

	public class DSArrayListDouble : DSArrayList<double>
	{
		#region Overrides of DSArrayList<double>

		public override double this[int index]
		{
			get { var t= base[index];
				
				return (double)base [index];
			} 
			set { base [index] = value;}
		}

		#endregion
	}

	public class DSArrayListLong : DSArrayListInt64
	{
	}


	public class DSArrayListString : DSArrayList<String>
	{
		
	}

	public class DSArrayListHashtable : DSArrayList<DSHashtable>
	{

	}


}
