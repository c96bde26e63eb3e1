/*
 * Holds the settings that a graphed data model shares with its subclasses: a value range, rules
 * for invalid values, a real scale cube (RScale) and an original scale cube (OScale), and
 * per-channel sizes, element types and x-scales for a main channel and three more. The virtual
 * accessors report every channel as empty and return 0, leaving real data to overriding classes.
 * The scale setters subscribe to each cube's Changed event and re-raise it as RScaleChanged or
 * OScaleChanged, and the ChCatType and ChType1 setters raise TypeChanged. CopyTo, ToHashtable and
 * FromHashtable carry the same set of settings, so a new setting belongs in all three.
 */
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;
using System.Runtime.InteropServices;

namespace GALRALIX.Lib.Ctrl.Graphic.Data
{
	[ComVisibleAttribute(false)]
	public class DSGVModelData : DSComponent, IDSHashtableSerializable
	{
		public DSGVModelDataStatus status;
		public DSScaleCube rScale = null;
		public DSScaleCube oScale = null;
		public DSDataType rDataType = DSDataType.Double64;

		protected double max = 10000;
		protected double min = 0;
		/// <summary>
		/// Exact sentinel matched by IsInvalidValue and returned by GetDoubleFromObj for null or
		/// unrecognised input.
		/// </summary>
		protected double invalid_value = double.MinValue;
		public double DataTheSameValue = double.MinValue;
		/// <summary>
		/// The range check in IsInvalidValue runs only while these two differ, so the default of 0
		/// and 0 leaves it off.
		/// </summary>
		protected double invalid_min = 0;
		protected double invalid_max = 0;

		private long cattype = 0L;
		private long type1 = 0;
		private long mode = 0;
		protected long dataXSize;

		protected long data1XSize;

		protected long data2XSize;


		protected long data3XSize;

		protected DSDataType dataType = DSDataType.Double64;

		protected DSDataType data1Type = DSDataType.Byte;

		protected DSDataType data2Type = DSDataType.Byte;

		protected DSDataType data3Type = DSDataType.Byte;

		protected double dataXScale = 1f;
		protected double data1XScale = 1f;
		protected double data2XScale = 1f;
		protected double data3XScale = 1f;
		public DSScaleCube OScale2 = new DSScaleCube();

		public DSGVModelData(IDSContext context)
			: base(context)
		{
		}

		public DSGVModelData()
		{
		}

		public DSGVModelData(DSCtrlManager cm)
			: base(cm)
		{
		}

		/// <summary>
		/// Detaches from both cubes before clearing this object's own subscriber lists, so a cube
		/// that is still alive will no longer call back into a disposed model.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (rScale != null)
			{
				rScale.Changed -= new EventHandler(rScale_Changed);
			}
			if (oScale != null)
			{
				oScale.Changed -= new EventHandler(oScale_Changed);
			}
			this.onTypeChanged = null;
			this.onRScaleChanged = null;
			this.onOScaleChanged = null;

			base.Dispose(disposing);
		}

		public override void InitComponent()
		{
			base.InitComponent();
			// Judging by how ROScale builds its cube, the arguments are offset and scale pairs for
			// the X, Y, Z, T and V axes, so both cubes start as offset 0 and scale 1. Assigning
			// through the properties subscribes to each cube and raises RScaleChanged and
			// OScaleChanged.
			this.RScale = new DSScaleCube(0, 1, 0, 1, 0, 1, 0, 1, 0, 1);
			this.OScale = new DSScaleCube(0, 1, 0, 1, 0, 1, 0, 1, 0, 1);
			// Written to the field, so unlike the ChCatType setter this raises no TypeChanged.
			this.cattype = 0;
			this.status = DSGVModelDataStatus.Normal;
		}

		public override void InitComponentEnx()
		{
		}

		public override object GetControlTemplate()
		{
			return null;
		}

		/// <summary>
		/// Explicit add and remove over a private delegate field let Dispose drop all subscribers
		/// by setting the field to null.
		/// </summary>
		private EventHandler onTypeChanged;
		public event EventHandler TypeChanged
		{
			add
			{
				this.onTypeChanged += value;
			}
			remove
			{
				this.onTypeChanged -= value;
			}
		}

		protected virtual void OnTypeChanged(EventArgs e)
		{
			if (this.onTypeChanged != null) this.onTypeChanged(this, e);
		}

		private EventHandler onRScaleChanged;
		public event EventHandler RScaleChanged
		{
			add
			{
				this.onRScaleChanged += value;
			}
			remove
			{
				this.onRScaleChanged -= value;
			}
		}

