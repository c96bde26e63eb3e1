/*
 * Holds one block of signal samples as an array of DTSPValue objects and converts between it and
 * plain arrays. Constructors and the initValues overloads fill the array from typed input. The Get
 * accessors read a slot as a requested type, falling back to a default when the slot holds
 * something else. The Set accessors either replace the slot with a new typed object or, in the
 * Val1 variants, write into the existing numeric object. copyToArray goes the other way, and Copy
 * gives a duplicate that a transform can overwrite.
 */
using System;

namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPData Value</p>
	 */
	public class DTSPData
	{
		/// <summary>
		/// Sample slots addressed by the long index of every accessor; GetSize is their count, and
		/// an index outside it raises the array's own exception.
		/// </summary>
		public DTSPValue[] values;
		/// <summary>
		/// Second value array that this class touches only in Copy, which duplicates it.
		/// </summary>
		public DTSPValue[] values1;

		/// <summary>
		/// Leaves values null, so initValues or SetSize must run before GetSize or any accessor.
		/// </summary>
		public DTSPData()
		{
		}

		public DTSPData(long l)
		{
			initValues(l);
		}

		public DTSPData(double[] a)
		{
			initValues(a);
		}

		public DTSPData(byte[] a)
		{
			initValues(a);
		}

		public DTSPData(bool[] a)
		{
			initValues(a);
		}

		public DTSPData(int[] a)
		{
			initValues(a);
		}

		public DTSPData(object[] a)
		{
			initValues(a);
		}

		public DTSPData(string[] a)
		{
			initValues(a);
		}

		public DTSPData(DTSPArray[] a)
		{
			initValues(a);
		}

		public DTSPData(DTSPArrayDouble[] a)
		{
			initValues(a);
		}

		public DTSPData(DTSPArrayInt[] a)
		{
			initValues(a);
		}

		public DTSPData(DTSPArrayByte[] a)
		{
			initValues(a);
		}

		public DTSPData(DTSPValue[] a)
		{
			initValues(a);
		}
		
		public DTSPData(DTSPData[] a)
		{
			initValues(a);
		}
		
		public DTSPValue GetValue(long i)
		{
			return values[i];
		}

		public void SetValue(long i, DTSPValue v)
		{
			values[i] = v;
		}

		/// <summary>
		/// Array getters return null when the slot is empty, holds no value or is another value
		/// type; no conversion is tried, so an int array slot read through GetDoubleArrayVal gives
		/// null.
		/// </summary>
		public object[] GetArrayVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null || !(val is DTSPArray))
			{
				return null;
			}
			return ((DTSPArray)(val)).ArrayVal;
		}

		public void SetArrayVal(long i, object[] k)
		{
			DTSPValue val = new DTSPArray(k);
			SetValue(i, val);
		}

		public int[] GetIntArrayVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null || !(val is DTSPArrayInt))
			{
				return null;
			}
			return ((DTSPArrayInt)(val)).IntArrayVal;
		}

		public void SetIntArrayVal(long i, int[] k)
		{
			DTSPValue val = new DTSPArrayInt(k);
			SetValue(i, val);
		}

		public double[] GetDoubleArrayVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null || !(val is DTSPArrayDouble))
			{
				return null;
			}
			return ((DTSPArrayDouble)(val)).DoubleArrayVal;
		}

		public void SetDoubleArrayVal(long i, double[] k)
		{
			DTSPValue val = new DTSPArrayDouble(k);
			SetValue(i, val);
		}

		public byte[] GetByteArrayVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null || !(val is DTSPArrayByte))
			{
				return null;
			}
			return ((DTSPArrayByte)val).ByteArrayVal;
		}

		public void SetByteArrayVal(long i, byte[] k)
		{
			DTSPValue val = new DTSPArrayByte(k);
			SetValue(i, val);
		}

		/// <summary>
		/// Numeric getters accept any DTSPNumber and convert through its override, so a DTSPBool
		/// slot reads as 1 or 0, while strings, chars and plain objects read as 0.
		/// </summary>
		public int GetIntVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null || !(val is DTSPNumber))
			{
				return 0;
			}
			return ((DTSPNumber)(val)).IntVal;
		}

		/// <summary>
		/// The plain setters always replace the slot with a new object of their own type, dropping
		/// the previous value's type.
		/// </summary>
		public void SetIntVal(long i, int k)
		{
			DTSPValue val = new DTSPInt(k);
			SetValue(i, val);
		}

		/// <summary>
		/// The Val1 setters keep an existing numeric object and convert into its type, so writing 7
		/// into a DTSPDouble slot keeps it a double; a missing or non-numeric slot gets a new
		/// object of the setter's type.
		/// </summary>
		public void SetIntVal1(long i, int k)
		{
			DTSPValue val = GetValue(i);
			if (val == null || !(val is DTSPNumber))
			{
				val = new DTSPInt(k);
			}
			else
			{
				((DTSPNumber)val).IntVal = k;
			}

			SetValue(i, val);
		}

		/// <summary>
		/// Uses the value object's ToString rather than DTSPString.StringVal, so the text for other
		/// types comes from their ToString.
		/// </summary>
		public string GetStringVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null)
			{
				return null;
			}
			return val.ToString();
		}

		public void SetStringVal(long i, string k)
		{
			DTSPValue val = new DTSPString(k);
			SetValue(i, val);
		}

		public double GetDoubleVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null || !(val is DTSPNumber))
			{
				return 0f;
			}
			return ((DTSPNumber)(val)).DoubleVal;
		}

		public void SetDoubleVal(long i, double k)
		{
			DTSPValue val = new DTSPDouble(k);
			SetValue(i, val);
		}

		/// <summary>
		/// E.g. writing 2.5 here stores 2 in a DTSPInt slot and true in a DTSPBool slot.
		/// </summary>
		public void SetDoubleVal1(long i, double k)
		{
			DTSPValue val = GetValue(i);
			if (val == null || !(val is DTSPNumber))
			{
				val = new DTSPDouble(k);
			}
			else
			{
				((DTSPNumber)val).DoubleVal = k;
			}

			SetValue(i, val);
		}

		public byte GetByteVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null || !(val is DTSPNumber))
			{
				return 0;
			}
			return ((DTSPNumber)(val)).ByteVal;
		}

		public void SetByteVal(long i, byte k)
		{
			DTSPValue val = new DTSPByte(k);
			SetValue(i, val);
		}

		public void SetByteVal1(long i, byte k)
		{
			DTSPValue val = GetValue(i);
			if (val == null || !(val is DTSPNumber))
			{
				val = new DTSPByte(k);
			}
			else
			{
				((DTSPNumber)val).ByteVal = k;
			}

			SetValue(i, val);
		}

		public bool GetBoolVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null || !(val is DTSPNumber))
			{
				return false;
			}
			return ((DTSPNumber)(val)).BoolVal;
		}

		public void SetBoolVal(long i, bool k)
		{
			DTSPValue val = new DTSPBool(k);
			SetValue(i, val);
		}

		public void SetBoolVal1(long i, bool k)
		{
			DTSPValue val = GetValue(i);
			if (val == null || !(val is DTSPNumber))
			{
				val = new DTSPBool(k);
			}
			else
			{
				((DTSPNumber)val).BoolVal = k;
			}

			SetValue(i, val);
		}

		/// <summary>
		/// Returns the raw stored object of any value type, or null for an empty slot.
		/// </summary>
		public object GetObjVal(long i)
		{
			DTSPValue val = GetValue(i);
			if (val == null || val.Val == null)
			{
				return null;
			}
			return val.Val;
		}

		/// <summary>
		/// Wraps the object in a base DTSPValue, which is not a DTSPNumber, so a boxed number
		/// stored here later reads as 0 through GetDoubleVal.
		/// </summary>
		public void SetObjVal(long i, object k)
		{
			DTSPValue val = new DTSPValue(k);
			SetValue(i, val);
		}

		public long GetSize()
		{
			return values.Length;
		}

		/// <summary>
		/// Keeps the first min(old, new) slots and fills new slots with zero doubles, e.g. growing
		/// 3 to 5 keeps three values and adds two zeros, and shrinking 5 to 2 keeps the first two.
		/// If no array existed yet, every slot becomes a zero double.
		/// </summary>
		public void SetSize(long l)
		{
			DTSPValue[] tmpvalues = values;
			values = new DTSPValue[l];
			if (tmpvalues == null)
			{
				initValues(l);
			}
			else
			{
				int ll = (int)l;
				if (ll > tmpvalues.Length)
				{
					ll = tmpvalues.Length;
				}
				for (int i = 0; i < ll; i++)
				{
					values[i] = tmpvalues[i];
				}
				for (int i = ll; i < l; i++)
				{
					values[i] = new DTSPDouble(((double)0));
				}
				if (l == 0)
				{
					values = new DTSPValue[0];
				}
			}
		}

		/// <summary>
		/// Replaces values with l fresh zero doubles; the size constructor and Copy rely on this
		/// prefill.
		/// </summary>
		public void initValues(long l)
		{
			values = new DTSPValue[l];
			for (int i = 0; i < l; i++)
			{
				values[i] = new DTSPDouble(((double)0));
			}
		}

		/// <summary>
		/// The new array holds the same value objects as the argument, so a change made through
		/// either array's objects shows in both.
		/// </summary>
		public void initValues(DTSPValue[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				values[i] = a[i];
			}
		}

		/// <summary>
		/// Copies up to the shorter of the two lengths into the given array and returns it;
		/// destination slots beyond that stay untouched. The other overloads keep the same length
		/// rule.
		/// </summary>
		public System.Array copyToArray(DTSPValue[] a)
		{
			long i, l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				a[i] = values[i];
			}
			return a;
		}

		public void initValues(DTSPArray[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				values[i] = a[i];
			}
		}

		public System.Array copyToArray(DTSPArray[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				// Empty slots and slots of another type come out as null rather than being
				// converted.
				if (values[i] == null || values[i].Val == null || !(values[i] is DTSPArray))
				{
					a[i] = null;
				}
				else
				{
					a[i] = ((DTSPArray)(values[i]));
				}
			}
			return a;
		}

		public void initValues(DTSPArrayDouble[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				values[i] = a[i];
			}
		}

		public System.Array copyToArray(DTSPArrayDouble[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				if (values[i] == null || values[i].Val == null || !(values[i] is DTSPArrayDouble))
				{
					a[i] = null;
				}
				else
				{
					a[i] = ((DTSPArrayDouble)(values[i]));
				}
			}
			return a;
		}

		public void initValues(DTSPArrayInt[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				values[i] = a[i];
			}
		}

		public System.Array copyToArray(DTSPArrayInt[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				if (values[i] == null || values[i].Val == null || !(values[i] is DTSPArrayInt))
				{
					a[i] = null;
				}
				else
				{
					a[i] = ((DTSPArrayInt)(values[i]));
				}
			}
			return a;
		}

		public void initValues(DTSPArrayByte[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				values[i] = a[i];
			}
		}

		public System.Array copyToArray(DTSPArrayByte[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				if (values[i] == null || values[i].Val == null || !(values[i] is DTSPArrayByte))
				{
					a[i] = null;
				}
				else
				{
					a[i] = ((DTSPArrayByte)(values[i]));
				}
			}
			return a;
		}
		
		/// <summary>
		/// Wraps each nested block in DTSPValueData without copying it; copyToArray with a DTSPData
		/// array unwraps them again.
		/// </summary>
		public void initValues(DTSPData[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				values[i] = new DTSPValueData(a[i]);
			}
		}

		public System.Array copyToArray(DTSPData[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				if (values[i] == null || values[i].Val == null || !(values[i] is DTSPValueData))
				{
					a[i] = null;
				}
				else
				{
					a[i] = ((DTSPValueData)(values[i])).DataVal;
				}
			}
			return a;
		}

		/// <summary>
		/// The primitive overloads build a fresh typed value for each element through the plain
		/// setters, so bool elements become DTSPBool and double elements DTSPDouble.
		/// </summary>
		public void initValues(bool[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				SetBoolVal(i, a[i]);
			}
		}

		public System.Array copyToArray(bool[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				// Reads go through the converting getters, so numeric slots of any type fill the
				// bool array by the non-zero rule.
				a[i] = GetBoolVal(i);
			}
			return a;
		}

		public void initValues(string[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				SetStringVal(i, a[i]);
			}
		}

		public System.Array copyToArray(string[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				a[i] = GetStringVal(i);
			}
			return a;
		}

		public void initValues(double[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				SetDoubleVal(i, a[i]);
			}
		}

		public System.Array copyToArray(double[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				a[i] = GetDoubleVal(i);
			}
			return a;
		}

		public void initValues(int[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				SetIntVal(i, a[i]);
			}
		}

		public System.Array copyToArray(int[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				a[i] = GetIntVal(i);
			}
			return a;
		}

		public void initValues(byte[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				SetByteVal(i, a[i]);
			}
		}

		public System.Array copyToArray(byte[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				a[i] = GetByteVal(i);
			}
			return a;
		}

		/// <summary>
		/// Each object, even a boxed number, becomes a base DTSPValue, so the numeric getters read
		/// these slots as 0.
		/// </summary>
		public void initValues(object[] a)
		{
			values = new DTSPValue[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				SetObjVal(i, a[i]);
			}
		}

		public System.Array copyToArray(object[] a)
		{
			int i;
			long l;
			l = values.Length;
			if (a.Length < l)
			{
				l = a.Length;
			}
			for (i = 0; i < l; i++)
			{
				a[i] = GetObjVal(i);
			}
			return a;
		}

		/// <summary>
		/// Returns a new array holding the same value objects, not copies of them.
		/// </summary>
		public System.Array copyToArray()
		{
			DTSPValue[] tmpalist = new DTSPValue[values.Length];
			copyToArray(tmpalist);
			return tmpalist;
		}

		/// <summary>
		/// Each non-null slot is duplicated through its own Copy, null slots stay null, and values1
		/// is duplicated the same way; this implementation returns a base DTSPData.
		/// </summary>
		public virtual DTSPData Copy()
		{
			// The size constructor prefills zero doubles, which are then overwritten slot by slot.
			DTSPData copy = new DTSPData(GetSize());
			if (GetSize() > 0)
			{
				for (int i = 0; i < GetSize(); i++)
				{
					copy.SetValue(i, GetValue(i) == null ? null : GetValue(i).Copy());
				}
			}
			DTSPValue[] Tmpvalues1 = values1;
			DTSPValue[] tmpvalues1_ = null;
			if (Tmpvalues1 != null)
			{
				tmpvalues1_ = new DTSPValue[Tmpvalues1.Length];
				for (int i = 0; i < Tmpvalues1.Length; i++)
				{
					if (Tmpvalues1[i] != null)
					{
						tmpvalues1_[i] = Tmpvalues1[i].Copy();
					}
				}
			}
			copy.values1 = tmpvalues1_;
			return copy;
		}

	}
}
