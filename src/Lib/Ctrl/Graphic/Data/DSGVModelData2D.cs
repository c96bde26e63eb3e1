/*
 * Holds up to three two-dimensional value grids, a main channel and channels 1 and 2, each stored
 * in a byte, int, double or object array chosen by that channel's DSDataType. Readers convert
 * cells to double, and the screen lookups first map a screen coordinate to a cell through OScale
 * or RScale, then map the cell value back out through the same scale. The logical X size is kept
 * apart from the physical row count, which is the X size times the channel's X scale. The type
 * must be set before a channel is sized or filled, because sizing, access and serialization touch
 * only the array that matches the current type. ToHashtable and FromHashtable turn the active
 * arrays into base64 strings and back.
 */
using System;
using System.Text;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic.Data
{
	/// <summary>
	/// Arrays implementation of data object
	/// </summary>
	public class DSGVModelData2D : DSGVModelData
	{
		/// <summary>
		/// One array per element type for the main channel; only the one matching dataType is read
		/// or resized, so the others keep their 1x1 placeholder or older contents.
		/// </summary>
		protected byte[,] dataB = new byte[1, 1];
		protected byte[,] dataB1 = new byte[1, 1];
		protected byte[,] dataB2 = new byte[1, 1];
		/// <summary>
		/// Int32 storage for the main channel, used when dataType is Int32.
		/// </summary>
		protected int[,] dataI = new int[1, 1];
		protected int[,] dataI1 = new int[1, 1];
		protected int[,] dataI2 = new int[1, 1];
		/// <summary>
		/// Double64 storage for the main channel; GetData hands out this same array instead of a
		/// copy.
		/// </summary>
		protected double[,] dataD = new double[1, 1];
		protected double[,] dataD1 = new double[1, 1];
		protected double[,] dataD2 = new double[1, 1];
		/// <summary>
		/// Object storage for the main channel, used by both the Object and DSData types; cells are
		/// read as doubles through GetDoubleFromObj.
		/// </summary>
		protected Object[,] dataO = new Object[1, 1];
		/// <summary>
		/// The object arrays of channels 1 and 2 start out null, unlike the main one, so
		/// IsData1Empty and IsData2Empty report true for object types until they are sized or
		/// loaded.
		/// </summary>
		protected Object[,] dataO1;
		protected Object[,] dataO2;

		/// <summary>
		/// Logical Y (column) sizes of the three channels; they start at 0, which makes the first
		/// SetDataSize call allocate without copying.
		/// </summary>
		protected long dataYSize = 0;
		protected long data1YSize = 0;
		protected long data2YSize = 0;

		/// <summary>
		/// Every constructor sets Mode to 2; this one also hands the context to the base class.
		/// </summary>
		public DSGVModelData2D(IDSContext context) : base(context)
		{
			this.Mode = 2;
		}

		public DSGVModelData2D()
		{
			this.Mode = 2;
		}

		/// <summary>
		/// Sets all three channel types up front, so later sizing calls allocate the matching
		/// arrays.
		/// </summary>
		public DSGVModelData2D(DSDataType dataT, DSDataType data1T, DSDataType data2T)
		{
			this.Mode = 2;
			this.dataType = dataT;
			this.data1Type = data1T;
			this.data2Type = data2T;
		}

		/// <summary>
		/// Numeric arrays are put back to 1x1 placeholders and object arrays to null before the
		/// base class is disposed. After this, IsDataEmpty reports false for numeric types and true
		/// for object types.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			dataB = new byte[1, 1];
			dataB1 = new byte[1, 1];
			dataB2 = new byte[1, 1];

			dataI = new int[1, 1];
			dataI1 = new int[1, 1];
			dataI2 = new int[1, 1];

			dataD = new double[1, 1];
			dataD1 = new double[1, 1];
			dataD2 = new double[1, 1];

			dataO = null;
			dataO1 = null;
			dataO2 = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Changes only the type tags, not the arrays. Data stored under the old type stays in its
		/// old array and can no longer be reached until the type is switched back, so set the type
		/// before sizing or filling a channel.
		/// </summary>
		public virtual void SetDataType(DSDataType dataT, DSDataType data1T, DSDataType data2T)
		{
			this.dataType = dataT;
			this.data1Type = data1T;
			this.data2Type = data2T;
		}

		/// <summary>
		/// Only the first two indexes are used; index2 and index3 are accepted to match the base
		/// signature and are ignored.
		/// </summary>
		public override double this [ long index0, long index1 = 0, long index2 = 0, long index3 = 0 ]
		{
			get
			{
				return GetRawValue(index0, index1);
			}
			set
			{
				SetRawValue(value, index0, index1);
			}
		}
		/// <summary>
		/// Reads a main-channel cell as a double. i is a logical row index and i1 a column index.
		/// Callers must keep i1 within the Y length, because only i is checked.
		/// </summary>
		public virtual double GetRawValue(long i, long i1 = 0)
		{
			// The range check uses the logical size, before scaling; a row outside [0, dataXSize)
			// gives 0 rather than an exception.
			if (i < 0 || i >= dataXSize) return 0;
			// Maps the logical row to a physical row, truncating toward zero. For example, with
			// dataXScale 0.5 and i = 37 the row read is (int)18.5 = 18, so two logical rows share
			// each stored row.
			if (dataXScale != 1.0)
			{
				i = (int)(i * dataXScale);
			}
			// The branch follows dataType; a byte or int cell is widened to double on return.
			if (dataType == DSDataType.Byte)
			{
				return dataB[i, i1];
			}
			else if (dataType == DSDataType.Int32)
			{
				return dataI[i, i1];
			}
			else if (dataType == DSDataType.Double64)
			{
				return dataD[i, i1];
			}
			else if (dataType == DSDataType.Object || dataType == DSDataType.DSData)
			{
				// Object and DSData cells are turned into a double by the base class helper.
				return GetDoubleFromObj(dataO[i, i1]);
			}
			// A type with no storage branch reads as 0.
			return 0;
		}

		/// <summary>
		/// Writes a main-channel cell using the same bounds check and row scaling as GetRawValue;
		/// an out-of-range row is ignored silently.
		/// </summary>
		public virtual void SetRawValue(double v, long i, long i1 = 0)
		{
			if (i < 0 || i >= dataXSize) return;
			if (dataXScale != 1.0)
			{
				i = (int)(i * dataXScale);

			}
			if (dataType == DSDataType.Byte)
			{
				// The cast drops the fractional part, so 3.9 is stored as 3 in byte and int
				// arrays.
				dataB[i, i1] = (byte)v;
			}
			else if (dataType == DSDataType.Int32)
			{
				dataI[i, i1] = (int)v;
			}
			else if (dataType == DSDataType.Double64)
			{
				dataD[i, i1] = (double)v;
			}
			else if (dataType == DSDataType.Object || dataType == DSDataType.DSData)
			{
				// Object and DSData channels store the value as a boxed double.
				dataO[i, i1] = v;
			}
		}

		/// <summary>
		/// Returns the raw object in a cell. A row out of range gives a boxed 0, and a channel that
		/// is not an object type gives null.
		/// </summary>
		public virtual Object GetObjValue(long i, long i1 = 0)
		{
			if (i < 0 || i >= dataXSize) return (Object)(0);
			if (dataXScale != 1.0)
			{
				i = (int)(i * dataXScale);
			}
			if (dataType == DSDataType.Object || dataType == DSDataType.DSData)
			{
				return dataO[i, i1];
			}
			return null;
		}

		/// <summary>
		/// Stores any object in an object-typed cell. For numeric types the call does nothing.
		/// </summary>
		public virtual void SetObjValue(Object v, long i, long i1 = 0)
		{
			if (i < 0 || i >= dataXSize) return;
			if (dataXScale != 1.0)
			{
				i = (int)(i * dataXScale);

			}
			if (dataType == DSDataType.Object || dataType == DSDataType.DSData)
			{
				dataO[i, i1] = v;
			}
		}


		/// <summary>
		/// Channel 1 version of GetRawValue, bounded by data1XSize and scaled by data1XScale.
		/// </summary>
		public virtual double GetRawValue1(long i, long i1 = 0)
		{
			if (i < 0 || i >= data1XSize) return 0;
			if (data1XScale != 1.0)
			{
				i = (int)(i * data1XScale);

			}
			// Dispatches on data1Type; each channel keeps its own type, so channel 1 may be bytes
			// while the main channel holds doubles.
			if (data1Type == DSDataType.Byte)
			{
				return dataB1[i, i1];
			}
			else if (data1Type == DSDataType.Int32)
			{
				return dataI1[i, i1];
			}
			else if (data1Type == DSDataType.Double64)
			{
				return dataD1[i, i1];
			}
			else if (data1Type == DSDataType.Object || data1Type == DSDataType.DSData)
			{
				return GetDoubleFromObj(dataO1[i, i1]);
			}
			return 0;
		}

		/// <summary>
		/// Channel 1 version of SetRawValue, with the same truncation and silent out-of-range
		/// return.
		/// </summary>
		public virtual void SetRawValue1(double v, long i, long i1 = 0)
		{
			if (i < 0 || i >= data1XSize) return;
			if (data1XScale != 1.0)
			{
				i = (int)(i * data1XScale);

			}
			if (data1Type == DSDataType.Byte)
			{
				dataB1[i, i1] = (byte)v;
			}
			else if (data1Type == DSDataType.Int32)
			{
				dataI1[i, i1] = (int)v;
			}
			else if (data1Type == DSDataType.Double64)
			{
				dataD1[i, i1] = (double)v;
			}
			else if (data1Type == DSDataType.Object || data1Type == DSDataType.DSData)
			{
				dataO1[i, i1] = v;
			}
		}

		/// <summary>
		/// Channel 1 version of GetObjValue: boxed 0 when out of range, null for non-object types.
		/// </summary>
		public virtual Object GetObjValue1(long i, long i1 = 0)
		{
			if (i < 0 || i >= data1XSize) return (Object)(0);
			if (data1XScale != 1.0)
			{
				i = (int)(i * data1XScale);
			}
			if (data1Type == DSDataType.Object || data1Type == DSDataType.DSData)
			{
				return dataO1[i, i1];
			}
			return null;
		}

		/// <summary>
		/// Channel 1 version of SetObjValue, ignored for numeric types.
		/// </summary>
		public virtual void SetObjValue1(Object v, long i, long i1 = 0)
		{
			if (i < 0 || i >= data1XSize) return;
			if (data1XScale != 1.0)
			{
				i = (int)(i * data1XScale);

			}
			if (data1Type == DSDataType.Object || data1Type == DSDataType.DSData)
			{
				dataO1[i, i1] = v;
			}
		}

		/// <summary>
		/// Channel 2 version of GetRawValue, bounded by data2XSize and scaled by data2XScale.
		/// </summary>
		public virtual double GetRawValue2(long i, long i1 = 0)
		{
			if (i < 0 || i >= data2XSize) return 0;
			if (data2XScale != 1.0)
			{
				i = (int)(i * data2XScale);

			}
			if (data2Type == DSDataType.Byte)
			{
				return dataB2[i, i1];
			}
			else if (data2Type == DSDataType.Int32)
			{
				return dataI2[i, i1];
			}
			else if (data2Type == DSDataType.Double64)
			{
				return dataD2[i, i1];
			}
			else if (data2Type == DSDataType.Object || data2Type == DSDataType.DSData)
			{
				return GetDoubleFromObj(dataO2[i, i1]);
			}
			return 0;
		}

		/// <summary>
		/// Channel 2 version of SetRawValue.
		/// </summary>
		public virtual void SetRawValue2(double v, long i, long i1 = 0)
		{
			if (i < 0 || i >= data2XSize) return;
			if (data2XScale != 1.0)
			{
				i = (int)(i * data2XScale);

			}
			if (data2Type == DSDataType.Byte)
			{
				dataB2[i, i1] = (byte)v;
			}
			else if (data2Type == DSDataType.Int32)
			{
				dataI2[i, i1] = (int)v;
			}
			else if (data2Type == DSDataType.Double64)
			{
				dataD2[i, i1] = (double)v;
			}
			else if (data2Type == DSDataType.Object || data2Type == DSDataType.DSData)
			{
				dataO2[i, i1] = v;
			}
		}

		/// <summary>
		/// Channel 2 version of GetObjValue.
		/// </summary>
		public virtual Object GetObjValue2(long i, long i1 = 0)
		{
			if (i < 0 || i >= data2XSize) return (Object)(0);
			if (data2XScale != 1.0)
			{
				i = (int)(i * data2XScale);
			}
			if (data2Type == DSDataType.Object || data2Type == DSDataType.DSData)
			{
				return dataO2[i, i1];
			}
			return null;
		}

		/// <summary>
		/// Channel 2 version of SetObjValue.
		/// </summary>
		public virtual void SetObjValue2(Object v, long i, long i1 = 0)
		{
			if (i < 0 || i >= data2XSize) return;
			if (data2XScale != 1.0)
			{
				i = (int)(i * data2XScale);

			}
			if (data2Type == DSDataType.Object || data2Type == DSDataType.DSData)
			{
				dataO2[i, i1] = v;
			}
		}

		/// <summary>
		/// Returns the main channel as doubles, indexed by physical row.
		/// </summary>
		public virtual double[ , ] GetData()
		{
			if (this.dataType == DSDataType.Byte)
			{
				// Byte and int data are copied into a new double array, so writes to the result do
				// not reach the model.
				return ConvertByteToDoubleArray(dataB);
			}
			else if (this.dataType == DSDataType.Int32)
			{
				return ConvertIntToDoubleArray(dataI);
			}
			else if (this.dataType == DSDataType.Double64)
			{
				// The double array is returned as is, so a caller writing into it changes the
				// model directly.
				return dataD;
			}
			else if (this.dataType == DSDataType.Object)
			{
				// Object and DSData channels have no double form here and return null.
				return null;
			}
			return null;
		}
		/// <summary>
		/// Channel 1 version of GetData, with the same copy-or-share rule.
		/// </summary>
		public virtual double[,] GetData1()
		{
			if (this.data1Type == DSDataType.Byte)
			{
				return ConvertByteToDoubleArray(dataB1);
			}
			else if (this.data1Type == DSDataType.Int32)
			{
				return ConvertIntToDoubleArray(dataI1);
			}
			else if (this.data1Type == DSDataType.Double64)
			{
				return dataD1;
			}
			else if (this.data1Type == DSDataType.Object)
			{
				return null;
			}
			return null;
		}
		/// <summary>
		/// Channel 2 version of GetData, with the same copy-or-share rule.
		/// </summary>
		public virtual double[,] GetData2()
		{
			if (this.data2Type == DSDataType.Byte)
			{
				return ConvertByteToDoubleArray(dataB2);
			}
			else if (this.data2Type == DSDataType.Int32)
			{
				return ConvertIntToDoubleArray(dataI2);
			}
			else if (this.data2Type == DSDataType.Double64)
			{
				return dataD2;
			}
			else if (this.data2Type == DSDataType.Object)
			{
				return null;
			}
			return null;
		}

		/// <summary>
		/// Widens every element into a new double array of the same shape; an empty array gives an
		/// empty result.
		/// </summary>
		private double[,] ConvertIntToDoubleArray(int[,] val)
		{
			double[,] sret = new double[val.GetLength(0), val.GetLength(1)];
			for (int i = 0; i < val.GetLength(0); i++)
			{
				for (int j = 0; j < val.GetLength(1); j++)
				{
					sret[i,j] = (double)val[i,j];
				}
			}
			return sret;
		}

		/// <summary>
		/// Same element-by-element widening as above, for byte arrays.
		/// </summary>
		private double[,] ConvertByteToDoubleArray(byte[,] val)
		{
			double[,] sret = new double[val.GetLength(0), val.GetLength(1)];
			for (int i = 0; i < val.GetLength(0); i++)
			{
				for (int j = 0; j < val.GetLength(1); j++)
				{
					sret[i, j] = (double)val[i, j];
				}
			}
			return sret;
		}

		/// <summary>
		/// Takes the caller's array by reference and sets both sizes from its lengths. It does not
		/// change dataType, so the stored array is read only while the type is Double64. A null
		/// argument throws at GetLength.
		/// </summary>
		public virtual void SetData(double[ , ] dd)
		{
			dataD = dd;
			// The X size comes straight from the physical length, with no dataXScale division.
			dataXSize = dataD.GetLength(0);
			dataYSize = dataD.GetLength(1);
		}

		/// <summary>
		/// Channel 1 version of SetData.
		/// </summary>
		public virtual void SetData1(double[,] dd)
		{
			dataD1 = dd;
			data1XSize = dataD1.GetLength(0);
			data1YSize = dataD1.GetLength(1);
		}

		/// <summary>
		/// Channel 2 version of SetData.
		/// </summary>
		public virtual void SetData2(double[,] dd)
		{
			dataD2 = dd;
			data2XSize = dataD2.GetLength(0);
			data2YSize = dataD2.GetLength(1);
		}

		/// <summary>
		/// Tests only the array that matches the current type for null; a type with no branch
		/// counts as empty.
		/// </summary>
		public override bool IsDataEmpty()
		{
			if (this.dataType == DSDataType.Byte)
			{
				return dataB == null;
			}
			else if (this.dataType == DSDataType.Int32)
			{
				return dataI == null;
			}
			else if (this.dataType == DSDataType.Double64)
			{
				return dataD == null;
			}
			else if (this.dataType == DSDataType.Object || this.dataType == DSDataType.DSData)
			{
				return dataO == null;
			}
			// An unhandled type always reports empty.
			return true;
		}

		/// <summary>
		/// Channel 1 version of IsDataEmpty.
		/// </summary>
		public override bool IsData1Empty()
		{
			if (this.data1Type == DSDataType.Byte)
			{
				return dataB1 == null;
			}
			else if (this.data1Type == DSDataType.Int32)
			{
				return dataI1 == null;
			}
			else if (this.data1Type == DSDataType.Double64)
			{
				return dataD1 == null;
			}
			else if (this.data1Type == DSDataType.Object || this.data1Type == DSDataType.DSData)
			{
				return dataO1 == null;
			}
			return true;
		}
		/// <summary>
		/// Channel 2 version of IsDataEmpty.
		/// </summary>
		public override bool IsData2Empty()
		{
			if (this.data2Type == DSDataType.Byte)
			{
				return dataB2 == null;
			}
			else if (this.data2Type == DSDataType.Int32)
			{
				return dataI2 == null;
			}
			else if (this.data2Type == DSDataType.Double64)
			{
				return dataD2 == null;
			}
			else if (this.data2Type == DSDataType.Object || this.data2Type == DSDataType.DSData)
			{
				return dataO2 == null;
			}
			return true;
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public override double GetData(double x)
		{
			// Passes a screen y of 0, which still goes through the OScale Y mapping, so the row
			// read is not always 0.
			return GetData(x, 0);
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public virtual double GetData(double x, double y)
		{
			// Turns screen coordinates into cell coordinates. For example, with OScale.X = 10 and
			// XScale = 2, screen x = 30 becomes cell 10.
			x = (x - this.OScale.X) / this.OScale.XScale;
			y = (y - this.OScale.Y) / this.OScale.YScale;
			// The X scale applies after the screen mapping and truncates; cell 10 with dataXScale
			// 0.5 becomes physical row 5.
			if (dataXScale != 1.0)
			{
				x = (int)(x * dataXScale);

			}

			// Stays InvalidValue unless a branch finds the cell inside the array.
			double ret = InvalidValue;
			if (dataType == DSDataType.Byte)
			{
				// The bounds are compared as doubles before truncation, so x = 4.7 in a 5-row
				// array passes and reads row 4, and x = -0.5 is rejected by x < 0.
				if (this.dataB == null || this.dataB.GetLength(0) <= x || this.dataB.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataB[(int)x, (int)y];
			}
			else if (dataType == DSDataType.Int32)
			{
				if (this.dataI == null || this.dataI.GetLength(0) <= x || this.dataI.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataI[(int)x, (int)y];
			}
			else if (dataType == DSDataType.Double64)
			{
				if (this.dataD == null || this.dataD.GetLength(0) <= x || this.dataD.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataD[(int)x, (int)y];
			}
			else if (dataType == DSDataType.Object || dataType == DSDataType.DSData)
			{
				if (this.dataO == null || this.dataO.GetLength(0) <= x || this.dataO.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = GetDoubleFromObj(this.dataO[(int)x, (int)y]);
			}

			// An invalid result that equals 0 is returned as 0; any other invalid result is
			// returned as NaN, without scaling.
			if (IsInvalidValue(ret))
			{
				if (ret == 0)
					return 0;
				return double.NaN;
			}
			// Maps the cell value to screen units. For example, a value of 3 with VScale 2 and V 1
			// gives 7.
			return ret * OScale.VScale + OScale.V;
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public override double GetData1(double x)
		{
			// Channel 1 version of the one-argument lookup, with y = 0.
			return GetData1(x, 0);
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public virtual double GetData1(double x, double y)
		{
			// Channel 1 lookup. It uses OScale like the main channel, and applies data1XScale to
			// the row.
			x = (x - this.OScale.X) / this.OScale.XScale;
			y = (y - this.OScale.Y) / this.OScale.YScale;
			if (data1XScale != 1.0)
			{
				x = (int)(x * data1XScale);

			}

			double ret = InvalidValue;
			if (data1Type == DSDataType.Byte)
			{
				if (this.dataB1 == null || this.dataB1.GetLength(0) <= x || this.dataB1.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataB1[(int)x, (int)y];
			}
			else if (data1Type == DSDataType.Int32)
			{
				if (this.dataI1 == null || this.dataI1.GetLength(0) <= x || this.dataI1.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataI1[(int)x, (int)y];
			}
			else if (data1Type == DSDataType.Double64)
			{
				if (this.dataD1 == null || this.dataD1.GetLength(0) <= x || this.dataD1.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataD1[(int)x, (int)y];
			}
			else if (data1Type == DSDataType.Object || data1Type == DSDataType.DSData)
			{
				if (this.dataO1 == null || this.dataO1.GetLength(0) <= x || this.dataO1.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = GetDoubleFromObj(this.dataO1[(int)x, (int)y]);
			}

			if (IsInvalidValue(ret))
			{
				if (ret == 0)
					return 0;
				return double.NaN;
			}
			return ret * OScale.VScale + OScale.V;
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public override double GetData2(double x)
		{
			// Channel 2 version of the one-argument lookup, with y = 0.
			return GetData2(x, 0);
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public virtual double GetData2(double x, double y)
		{
			// Channel 2 lookup, using OScale together with data2XScale and the channel 2 arrays.
			x = (x - this.OScale.X) / this.OScale.XScale;
			y = (y - this.OScale.Y) / this.OScale.YScale;
			if (data2XScale != 1.0)
			{
				x = (int)(x * data2XScale);

			}

			double ret = InvalidValue;
			if (data2Type == DSDataType.Byte)
			{
				if (this.dataB2 == null || this.dataB2.GetLength(0) <= x || this.dataB2.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataB2[(int)x, (int)y];
			}
			else if (data2Type == DSDataType.Int32)
			{
				if (this.dataI2 == null || this.dataI2.GetLength(0) <= x || this.dataI2.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataI2[(int)x, (int)y];
			}
			else if (data2Type == DSDataType.Double64)
			{
				if (this.dataD2 == null || this.dataD2.GetLength(0) <= x || this.dataD2.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataD2[(int)x, (int)y];
			}
			else if (data2Type == DSDataType.Object || data2Type == DSDataType.DSData)
			{
				if (this.dataO2 == null || this.dataO2.GetLength(0) <= x || this.dataO2.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = GetDoubleFromObj(this.dataO2[(int)x, (int)y]);
			}

			if (IsInvalidValue(ret))
			{
				if (ret == 0)
					return 0;
				return double.NaN;
			}
			return ret * OScale.VScale + OScale.V;
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public virtual double GetRData(double x, double y)
		{
			// Same lookup as GetData(x, y) for the main channel, except that RScale replaces
			// OScale for both the coordinate mapping and the value mapping.
			x = (x - this.RScale.X) / this.RScale.XScale;
			y = (y - this.RScale.Y) / this.RScale.YScale;
			if (dataXScale != 1.0)
			{
				x = (int)(x * dataXScale);

			}
			double ret = InvalidValue;
			if (dataType == DSDataType.Byte)
			{
				if (this.dataB == null || this.dataB.GetLength(0) <= x || this.dataB.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataB[(int)x, (int)y];
			}
			else if (dataType == DSDataType.Int32)
			{
				if (this.dataI == null || this.dataI.GetLength(0) <= x || this.dataI.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataI[(int)x, (int)y];
			}
			else if (dataType == DSDataType.Double64)
			{
				if (this.dataD == null || this.dataD.GetLength(0) <= x || this.dataD.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataD[(int)x, (int)y];
			}
			else if (dataType == DSDataType.Object || dataType == DSDataType.DSData)
			{
				if (this.dataO == null || this.dataO.GetLength(0) <= x || this.dataO.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = GetDoubleFromObj(this.dataO[(int)x, (int)y]);
			}

			if (IsInvalidValue(ret))
			{
				if (ret == 0)
					return 0;
				return double.NaN;
			}
			// The value mapping also uses RScale, so a coordinate and its value are always taken
			// from the same scale object.
			return ret * this.RScale.VScale + this.RScale.V;
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public virtual double GetRData1(double x, double y)
		{
			// Channel 1 lookup through RScale.
			x = (x - this.RScale.X) / this.RScale.XScale;
			y = (y - this.RScale.Y) / this.RScale.YScale;
			if (data1XScale != 1.0)
			{
				x = (int)(x * data1XScale);

			}

			double ret = InvalidValue;
			if (data1Type == DSDataType.Byte)
			{
				if (this.dataB1 == null || this.dataB1.GetLength(0) <= x || this.dataB1.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataB1[(int)x, (int)y];
			}
			else if (data1Type == DSDataType.Int32)
			{
				if (this.dataI1 == null || this.dataI1.GetLength(0) <= x || this.dataI1.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataI1[(int)x, (int)y];
			}
			else if (data1Type == DSDataType.Double64)
			{
				if (this.dataD1 == null || this.dataD1.GetLength(0) <= x || this.dataD1.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataD1[(int)x, (int)y];
			}
			else if (data1Type == DSDataType.Object || data1Type == DSDataType.DSData)
			{
				if (this.dataO1 == null || this.dataO1.GetLength(0) <= x || this.dataO1.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = GetDoubleFromObj(this.dataO1[(int)x, (int)y]);
			}

			if (IsInvalidValue(ret))
			{
				if (ret == 0)
					return 0;
				return double.NaN;
			}
			return ret * this.RScale.VScale + this.RScale.V;
		}

		/// <summary>
		/// Returns screen value for the specified coordinates
		/// </summary>
		public virtual double GetRData2(double x, double y)
		{
			// Channel 2 lookup through RScale.
			x = (x - this.RScale.X) / this.RScale.XScale;
			y = (y - this.RScale.Y) / this.RScale.YScale;
			if (data2XScale != 1.0)
			{
				x = (int)(x * data2XScale);

			}

			double ret = InvalidValue;
			if (data2Type == DSDataType.Byte)
			{
				if (this.dataB2 == null || this.dataB2.GetLength(0) <= x || this.dataB2.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataB2[(int)x, (int)y];
			}
			else if (data2Type == DSDataType.Int32)
			{
				if (this.dataI2 == null || this.dataI2.GetLength(0) <= x || this.dataI2.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataI2[(int)x, (int)y];
			}
			else if (data2Type == DSDataType.Double64)
			{
				if (this.dataD2 == null || this.dataD2.GetLength(0) <= x || this.dataD2.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = this.dataD2[(int)x, (int)y];
			}
			else if (data2Type == DSDataType.Object || data2Type == DSDataType.DSData)
			{
				if (this.dataO2 == null || this.dataO2.GetLength(0) <= x || this.dataO2.GetLength(1) <= y || x < 0 || y < 0)
					ret = InvalidValue;
				else
					ret = GetDoubleFromObj(this.dataO2[(int)x, (int)y]);
			}

			if (IsInvalidValue(ret))
			{
				if (ret == 0)
					return 0;
				return double.NaN;
			}
			return ret * this.RScale.VScale + this.RScale.V;
		}

		/// <summary>
		/// Sets Data Size
		/// </summary>
		public virtual void SetDataSize(int x1, int y)
		{
			// x1 is the logical row count and x the physical one. For example, x1 = 100 with
			// dataXScale 0.5 allocates 50 rows, while dataXSize records 100.
			int x = x1;
			if (dataXScale != 1.0)
			{
				// The truncating cast can give 0 physical rows for small sizes, such as x1 = 1
				// with scale 0.5.
				x = (int)(x * dataXScale);

			}
			if (dataType == DSDataType.Byte)
			{
				byte[,] dataBN = new byte[x, y];

				// If either stored size is not positive, there is nothing to keep, so the new
				// array is used as is.
				if (this.dataXSize <= 0 || this.dataYSize <= 0)
				{
					this.dataB = dataBN;
					this.dataXSize = x1;
					this.dataYSize = y;
					return;
				}

				// Copies only the overlap of the old and new shapes: growing keeps every old cell
				// and leaves new ones at their default, and shrinking drops cells beyond the new
				// bounds.
				long minL = x;
				if (minL > this.dataB.GetLength(0))
				{
					minL = this.dataB.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataB.GetLength(1))
				{
					minL1 = this.dataB.GetLength(1);

				}

				// The old array is indexed with physical bounds taken from its own lengths, so a
				// scaled channel copies stored rows rather than logical ones.
				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataB[i, j];
					}
				}
				// The swap happens only after the copy, so the old contents are read before they
				// are replaced.
				this.dataB = dataBN;
				this.dataXSize = x1;
				this.dataYSize = y;
			}
			else if (dataType == DSDataType.Int32)
			{
				// Int32 version of the resize, with the same empty-start shortcut and overlap
				// copy.
				int[, ] dataBN = new int[x, y];
				if (this.dataXSize <= 0 || this.dataYSize <= 0)
				{
					this.dataI = dataBN;
					this.dataXSize = x1;
					this.dataYSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataI.GetLength(0))
				{
					minL = this.dataI.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataI.GetLength(1))
				{
					minL1 = this.dataI.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataI[i, j];
					}
				}
				this.dataI = dataBN;
				this.dataXSize = x1;
				this.dataYSize = y;
			}
			else if (dataType == DSDataType.Double64)
			{
				double[, ] dataBN = new double[x, y];
				if (this.dataXSize <= 0 || this.dataYSize <= 0)
				{
					this.dataD = dataBN;
					this.dataXSize = x1;
					this.dataYSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataD.GetLength(0))
				{
					minL = this.dataD.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataD.GetLength(1))
				{
					minL1 = this.dataD.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataD[i, j];
					}
				}
				this.dataD = dataBN;
				this.dataXSize = x1;
				this.dataYSize = y;
			}
			else if (dataType == DSDataType.Object || dataType == DSDataType.DSData)
			{
				// Object and DSData version; references are copied, not the objects they point to.
				Object[, ] dataBN = new Object[x, y];
				if (this.dataXSize <= 0 || this.dataYSize <= 0)
				{
					this.dataO = dataBN;
					this.dataXSize = x1;
					this.dataYSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataO.GetLength(0))
				{
					minL = this.dataO.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataO.GetLength(1))
				{
					minL1 = this.dataO.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataO[i, j];
					}
				}
				this.dataO = dataBN;
				this.dataXSize = x1;
				this.dataYSize = y;
			}
		}


		/// <summary>
		/// Sets Data1 Size
		/// </summary>
		public virtual void SetData1Size(int x1, int y)
		{
			// Channel 1 version of SetDataSize, using data1XScale and the data1 sizes; only the
			// array matching data1Type is replaced.
			int x = x1;
			if (data1XScale != 1.0)
			{
				x = (int)(x * data1XScale);

			}
			if (data1Type == DSDataType.Byte)
			{
				byte[,] dataBN = new byte[x, y];

				if (this.data1XSize <= 0 || this.data1YSize <= 0)
				{
					this.dataB1 = dataBN;
					this.data1XSize = x1;
					this.data1YSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataB1.GetLength(0))
				{
					minL = this.dataB1.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataB1.GetLength(1))
				{
					minL1 = this.dataB1.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataB1[i, j];
					}
				}
				this.dataB1 = dataBN;
				this.data1XSize = x1;
				this.data1YSize = y;
			}
			else if (data1Type == DSDataType.Int32)
			{
				int[, ] dataBN = new int[x, y];
				if (this.data1XSize <= 0 || this.data1YSize <= 0)
				{
					this.dataI1 = dataBN;
					this.data1XSize = x1;
					this.data1YSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataI1.GetLength(0))
				{
					minL = this.dataI1.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataI1.GetLength(1))
				{
					minL1 = this.dataI1.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataI1[i, j];
					}
				}
				this.dataI1 = dataBN;
				this.data1XSize = x1;
				this.data1YSize = y;
			}
			else if (data1Type == DSDataType.Double64)
			{
				double[, ] dataBN = new double[x, y];
				if (this.data1XSize <= 0 || this.data1YSize <= 0)
				{
					this.dataD1 = dataBN;
					this.data1XSize = x1;
					this.data1YSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataD1.GetLength(0))
				{
					minL = this.dataD1.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataD1.GetLength(1))
				{
					minL1 = this.dataD1.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataD1[i, j];
					}
				}
				this.dataD1 = dataBN;
				this.data1XSize = x1;
				this.data1YSize = y;
			}
			else if (data1Type == DSDataType.Object || data1Type == DSDataType.DSData)
			{
				Object[, ] dataBN = new Object[x, y];
				if (this.data1XSize <= 0 || this.data1YSize <= 0)
				{
					this.dataO1 = dataBN;
					this.data1XSize = x1;
					this.data1YSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataO1.GetLength(0))
				{
					minL = this.dataO1.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataO1.GetLength(1))
				{
					minL1 = this.dataO1.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataO1[i, j];
					}
				}
				this.dataO1 = dataBN;
				this.data1XSize = x1;
				this.data1YSize = y;
			}
		}


		/// <summary>
		/// Sets Data2 Size
		/// </summary>
		public virtual void SetData2Size(int x1, int y)
		{
			// Channel 2 version of SetDataSize, using data2XScale and the data2 sizes.
			int x = x1;
			if (data2XScale != 1.0)
			{
				x = (int)(x * data2XScale);

			}
			if (data2Type == DSDataType.Byte)
			{
				byte[,] dataBN = new byte[x, y];

				if (this.data2XSize <= 0 || this.data2YSize <= 0)
				{
					this.dataB2 = dataBN;
					this.data2XSize = x1;
					this.data2YSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataB2.GetLength(0))
				{
					minL = this.dataB2.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataB2.GetLength(1))
				{
					minL1 = this.dataB2.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataB2[i, j];
					}
				}
				this.dataB2 = dataBN;
				this.data2XSize = x1;
				this.data2YSize = y;
			}
			else if (data2Type == DSDataType.Int32)
			{
				int[, ] dataBN = new int[x, y];
				if (this.data2XSize <= 0 || this.data2YSize <= 0)
				{
					this.dataI2 = dataBN;
					this.data2XSize = x1;
					this.data2YSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataI2.GetLength(0))
				{
					minL = this.dataI2.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataI2.GetLength(1))
				{
					minL1 = this.dataI2.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataI2[i, j];
					}
				}
				this.dataI2 = dataBN;
				this.data2XSize = x1;
				this.data2YSize = y;
			}
			else if (data2Type == DSDataType.Double64)
			{
				double[, ] dataBN = new double[x, y];
				if (this.data2XSize <= 0 || this.data2YSize <= 0)
				{
					this.dataD2 = dataBN;
					this.data2XSize = x1;
					this.data2YSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataD2.GetLength(0))
				{
					minL = this.dataD2.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataD2.GetLength(1))
				{
					minL1 = this.dataD2.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataD2[i, j];
					}
				}
				this.dataD2 = dataBN;
				this.data2XSize = x1;
				this.data2YSize = y;
			}
			else if (data2Type == DSDataType.Object || data2Type == DSDataType.DSData)
			{
				Object[, ] dataBN = new Object[x, y];
				if (this.data2XSize <= 0 || this.data2YSize <= 0)
				{
					this.dataO2 = dataBN;
					this.data2XSize = x1;
					this.data2YSize = y;
					return;
				}

				long minL = x;
				if (minL > this.dataO2.GetLength(0))
				{
					minL = this.dataO2.GetLength(0);

				}

				long minL1 = y;
				if (minL1 > this.dataO2.GetLength(1))
				{
					minL1 = this.dataO2.GetLength(1);

				}

				for (int i = 0; i < minL; i++)
				{
					for (int j = 0; j < minL1; j++)
					{
						dataBN[i, j] = this.dataO2[i, j];
					}
				}
				this.dataO2 = dataBN;
				this.data2XSize = x1;
				this.data2YSize = y;
			}
		}

		/// <summary>
		/// Adds nothing beyond the base initialization.
		/// </summary>
		public override void InitComponent()
		{
			base.InitComponent();
		}

		/// <summary>
		/// The setter reallocates the main array at the new X size while keeping the current Y
		/// size, copying the overlapping cells. The value is cast to int, so sizes above int range
		/// do not survive.
		/// </summary>
		public override long DataXSize
		{
			get
			{
				return dataXSize;
			}
			set
			{
				// SetDataSize already records the new size; the assignment that follows stores the
				// same value again.
				SetDataSize((int)value, (int)this.dataYSize);
				this.dataXSize = value;
			}
		}

		/// <summary>
		/// Changing the Y size reallocates through SetDataSize in the same way, keeping the current
		/// X size.
		/// </summary>
		public virtual long DataYSize
		{
			get
			{
				return dataYSize;
			}
			set
			{
				SetDataSize((int)this.dataXSize, (int)value);
				this.dataYSize = value;
			}
		}

		/// <summary>
		/// Channel 1 X size. Setting it resizes through SetData1Size.
		/// </summary>
		public override long Data1XSize
		{
			get
			{
				return data1XSize;
			}
			set
			{
				SetData1Size((int)value, (int)this.data1YSize);
				this.data1XSize = value;
			}
		}

		/// <summary>
		/// Channel 1 Y size. Setting it resizes through SetData1Size.
		/// </summary>
		public virtual long Data1YSize
		{
			get
			{
				return data1YSize;
			}
			set
			{
				SetData1Size((int)this.data1XSize, (int)value);
				this.data1YSize = value;
			}
		}


		/// <summary>
		/// Channel 2 X size. Setting it resizes through SetData2Size.
		/// </summary>
		public override long Data2XSize
		{
			get
			{
				return data2XSize;
			}
			set
			{
				SetData2Size((int)value, (int)this.data2YSize);
				this.data2XSize = value;
			}
		}

		/// <summary>
		/// Channel 2 Y size. Setting it resizes through SetData2Size.
		/// </summary>
		public virtual long Data2YSize
		{
			get
			{
				return data2YSize;
			}
			set
			{
				SetData2Size((int)this.data2XSize, (int)value);
				this.data2YSize = value;
			}
		}

		/// <summary>
		/// Builds an empty 2D model and fills it through CopyTo, so the copy shares its arrays with
		/// this instance.
		/// </summary>
		public override DSGVModelData Copy()
		{
			DSGVModelData2D g2 = new DSGVModelData2D();
			g2=(DSGVModelData2D)CopyTo(g2);

			return g2;
		}

		/// <summary>
		/// Copies base state first. If the target is not a 2D model, only that base state is
		/// copied.
		/// </summary>
		public override DSGVModelData CopyTo(DSGVModelData g2)
		{
			DSGVModelData2D val2 = this;
			g2 = base.CopyTo(g2);
			if (!(g2 is DSGVModelData2D))
			{
				return g2;
			}
			DSGVModelData2D model2 = (DSGVModelData2D)(object)g2;

			// The Y sizes go through the property setters, which resize the target's arrays. Doing
			// this before the array assignments below keeps the resize from overwriting them.
			model2.DataYSize = val2.DataYSize;
			model2.Data1YSize = val2.Data1YSize;
			model2.Data2YSize = val2.Data2YSize;

			// Each array reference is shared, not cloned, so a write through either model shows up
			// in the other.
			model2.dataB = val2.dataB;
			model2.dataI = val2.dataI;
			model2.dataD = val2.dataD;
			model2.dataO = val2.dataO;

			model2.dataB1 = val2.dataB1;
			model2.dataI1 = val2.dataI1;
			model2.dataD1 = val2.dataD1;
			model2.dataO1 = val2.dataO1;

			model2.dataB2 = val2.dataB2;
			model2.dataI2 = val2.dataI2;
			model2.dataD2 = val2.dataD2;
			model2.dataO2 = val2.dataO2;
			return model2;
		}

		/// <summary>
		/// Serializes the base state, the three Y sizes and, for each channel, only the array
		/// matching its type, as a base64 string. A channel of type Object writes no array key.
		/// </summary>
		public override DSHashtable ToHashtable()
		{
			DSHashtable ht = base.ToHashtable();
			// GetType returns the runtime type, so a subclass records its own name here.
			ht["ClassType"] = (object)(base.GetType().ToString());

			ht["DataYSize"] = this.DataYSize;
			ht["Data1YSize"] = this.Data1YSize;
			ht["Data2YSize"] = this.Data2YSize;

			// A null array is written as a null entry under the same key, which FromHashtable
			// turns back into a null array.
			if (this.dataType == DSDataType.Byte)
			{
				if (dataB != null)
				{
					byte[] d = DSConvert.EncodeArray2Byte(dataB, dataType, 1, (int)DataXSize, (int)DataYSize);
					ht["DataB"] = System.Convert.ToBase64String(d);
				}
				else
					ht["DataB"] = null;
			}
			else if (this.dataType == DSDataType.Int32)
			{
				if (dataI != null)
				{
					byte[] dd = DSConvert.EncodeArray2Int(dataI, dataType, 1, (int)DataXSize, (int)DataYSize);
					ht["DataI"] = System.Convert.ToBase64String(dd);
				}
				else
					ht["DataI"] = null;
			}
			else if (this.dataType == DSDataType.Double64)
			{
				if (dataD != null)
				{
					byte[] dd = DSConvert.EncodeArray2Double(dataD, dataType, 1, (int)DataXSize, (int)DataYSize);
					ht["DataD"] = System.Convert.ToBase64String(dd);
				}
				else
					ht["DataD"] = null;
			}
			else if (this.dataType == DSDataType.DSData)
			{
				// DSData cells are gathered into a typed grid first, because the encoder takes
				// IDSData values.
				if (dataO != null)
				{
					// The grid is sized by logical X, and GetObjValue maps each logical row to its
					// stored row, so scaled rows are repeated.
					IDSData[, ] d = new IDSData[(int)DataXSize, (int)DataYSize];
					for (int i = 0; i < (int)DataXSize; i++)
					{
						for (int j = 0; j < (int)DataYSize; j++)
						{
							// Each cell is cast to IDSData, so the channel must hold IDSData
							// instances or nulls.
							d[i, j] = (IDSData)(GetObjValue(i, j));
						}
					}
					byte[] dd = DSConvert.EncodeArray2DSData(d, dataType, 0, 1, (int)DataXSize, (int)DataYSize);
					ht["DataO"] = System.Convert.ToBase64String(dd);
				}
				else
					ht["DataO"] = null;
			}


			// Channel 1 is written under keys ending in 1, chosen by data1Type.
			if (this.data1Type == DSDataType.Byte)
			{
				if (dataB1 != null)
				{
					byte[] d = DSConvert.EncodeArray2Byte(dataB1, dataType, 1, (int)Data1XSize, (int)Data1YSize);
					ht["DataB1"] = System.Convert.ToBase64String(d);
				}
				else
					ht["DataB1"] = null;
			}
			else if (this.data1Type == DSDataType.Int32)
			{
				if (dataI1 != null)
				{
					byte[] d= DSConvert.EncodeArray2Int(dataI1, dataType, 1, (int)Data1XSize, (int)Data1YSize);
					ht["DataI1"] = System.Convert.ToBase64String(d);
				}
				else
					ht["DataI1"] = null;
			}
			else if (this.data1Type == DSDataType.Double64)
			{
				if (dataD1 != null)
				{
					byte[] d= DSConvert.EncodeArray2Double(dataD1, dataType, 1, (int)Data1XSize, (int)Data1YSize);
					ht["DataD1"] = System.Convert.ToBase64String(d);
				}
				else
					ht["DataD1"] = null;
			}
			else if (this.data1Type == DSDataType.DSData)
			{
				if (dataO1 != null)
				{
					IDSData[, ] d = new IDSData[(int)Data1XSize, (int)Data1YSize];
					for (int i = 0; i < (int)Data1XSize; i++)
					{
						for (int j = 0; j < (int)Data1YSize; j++)
						{
							d[i, j] = (IDSData)(GetObjValue1(i, j));
						}
					}
					byte[] dd = DSConvert.EncodeArray2DSData(d, dataType, 0, 1, (int)Data1XSize, (int)Data1YSize);
					ht["DataO1"] = System.Convert.ToBase64String(dd);
				}
				else
					ht["DataO1"] = null;
			}

			// Channel 2 is written under keys ending in 2, chosen by data2Type.
			if (this.data2Type == DSDataType.Byte)
			{
				if (dataB2 != null)
				{
					byte[] dd= DSConvert.EncodeArray2Byte(dataB2, dataType, 1, (int)Data2XSize, (int)Data2YSize);
					ht["DataB2"] = System.Convert.ToBase64String(dd);
				}
				else
					ht["DataB2"] = null;
			}
			else if (this.data2Type == DSDataType.Int32)
			{
				if (dataI2 != null)
				{
					byte[] d= DSConvert.EncodeArray2Int(dataI2, dataType, 1, (int)Data2XSize, (int)Data2YSize);
					ht["DataI2"] = System.Convert.ToBase64String(d);
				}
				else
					ht["DataI2"] = null;
			}
			else if (this.data2Type == DSDataType.Double64)
			{
				if (dataD2 != null)
				{
					byte[] d= DSConvert.EncodeArray2Double(dataD2, dataType, 1, (int)Data2XSize, (int)Data2YSize);
					ht["DataD2"] = System.Convert.ToBase64String(d);
				}
				else
					ht["DataD2"] = null;
			}
			else if (this.data2Type == DSDataType.DSData)
			{
				if (dataO2 != null)
				{
					IDSData[, ] d = new IDSData[(int)Data2XSize, (int)Data2YSize];
					for (int i = 0; i < (int)Data2XSize; i++)
					{
						for (int j = 0; j < (int)Data2YSize; j++)
						{
							d[i, j] = (IDSData)(GetObjValue2(i, j));
						}
					}
					byte[] dd = DSConvert.EncodeArray2DSData(d, dataType, 0, 1, (int)Data2XSize, (int)Data2YSize);
					ht["DataO2"] = System.Convert.ToBase64String(dd);
				}
				else
					ht["DataO2"] = null;
			}

			return ht;
		}

		/// <summary>
		/// Reverses ToHashtable. The base state is read first, then the Y sizes, and then each
		/// channel's array under the key that matches its current type.
		/// </summary>
		public override void FromHashtable(IDSHashtable ht)
		{
			base.FromHashtable(ht);

			// A null table is checked only after the base call, so the base class receives the
			// null too.
			if (ht == null) return;
			// Each Y size goes through its property setter, so the active array is resized before
			// any decoded array replaces it. A missing key leaves the size unchanged.
			if (ht.ContainsKey("DataYSize"))
				this.DataYSize = DSConvert.ToInt64(ht["DataYSize"], 0);
			if (ht.ContainsKey("Data1YSize"))
				this.Data1YSize = DSConvert.ToInt64(ht["Data1YSize"], 0);
			if (ht.ContainsKey("Data2YSize"))
				this.Data2YSize = DSConvert.ToInt64(ht["Data2YSize"], 0);

			// Only the key matching the current dataType is read, so the type must already be set,
			// either beforehand or by the base call, before the matching array can load.
			if (this.dataType == DSDataType.Byte)
			{
				if (ht.ContainsKey("DataB"))
				{
					// A key holding null clears the array; a missing key leaves it untouched.
					if (ht["DataB"] != null)
						try
						{
							// Any space is read as '+' before base64 decoding.
							String sh = DSConvert.GetString(ht["DataB"]).Replace(" ", "+");
							// The decode gets the current logical sizes. On any failure, the empty
							// catch keeps the array produced by the Y-size resize.
							dataB = DSConvert.DecodeArray2Byte(System.Convert.FromBase64String(sh), dataType, 1, (int)DataXSize, (int)DataYSize);
						}
						catch
						{
						}
					else
						dataB = null;
				}
			}
			else if (this.dataType == DSDataType.Int32)
			{
				if (ht.ContainsKey("DataI"))
				{
					if (ht["DataI"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataI"]).Replace(" ", "+");
							dataI = DSConvert.DecodeArray2Int(System.Convert.FromBase64String(sh), dataType, 1, (int)DataXSize, (int)DataYSize);
						}
						catch
						{
						}
					else
						dataI = null;
				}
			}
			else if (this.dataType == DSDataType.Double64)
			{
				if (ht.ContainsKey("DataD"))
				{
					if (ht["DataD"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataD"]).Replace(" ", "+");
							dataD = DSConvert.DecodeArray2Double(System.Convert.FromBase64String(sh), dataType, 1, (int)DataXSize, (int)DataYSize);
						}
						catch
						{
						}
					else
						dataD = null;
				}
			}
			else if (this.dataType == DSDataType.DSData)
			{
				if (ht.ContainsKey("DataO"))
				{
					if (ht["DataO"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataO"]).Replace(" ", "+");
							// The decoded IDSData values are copied into a plain object grid.
							Object[,] dec = DSConvert.DecodeArray2DSData(System.Convert.FromBase64String(sh), dataType, 0, 1, (int)DataXSize, (int)DataYSize);
							// The array is cleared first, so a null decode result leaves the
							// channel empty rather than stale.
							dataO = null;
							if (dec != null)
							{
								dataO = new Object[dec.GetLength(0), dec.GetLength(1)];
								Array.Copy(dec, dataO, dec.Length);
							}
						}
						catch
						{
						}
					else
						dataO = null;
				}
			}

			// Channel 1 is restored from keys ending in 1, following data1Type, with the same
			// null, missing-key and failure rules.
			if (this.data1Type == DSDataType.Byte)
			{
				if (ht.ContainsKey("DataB1"))
				{
					if (ht["DataB1"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataB1"]).Replace(" ", "+");
							dataB1 = DSConvert.DecodeArray2Byte(System.Convert.FromBase64String(sh), dataType, 1, (int)Data1XSize, (int)Data1YSize);
						}
						catch
						{
						}
					else
						dataB1 = null;
				}
			}
			else if (this.data1Type == DSDataType.Int32)
			{
				if (ht.ContainsKey("DataI1"))
				{
					if (ht["DataI1"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataI1"]).Replace(" ", "+");
							dataI1 = DSConvert.DecodeArray2Int(System.Convert.FromBase64String(sh), dataType, 1, (int)Data1XSize, (int)Data1YSize);
						}
						catch
						{
						}
					else
						dataI1 = null;
				}
			}
			else if (this.data1Type == DSDataType.Double64)
			{
				if (ht.ContainsKey("DataD1"))
				{
					if (ht["DataD1"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataD1"]).Replace(" ", "+");
							dataD1 = DSConvert.DecodeArray2Double(System.Convert.FromBase64String(sh), dataType, 1, (int)Data1XSize, (int)Data1YSize);
						}
						catch
						{
						}
					else
						dataD1 = null;
				}
			}
			else if (this.data1Type == DSDataType.DSData)
			{
				if (ht.ContainsKey("DataO1"))
				{
					if (ht["DataO1"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataO1"]).Replace(" ", "+");
							Object[,] dec = DSConvert.DecodeArray2DSData(System.Convert.FromBase64String(sh), dataType, 0, 1, (int)Data1XSize, (int)Data1YSize);
							dataO1 = null;
							if (dec != null)
							{
								dataO1 = new Object[dec.GetLength(0), dec.GetLength(1)];
								Array.Copy(dec, dataO1, dec.Length);
							}
						}
						catch
						{
						}
					else
						dataO1 = null;
				}
			}

			// Channel 2 is restored from keys ending in 2, following data2Type, with the same
			// rules.
			if (this.data2Type == DSDataType.Byte)
			{
				if (ht.ContainsKey("DataB2"))
				{
					if (ht["DataB2"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataB2"]).Replace(" ", "+");
							dataB2 = DSConvert.DecodeArray2Byte(System.Convert.FromBase64String(sh), dataType, 1, (int)Data2XSize, (int)Data2YSize);
						}
						catch
						{
						}
					else
						dataB2=null;
				}
			}
			else if (this.data2Type == DSDataType.Int32)
			{
				if (ht.ContainsKey("DataI2"))
				{
					if (ht["DataI2"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataI2"]).Replace(" ", "+");
							dataI2 = DSConvert.DecodeArray2Int(System.Convert.FromBase64String(sh), dataType, 1, (int)Data2XSize, (int)Data2YSize);
						}
						catch
						{
						}
					else
						dataI2 = null;
				}
			}
			else if (this.data2Type == DSDataType.Double64)
			{
				if (ht.ContainsKey("DataD2"))
				{
					if (ht["DataD2"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataD2"]).Replace(" ", "+");
							dataD2 = DSConvert.DecodeArray2Double(System.Convert.FromBase64String(sh), dataType, 1, (int)Data2XSize, (int)Data2YSize);
						}
						catch
						{
						}
					else
						dataD2 = null;
				}
			}
			else if (this.data2Type == DSDataType.DSData)
			{
				if (ht.ContainsKey("DataO2"))
				{
					if (ht["DataO2"] != null)
						try
						{
							String sh = DSConvert.GetString(ht["DataO2"]).Replace(" ", "+");
							Object[,] dec = DSConvert.DecodeArray2DSData(System.Convert.FromBase64String(sh), dataType, 0, 1, (int)Data2XSize, (int)Data2YSize);
							dataO2 = null;
							if (dec != null)
							{
								dataO2 = new Object[dec.GetLength(0), dec.GetLength(1)];
								Array.Copy(dec, dataO2, dec.Length);
							}
						}
						catch
						{
						}
					else
						dataO2 = null;
				}
			}
		}
	}
}