		protected virtual void OnRScaleChanged(EventArgs e)
		{
			if (this.onRScaleChanged != null) this.onRScaleChanged(this, e);
		}


		private EventHandler onOScaleChanged;
		public event EventHandler OScaleChanged
		{
			add
			{
				this.onOScaleChanged += value;
			}
			remove
			{
				this.onOScaleChanged -= value;
			}
		}

		protected virtual void OnOScaleChanged(EventArgs e)
		{
			if (this.onOScaleChanged != null) this.onOScaleChanged(this, e);
		}

		/// <summary>
		/// Contains no await, so it runs to completion synchronously on the thread that raised the
		/// cube's Changed event.
		/// </summary>
		private async void rScale_Changed(object sender, EventArgs e)
		{
			this.OnRScaleChanged(e);
		}

		private async void oScale_Changed(object sender, EventArgs e)
		{
			this.OnOScaleChanged(e);
		}

		/// <summary>
		/// Rejects the sentinel, NaN and both infinities. When InvalidMin and InvalidMax differ,
		/// any value outside them is also rejected, with the bounds themselves allowed. For
		/// example, with 0 and 100, -1 and 101 are invalid and 0, 50 and 100 are valid.
		/// </summary>
		public virtual bool IsInvalidValue(double d)
		{
			if (d == this.invalid_value || double.IsNaN(d) ||
				d == double.NegativeInfinity || d == double.PositiveInfinity) return true;
			if (this.invalid_min != this.invalid_max)
			{
				if (d < this.invalid_min) return true;
				if (d > this.invalid_max) return true;
			}
			return false;
		}

		/// <summary>
		/// The base model holds no data, so all four channels report empty until a subclass
		/// overrides these.
		/// </summary>
		public virtual bool IsDataEmpty()
		{
			return true;
		}

		public virtual bool IsData1Empty()
		{
			return true;
		}

		public virtual bool IsData2Empty()
		{
			return true;
		}

		public virtual bool IsData3Empty()
		{
			return true;
		}

		/// <summary>
		/// Raw accessors take an integer element index, and the GetData family takes a double x;
		/// both return 0 here.
		/// </summary>
		public virtual double GetRawValue(long x)
		{
			return 0;
		}

		public virtual double GetRawValue1(long x)
		{
			return 0;
		}

		public virtual double GetRawValue2(long x)
		{
			return 0;
		}

		public virtual double GetRawValue3(long x)
		{
			return 0;
		}

		public virtual double GetData(double x)
		{
			return 0;
		}


		public virtual double GetData1(double x)
		{
			return 0;
		}

		public virtual double GetData2(double x)
		{
			return 0;
		}

		public virtual double GetData3(double x)
		{
			return 0;
		}

		/// <summary>
		/// A null or unrecognised value gives InvalidValue, and a boxed double is unboxed. An
		/// IDSData yields its element at (0, 0). A boxed int or float is not a double, so it also
		/// comes back as InvalidValue.
		/// </summary>
		public virtual double GetDoubleFromObj(object v)
		{
			if (v == null)
			{
				return this.InvalidValue;
			}
			if (v != null && v is double)
			{
				return (double)v;
			}
			if (v != null && v is IDSData)
			{
				return ((IDSData)v).GetValue(0, 0);
			}
			return this.InvalidValue;
		}

		/// <summary>
		/// Only index0 is used, and reading routes to GetRawValue, so subclasses change indexing by
		/// overriding that method. Assignments are ignored.
		/// </summary>
		public virtual double this[long index0, long index1 = 0, long index2 = 0, long index3 = 0]
		{
			get
			{
				return GetRawValue(index0);
			}
			set
			{
				// do nothing
			}
		}

		public DSScaleCube RScale
		{
			get
			{
				return this.rScale;
			}
			set
			{
				// Assigning the current cube again raises nothing. Removing before adding keeps
				// this model to a single subscription on the new cube. The change event fires even
				// when the new value is null.
				if (this.rScale != value)
				{
					this.rScale = value;

					if (this.rScale != null)
					{
						this.rScale.Changed -= new EventHandler(rScale_Changed);
						this.rScale.Changed += new EventHandler(rScale_Changed);
					}
					this.OnRScaleChanged(EventArgs.Empty);
				}
			}
		}

		public DSScaleCube OScale
		{
			get
			{
				return this.oScale;
			}
			set
			{
				if (this.oScale != value)
				{
					this.oScale = value;
					if (this.oScale != null)
					{
						this.oScale.Changed -= new EventHandler(oScale_Changed);
						this.oScale.Changed += new EventHandler(oScale_Changed);
					}
					this.OnOScaleChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// A new cube is built on each read, and both scales must be set, because they are read
		/// without a null check. For each axis, the scale is r.scale / o.scale and the offset is
		/// r.offset - o.offset * that ratio. For example, with r X=10 and XScale=2, and o X=4 and
		/// XScale=0.5, the ratio is 4 and the offset is 10 - 16 = -6. An o scale of 0 makes the
		/// division yield infinity or NaN.
		/// </summary>
		public DSScaleCube ROScale
		{
			get
			{
				return new DSScaleCube(this.rScale.X - this.oScale.X * this.rScale.XScale / this.oScale.XScale, this.rScale.XScale / this.oScale.XScale,
									   this.rScale.Y - this.oScale.Y * this.rScale.YScale / this.oScale.YScale, this.rScale.YScale / this.oScale.YScale,
									   this.rScale.Z - this.oScale.Z * this.rScale.ZScale / this.oScale.ZScale, this.rScale.ZScale / this.oScale.ZScale,
									   this.rScale.T - this.oScale.T * this.rScale.TScale / this.oScale.TScale, this.rScale.TScale / this.oScale.TScale,
									   this.rScale.V - this.oScale.V * this.rScale.VScale / this.oScale.VScale, this.rScale.VScale / this.oScale.VScale);
			}
		}

		public long Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				this.mode = value;
			}
		}

		/// <summary>
		/// TypeChanged is raised on every assignment, even when the value is unchanged. The Mode
		/// setter above raises nothing.
		/// </summary>
		public long ChCatType
		{
			get
			{
				return this.cattype;
			}
			set
			{
				this.cattype = value;
				this.OnTypeChanged(EventArgs.Empty);
			}
		}

		public long ChType1
		{
			get
			{
				return this.type1;
			}
			set
			{
				this.type1 = value;
				this.OnTypeChanged(EventArgs.Empty);
			}
		}


		public DSGVModelDataStatus Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public DSDataType RDataType { get { return this.rDataType; } set { this.rDataType = value; } }
		public int RDataType1 { get; set; }
		public int RDataType2 { get; set; }

		public double InvalidValue
		{
			get
			{
				return this.invalid_value;
			}
			set
			{
				this.invalid_value = value;
			}
		}

		public double InvalidMin
		{
			get
			{
				return this.invalid_min;
			}
			set
			{
				this.invalid_min = value;
			}
		}

		public double InvalidMax
		{
			get
			{
				return this.invalid_max;
			}
			set
			{
				this.invalid_max = value;
			}
		}

		public double Min
		{
			get
			{
				return this.min;
			}
			set
			{
				this.min = value;
			}
		}

		public double Max
		{
			get
			{
				return this.max;
			}
			set
			{
				this.max = value;
			}
		}

		/// <summary>
		/// Forwards to the virtual DataXSize, so an override there also changes what DataSize reads
		/// and writes.
		/// </summary>
		public long DataSize
		{
			get
			{
				return this.DataXSize;
			}
			set
			{
				this.DataXSize = value;
			}
		}

		public long Data1Size
		{
			get
			{
				return this.Data1XSize;
			}
			set
			{
				this.Data1XSize = value;
			}
		}

		public long Data2Size
		{
			get
			{
				return this.Data2XSize;
			}
			set
			{
				this.Data2XSize = value;
			}
		}

		public long Data3Size
		{
			get
			{
				return this.Data3XSize;
			}
			set
			{
				this.Data3XSize = value;
			}
		}

		public virtual long DataXSize
		{
			get
			{
				return this.dataXSize;
			}
			set
			{
				this.dataXSize = value;
			}
		}

		public virtual long Data1XSize
		{
			get
			{
				return this.data1XSize;
			}
			set
			{
				this.data1XSize = value;
			}
		}

		public virtual long Data2XSize
		{
			get
			{
				return this.data2XSize;
			}
			set
			{
				this.data2XSize = value;
			}
		}

		public virtual long Data3XSize
		{
			get
			{
				return this.data3XSize;
			}
			set
			{
				this.data3XSize = value;
			}
		}

		public double DataXScale
		{
			get
			{
				return dataXScale;
			}
			set
			{
				this.dataXScale = value;
			}
		}

		public double Data1XScale
		{
			get
			{
				return data1XScale;
			}
			set
			{
				this.data1XScale = value;
			}
		}

		public double Data2XScale
		{
			get
			{
				return data2XScale;
			}
			set
			{
				this.data2XScale = value;
			}
		}

		public double Data3XScale
		{
			get
			{
				return data3XScale;
			}
			set
			{
				this.data3XScale = value;
			}
		}

		/// <summary>
		/// Read-only; the channel types change only through the protected fields, as CopyTo and
		/// FromHashtable do.
		/// </summary>
		public DSDataType DataType
		{
			get
			{
				return dataType;
			}
		}

		public DSDataType Data1Type
		{
			get
			{
				return data1Type;
			}
		}

		public DSDataType Data2Type
		{
			get
			{
				return data2Type;
			}
		}

		public DSDataType Data3Type
		{
			get
			{
				return data3Type;
			}
		}

		#region ILVModelBase Members

		/// <summary>
		/// Always creates a base DSGVModelData whatever the runtime type, so a subclass needs its
		/// own override to get a copy of its own type.
		/// </summary>
		public virtual DSGVModelData Copy()
		{
			DSGVModelData d = new DSGVModelData();
			d = this.CopyTo(d);
			return d;
		}

		/// <summary>
		/// The cubes are duplicated with Copy, so the target never shares them with the source.
		/// Writing through the target's properties raises its RScaleChanged and OScaleChanged, and
		/// raises TypeChanged twice. The channel types are written to fields because their
		/// properties have no setter.
		/// </summary>
		public virtual DSGVModelData CopyTo(DSGVModelData g1)
		{
			DSGVModelData g0 = this;
			g1.RScale = (DSScaleCube)(g0.RScale == null ? null : g0.RScale.Copy());
			g1.OScale = (DSScaleCube)(g0.OScale == null ? null : g0.OScale.Copy());
			g1.Mode = g0.Mode;
			g1.ChCatType = g0.ChCatType;
			g1.ChType1 = g0.ChType1;
			g1.Status = g0.Status;
			g1.RDataType = g0.RDataType;
			g1.Min = g0.Min;
			g1.Max = g0.Max;
			g1.InvalidValue = g0.InvalidValue;
			g1.InvalidMin = g0.InvalidMin;
			g1.InvalidMax = g0.InvalidMax;
			g1.dataType = g0.dataType;
			g1.data1Type = g0.data1Type;
			g1.data2Type = g0.data2Type;
			g1.data3Type = g0.data3Type;
			g1.DataXSize = g0.DataXSize;
			g1.Data1XSize = g0.Data1XSize;
			g1.Data2XSize = g0.Data2XSize;
			g1.Data3XSize = g0.Data3XSize;
			g1.DataXScale = g0.DataXScale;
			g1.Data1XScale = g0.Data1XScale;
			g1.Data2XScale = g0.Data2XScale;
			g1.Data3XScale = g0.Data3XScale;

			return g1;
		}

		#endregion

		#region IDSHashtableSerializable Members

		/// <summary>
		/// The full runtime type name goes under ClassType, and enums are stored as ints. ChType1
		/// is written under the key Type1, and a missing cube is stored as null.
		/// </summary>
		public virtual DSHashtable ToHashtable()
		{
			DSHashtable ht = new DSHashtable();

			ht["ClassType"] = this.GetType().ToString();

			if (this.RScale != null) ht["RScale"] = this.RScale.ToHashtable();
			else ht["RScale"] = null;
			if (this.OScale != null) ht["OScale"] = this.OScale.ToHashtable();
			else ht["OScale"] = null;

			ht["Mode"] = this.Mode;
			ht["ChCatType"] = this.ChCatType;
			ht["Type1"] = this.ChType1;
			ht["Status"] = (int)this.Status;
			ht["RDataType"] = (int)this.RDataType;
			ht["Min"] = this.Min;
			ht["Max"] = this.Max;
			ht["InvalidValue"] = this.InvalidValue;
			ht["InvalidMin"] = this.InvalidMin;
			ht["InvalidMax"] = this.InvalidMax;
			ht["DataType"] = (int)this.dataType;
			ht["Data1Type"] = (int)this.data1Type;
			ht["Data2Type"] = (int)this.data2Type;
			ht["Data3Type"] = (int)this.data3Type;
			ht["DataXSize"] = this.DataXSize;
			ht["Data1XSize"] = this.Data1XSize;
			ht["Data2XSize"] = this.Data2XSize;
			ht["Data3XSize"] = this.Data3XSize;
			ht["DataXScale"] = this.DataXScale;
			ht["Data1XScale"] = this.Data1XScale;
			ht["Data2XScale"] = this.Data2XScale;
			ht["Data3XScale"] = this.Data3XScale;
			return ht;
		}

		/// <summary>
		/// Only keys that are present overwrite state, so an absent key keeps the current value. A
		/// null or non-table entry for a cube sets that cube to null. ChType1 is read from a
		/// ChType1 key when present, otherwise from Type1 as ToHashtable writes it.
		/// </summary>
		public virtual void FromHashtable(IDSHashtable ht)
		{
			if (ht == null) return;

			if (ht.ContainsKey("RScale"))
			{
				if (ht["RScale"] != null && ht["RScale"] is IDSHashtable)
				{ this.RScale = new DSScaleCube(); this.RScale.FromHashtable((IDSHashtable)ht["RScale"]); }
				else this.RScale = null;
			}
			if (ht.ContainsKey("OScale"))
			{
				if (ht["OScale"] != null && ht["OScale"] is IDSHashtable)
				{ this.OScale = new DSScaleCube(); this.OScale.FromHashtable((IDSHashtable)ht["OScale"]); }
				else this.OScale = null;
			}
			// Mode and the two type codes are read with ToInt and widened to long, while the sizes
			// below use ToInt64.
			if (ht.ContainsKey("Mode")) this.Mode = DSConvert.ToInt(ht["Mode"], 0);
			if (ht.ContainsKey("ChCatType")) this.ChCatType = DSConvert.ToInt(ht["ChCatType"], 0);
			if (ht.ContainsKey("ChType1")) this.ChType1 = DSConvert.ToInt(ht["ChType1"], 0);
			else if (ht.ContainsKey("Type1")) this.ChType1 = DSConvert.ToInt(ht["Type1"], 0);
			if (ht.ContainsKey("Status")) this.Status = (DSGVModelDataStatus)DSConvert.ToInt(ht["Status"], 0);
			if (ht.ContainsKey("RDataType")) this.RDataType = (DSDataType)DSConvert.ToInt(ht["RDataType"], 0);
			if (ht.ContainsKey("Min")) this.Min = DSConvert.ToDouble(ht["Min"], 0);
			if (ht.ContainsKey("Max")) this.Max = DSConvert.ToDouble(ht["Max"], 0);
			if (ht.ContainsKey("InvalidValue")) this.InvalidValue = DSConvert.ToDouble(ht["InvalidValue"], 0);
			if (ht.ContainsKey("InvalidMin")) this.InvalidMin = DSConvert.ToDouble(ht["InvalidMin"], 0);
			if (ht.ContainsKey("InvalidMax")) this.InvalidMax = DSConvert.ToDouble(ht["InvalidMax"], 0);
			if (ht.ContainsKey("DataType")) dataType = (DSDataType)DSConvert.ToInt(ht["DataType"], 0);
			if (ht.ContainsKey("Data1Type")) data1Type = (DSDataType)DSConvert.ToInt(ht["Data1Type"], 0);
			if (ht.ContainsKey("Data2Type")) data2Type = (DSDataType)DSConvert.ToInt(ht["Data2Type"], 0);
			if (ht.ContainsKey("Data3Type")) data3Type = (DSDataType)DSConvert.ToInt(ht["Data3Type"], 0);
			// Sizes go through the virtual properties, so subclass overrides of DataXSize and the
			// others apply when loading.
			if (ht.ContainsKey("DataXSize")) this.DataXSize = DSConvert.ToInt64(ht["DataXSize"], 0);
			if (ht.ContainsKey("Data1XSize")) this.Data1XSize = DSConvert.ToInt64(ht["Data1XSize"], 0);
			if (ht.ContainsKey("Data2XSize")) this.Data2XSize = DSConvert.ToInt64(ht["Data2XSize"], 0);
			if (ht.ContainsKey("Data3XSize")) this.Data3XSize = DSConvert.ToInt64(ht["Data3XSize"], 0);
			if (ht.ContainsKey("DataXScale")) dataXScale = DSConvert.ToDouble(ht["DataXScale"], 0);
			if (ht.ContainsKey("Data1XScale")) data1XScale = DSConvert.ToDouble(ht["Data1XScale"], 0);
			if (ht.ContainsKey("Data2XScale")) data2XScale = DSConvert.ToDouble(ht["Data2XScale"], 0);
			if (ht.ContainsKey("Data3XScale")) data3XScale = DSConvert.ToDouble(ht["Data3XScale"], 0);
		}

		#endregion

	}
}
