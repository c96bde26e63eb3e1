/*
 * Holds a box over six axes (X, Y, Z, T, F, V). Each axis has a position, a signed size, a scale
 * and a Min/Max limit pair, and Changed is raised whenever a setter actually alters one of them.
 * The position, size, scale and limit setters and the paired Set*s methods all funnel through
 * OnChanged. OnChanged first runs DoValueCheck, so when ValueCheck is on the limits are enforced
 * before any subscriber sees the new state. DoValueCheck writes fields directly, so its
 * corrections never raise further events. CopyTo, CompareTo and the hashtable pair move state
 * between instances and a DSHashtable.
 */
using System;

using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Drawing
{
	/// <summary>
	/// Описывает прямоугольник с указанием масштаба и диапазона допустимых размеров.
	/// </summary>
	public class DSCube : IDSHashtableSerializable
	{
		/// <summary>
		/// Backing delegate for the Changed event; null until a handler is added.
		/// </summary>
		private EventHandler onChanged;
		/// <summary>
		/// Position, signed size and scale per axis. Scales start at 1, so a default instance is
		/// unscaled, and ToHashtable treats 1 as the value not worth storing.
		/// </summary>
		private double x;
		private double xSize;
		private double xScale = 1.0;
		private double y;
		private double ySize;
		private double yScale = 1.0;
		private double z;
		private double zSize;
		private double zScale = 1.0;
		private double t;
		private double tSize;
		private double tScale = 1.0;
		private double f;
		private double fSize;
		private double fScale = 1.0;
		private double v;
		private double vSize;
		private double vScale = 1.0;
		/// <summary>
		/// When false, DoValueCheck does nothing, so the Min/Max fields below have no effect.
		/// </summary>
		private bool valueCheck;
		/// <summary>
		/// Per-axis limits read only by DoValueCheck. They default to 0, so turning ValueCheck on
		/// before setting them pins every axis to position 0 with size 0 on the next change.
		/// </summary>
		private double xMin;
		private double xMax;
		private double yMin;
		private double yMax;
		private double zMin;
		private double zMax;
		private double tMin;
		private double tMax;
		private double fMin;
		private double fMax;
		private double vMin;
		private double vMax;

		/// <summary>
		/// Leaves every position, size and limit at 0 and every scale at 1 from the field
		/// initializers. Copy and the copy constructor use this as a blank target.
		/// </summary>
		public DSCube() {}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public DSCube(double x1,double xSize1,double y1,double ySize1)
		{
			// Only X and Y come from the arguments; the other four axes get position and size 0,
			// and all scales are reset to 1.
			this.x=x1; this.y=y1; this.z=0; this.t=0; this.f=0;this.v=0;
			this.xSize=xSize1; this.xScale=1;
			this.ySize=ySize1; this.yScale=1;
			this.zSize=0; this.zScale=1;
			this.tSize=0; this.tScale=1;
			this.fSize=0; this.fScale=1;
			this.vSize=0; this.vScale=1;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public DSCube(DSRectangle re)
		{
			// Takes X and Y as positions and Width and Height as sizes; a null rectangle throws on
			// the first property read.
			this.x=re.X; this.y=re.Y; this.z=0; this.t=0; this.f=0;this.v=0;
			this.xSize=re.Width; this.xScale=1;
			this.ySize=re.Height; this.yScale=1;
			this.zSize=0; this.zScale=1;
			this.tSize=0; this.tScale=1;
			this.fSize=0; this.fScale=1;
			this.vSize=0; this.vScale=1;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public DSCube(double x1,double xSize1,double y1,double ySize1,double z1,double zSize1)
		{
			// Same as the two-axis form, plus position and size for Z.
			this.x=x1; this.y=y1; this.z=z1; this.t=0; this.f=0;this.v=0;
			this.xSize=xSize1; this.xScale=1;
			this.ySize=ySize1; this.yScale=1;
			this.zSize=zSize1; this.zScale=1;
			this.tSize=0; this.tScale=1;
			this.fSize=0; this.fScale=1;
			this.vSize=0; this.vScale=1;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public DSCube(double x1,double xSize1,double y1,double ySize1,double z1,double zSize1,double t1,double tSize1)
		{
			// Sets the first four axes from the arguments; F and V keep their field defaults of 0
			// with scale 1.
			this.x=x1; this.y=y1; this.z=z1; this.t=t1;
			this.xSize=xSize1; this.xScale=1;
			this.ySize=ySize1; this.yScale=1;
			this.zSize=zSize1; this.zScale=1;
			this.tSize=tSize1; this.tScale=1;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public DSCube(DSCube cu) {if(cu!=null)cu.CopyTo(this);}

		/// <summary>
		/// Создает копию объекта.
		/// </summary>
		virtual public DSCube Copy()
		{
			// The fresh instance is filled through CopyTo, so the copy carries positions, sizes,
			// scales and limits but not ValueCheck or Changed subscribers.
			return this.CopyTo(new DSCube());
		}

		/// <summary>
		/// Копирует все свойствадынного объекта в другой объект.
		/// </summary>
		virtual public DSCube CopyTo(DSCube cu1)
		{
			DSCube cu0=this;
			if(cu0==null)return null;
			// A null target yields null instead of throwing.
			if(cu1==null)return null;
			// Target fields are assigned directly rather than through its setters, so the target
			// raises no Changed event and runs no DoValueCheck during the copy.
			cu1.x=cu0.X; cu1.y=cu0.Y; cu1.z=cu0.Z; cu1.t=cu0.T;cu1.f=cu0.F;cu1.v=cu0.V;
			cu1.xSize=cu0.XSize; cu1.xScale=cu0.XScale;
			cu1.ySize=cu0.YSize; cu1.yScale=cu0.YScale;
			cu1.zSize=cu0.ZSize; cu1.zScale=cu0.ZScale;
			cu1.tSize=cu0.TSize; cu1.tScale=cu0.TScale;
			cu1.fSize=cu0.FSize; cu1.fScale=cu0.FScale;
			cu1.vSize=cu0.VSize; cu1.vScale=cu0.VScale;
			cu1.xMin=cu0.XMin; cu1.yMin=cu0.YMin; cu1.zMin=cu0.ZMin; cu1.tMin=cu0.TMin;cu1.fMin=cu0.FMin;cu1.vMin=cu0.VMin;
			cu1.xMax=cu0.XMax; cu1.yMax=cu0.YMax; cu1.zMax=cu0.ZMax; cu1.tMax=cu0.TMax;cu1.fMax=cu0.FMax;cu1.vMax=cu0.VMax;
			return cu1;
		}

		/// <returns>
		/// true - были внесены поправки.
		/// </returns>
		public bool DoValueCheck()
		{
			// Returns true if any field was corrected. Per axis, in order: a Max below Min is
			// raised to Min; a size whose magnitude exceeds the range is shrunk to the range
			// width, keeping its sign; the position is clamped into [Min, Max]; then the position
			// is shifted so that position plus size also lies in the range.
			bool ok=false;
			if(valueCheck)
			{
				// Example with xMin=0, xMax=10, xSize=-15, x=3: the size becomes 10*(15/-15) = -10
				// and x stays 3. Then 3+(-10) = -7 is below 0 with a negative size, so x moves to
				// 0-(-10) = 10, giving a span from 10 down to 0.
				if(xMax<xMin){xMax=xMin; ok=true;}
				if(xSize!=0)
				{
					// Math.Abs(xSize)/xSize is +1 or -1; the xSize!=0 guard above keeps it from
					// dividing by zero.
					if(Math.Abs(xSize)>(xMax-xMin)) {xSize=(xMax-xMin)*(Math.Abs(xSize)/xSize); ok=true;}
				}
				if(x<xMin)  {x=xMin; ok=true;}
				if(x>xMax)  {x=xMax; ok=true;}
				// Positive size: with xMax=10, xSize=4 and x=8, the edge 12 overflows, so x
				// becomes 6. The size was already capped to the range, so the shifted x stays at
				// or above xMin.
				if((x+xSize)>xMax && xSize>0){x=xMax-xSize; ok=true;}
				if((x+xSize)<xMin && xSize<0){x=xMin-xSize; ok=true;}
				// Y, Z, T, F and V repeat the same four steps independently; no axis affects
				// another.
				if(yMax<yMin){yMax=yMin; ok=true;}
				if(ySize!=0)
				{
					if(Math.Abs(ySize)>(yMax-yMin)) {ySize=(yMax-yMin)*(Math.Abs(ySize)/ySize); ok=true;}
				}
				if(y<yMin)  {y=yMin; ok=true;}
				if(y>yMax)  {y=yMax; ok=true;}
				if((y+ySize)>yMax && ySize>0){y=yMax-ySize; ok=true;}
				if((y+ySize)<yMin && ySize<0){y=yMin-ySize; ok=true;}
				if(zMax<zMin){zMax=zMin; ok=true;}
				if(zSize!=0)
				{
					if(Math.Abs(zSize)>(zMax-zMin)) {zSize=(zMax-zMin)*(Math.Abs(zSize)/zSize); ok=true;}
				}
				if(z<zMin)  {z=zMin; ok=true;}
				if(z>zMax)  {z=zMax; ok=true;}
				if((z+zSize)>zMax && zSize>0){z=zMax-zSize; ok=true;}
				if((z+zSize)<zMin && zSize<0){z=zMin-zSize; ok=true;}
				if(tMax<tMin){tMax=tMin; ok=true;}
				if(tSize!=0)
				{
					if(Math.Abs(tSize)>(tMax-tMin)) {tSize=(tMax-tMin)*(Math.Abs(tSize)/tSize); ok=true;}
				}
				if(t<tMin)  {t=tMin; ok=true;}
				if(t>tMax)  {t=tMax; ok=true;}
				if((t+tSize)>tMax && tSize>0){t=tMax-tSize; ok=true;}
				if((t+tSize)<tMin && tSize<0){t=tMin-tSize; ok=true;}
				if(fMax<fMin){fMax=fMin; ok=true;}
				if(fSize!=0)
				{
					if(Math.Abs(fSize)>(fMax-fMin)) {fSize=(fMax-fMin)*(Math.Abs(fSize)/fSize); ok=true;}
				}
				if(f<fMin)  {f=fMin; ok=true;}
				if(f>fMax)  {f=fMax; ok=true;}
				if((f+fSize)>fMax && fSize>0){f=fMax-fSize; ok=true;}
				if((f+fSize)<fMin && fSize<0){f=fMin-fSize; ok=true;}
				if(vMax<vMin){vMax=vMin; ok=true;}
				if(vSize!=0)
				{
					if(Math.Abs(vSize)>(vMax-vMin)) {vSize=(vMax-vMin)*(Math.Abs(vSize)/vSize); ok=true;}
				}
				if(v<vMin)  {v=vMin; ok=true;}
				if(v>vMax)  {v=vMax; ok=true;}
				if((v+vSize)>vMax && vSize>0){v=vMax-vSize; ok=true;}
				if((v+vSize)<vMin && vSize<0){v=vMin-vSize; ok=true;}
			}
			return ok;
		}

		/// <summary>
		/// Сравнивает объект с другим объектом.
		/// </summary>
		/// <returns>
		/// true - одинаковые объекты.
		/// </returns>
		virtual public bool CompareTo(DSCube cu)
		{
			// Uses exact double equality on positions, sizes and scales only. Limits and
			// ValueCheck are not compared, so cubes differing only in Min/Max count as equal.
			if(this.x!=cu.X)return false;
			if(this.y!=cu.Y)return false;
			if(this.z!=cu.Z)return false;
			if(this.t!=cu.T)return false;
			if(this.f!=cu.F)return false;
			if(this.v!=cu.V)return false;
			if(this.xSize!=cu.XSize)return false;
			if(this.ySize!=cu.YSize)return false;
			if(this.zSize!=cu.ZSize)return false;
			if(this.tSize!=cu.TSize)return false;
			if(this.fSize!=cu.FSize)return false;
			if(this.vSize!=cu.VSize)return false;
			if(this.xScale!=cu.XScale)return false;
			if(this.yScale!=cu.YScale)return false;
			if(this.zScale!=cu.ZScale)return false;
			if(this.tScale!=cu.TScale)return false;
			if(this.fScale!=cu.FScale)return false;
			if(this.vScale!=cu.VScale)return false;
			return true;
		}


		#region СОБЫТИЯ

		/// <summary>
		/// Explicit accessors route subscriptions to onChanged, which OnChanged invokes.
		/// </summary>
		public event EventHandler Changed
		{
			add    {onChanged+=value;}
			remove {onChanged-=value;}
		}


		virtual public void OnChanged(EventArgs e)
		{
			// Limits are enforced before subscribers run, so handlers see corrected values. The
			// event fires even when DoValueCheck changed nothing or ValueCheck is off.
			this.DoValueCheck();
			if(this.onChanged!=null)this.onChanged(this,e);
		}

		#endregion


		#region СВОЙСТВА

		public double X
		{
			get{return x;}
			set
			{
				// Assigning an equal value is ignored and raises no event. The old value is passed
				// with the property name into the event arguments. DoValueCheck may still alter
				// the new value before handlers run, so reading X back can give something other
				// than what was assigned.
				if(x!=value)
				{
					double x0=x; x=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("X",x0));
				}
			}
		}

		/// <summary>
		/// Size is signed. A negative size spans downward from the position, which is how
		/// DoValueCheck's negative-size branches treat it.
		/// </summary>
		public double XSize
		{
			get{return xSize;}
			set
			{
				if(xSize!=value)
				{
					double xSize0=xSize; xSize=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("XSize",xSize0));
				}
			}
		}

		public void SetXs(double x1,double xSize1,bool? forse_event=null)
		{
			// With forse_event null, if both values differ, both are set and one combined X/XSize
			// event is raised. If only one differs, only that one is set, with its own event; if
			// neither differs, nothing happens. True sets both and raises the combined event even
			// when nothing differs. False with both differing sets them without raising anything
			// or running DoValueCheck, yet if only one differs the else branches below still raise
			// its event.
			if((x!=x1 && xSize!=xSize1) || forse_event==true)
			{
				double x0=x,xSize0=xSize; x=x1; xSize=xSize1;
				if(forse_event!=false)
				{
					this.OnChanged(DSCubeChangeEventArgs.Create("X",x0, "XSize",xSize0));
				}
			}
			else
				if(xSize!=xSize1)
				{
					double xSize0=xSize; xSize=xSize1;
					this.OnChanged(DSCubeChangeEventArgs.Create("XSize",xSize0));
				}
				else
					if(x!=x1)
					{
						double x0=x; x=x1;
						this.OnChanged(DSCubeChangeEventArgs.Create("X",x0));
					}
		}

		/// <summary>
		/// DoValueCheck does not read scales, so changing one only raises Changed.
		/// </summary>
		public double XScale
		{
			get{return xScale;}
			set
			{
				if(xScale!=value)
				{
					double xScale0=xScale; xScale=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("XScale",xScale0));
				}
			}
		}

		public double Y
		{
			get{return y;}
			set
			{
				if(y!=value)
				{
					double y0=y; y=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("Y",y0));
				}
			}
		}

		public double YSize
		{
			get{return ySize;}
			set
			{
				if(ySize!=value)
				{
					double ySize0=ySize; ySize=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("YSize",ySize0));
				}
			}
		}

		/// <summary>
		/// Same branching as SetXs, applied to Y and YSize.
		/// </summary>
		public void SetYs(double y1,double ySize1,bool? forse_event=null)
		{
			if((y!=y1 && ySize!=ySize1) || forse_event==true)
			{
				double y0=y,ySize0=ySize; y=y1; ySize=ySize1;
				if(forse_event!=false)
				{
					this.OnChanged(DSCubeChangeEventArgs.Create("Y",y0, "YSize",ySize0));
				}
			}
			else
				if(ySize!=ySize1)
				{
					double ySize0=ySize; ySize=ySize1;
					this.OnChanged(DSCubeChangeEventArgs.Create("YSize",ySize0));
				}
				else
					if(y!=y1)
					{
						double y0=y; y=y1;
						this.OnChanged(DSCubeChangeEventArgs.Create("Y",y0));
					}
		}

		public double YScale
		{
			get{return yScale;}
			set
			{
				if(yScale!=value)
				{
					double yScale0=yScale; yScale=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("YScale",yScale0));
				}
			}
		}

		public double Z
		{
			get{return z;}
			set
			{
				if(z!=value)
				{
					double z0=z; z=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("Z",z0));
				}
			}
		}

		public double ZSize
		{
			get{return zSize;}
			set
			{
				if(zSize!=value)
				{
					double zSize0=zSize; zSize=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("ZSize",zSize0));
				}
			}
		}

		/// <summary>
		/// Same branching as SetXs, applied to Z and ZSize.
		/// </summary>
		public void SetZs(double z1,double zSize1,bool? forse_event=null)
		{
			if((z!=z1 && zSize!=zSize1) || forse_event==true)
			{
				double z0=z,zSize0=zSize; z=z1; zSize=zSize1;
				if(forse_event!=false)
				{
					this.OnChanged(DSCubeChangeEventArgs.Create("Z",z0, "ZSize",zSize0));
				}
			}
			else
				if(zSize!=zSize1)
				{
					double zSize0=zSize; zSize=zSize1;
					this.OnChanged(DSCubeChangeEventArgs.Create("ZSize",zSize0));
				}
				else
					if(z!=z1)
					{
						double z0=z; z=z1;
						this.OnChanged(DSCubeChangeEventArgs.Create("Z",z0));
					}
		}

		public double ZScale
		{
			get{return zScale;}
			set
			{
				if(zScale!=value)
				{
					double zScale0=zScale; zScale=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("ZScale",zScale0));
				}
			}
		}

		/// <summary>
		/// Same branching as SetXs, applied to T and TSize.
		/// </summary>
		public void SetTs(double t1,double tSize1,bool? forse_event=null)
		{
			if((t!=t1 && tSize!=tSize1) || forse_event==true)
			{
				double t0=t,tSize0=tSize; t=t1; tSize=tSize1;
				if(forse_event!=false)
				{
					this.OnChanged(DSCubeChangeEventArgs.Create("T",t0, "TSize",tSize0));
				}
			}
			else
				if(tSize!=tSize1)
				{
					double tSize0=tSize; tSize=tSize1;
					this.OnChanged(DSCubeChangeEventArgs.Create("TSize",tSize0));
				}
				else
					if(t!=t1)
					{
						double t0=t; t=t1;
						this.OnChanged(DSCubeChangeEventArgs.Create("T",t0));
					}
		}

		public double T
		{
			get{return t;}
			set
			{
				if(t!=value)
				{
					double t0=t; t=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("T",t0));
				}
			}
		}

		public double TSize
		{
			get{return tSize;}
			set
			{
				if(tSize!=value)
				{
					double zSize0=tSize; tSize=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("TSize",zSize0));
				}
			}
		}

		public double TScale
		{
			get{return tScale;}
			set
			{
				if(tScale!=value)
				{
					double tScale0=tScale; tScale=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("TScale",tScale0));
				}
			}
		}

		public double F
		{
			get{return f;}
			set
			{
				if(f!=value)
				{
					double f0=f; f=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("F",f0));
				}
			}
		}

		public double FSize
		{
			get{return fSize;}
			set
			{
				if(fSize!=value)
				{
					double zSize0=fSize; fSize=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("FSize",zSize0));
				}
			}
		}

		public double FScale
		{
			get{return fScale;}
			set
			{
				if(fScale!=value)
				{
					double fScale0=fScale; fScale=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("FScale",fScale0));
				}
			}
		}
		

		public double V
		{
			get{return v;}
			set
			{
				if(v!=value)
				{
					double v0=v; v=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("V",v0));
				}
			}
		}

		public double VSize
		{
			get{return vSize;}
			set
			{
				if(vSize!=value)
				{
					double vSize0=vSize; vSize=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("VSize",vSize0));
				}
			}
		}

		public double VScale
		{
			get{return vScale;}
			set
			{
				if(vScale!=value)
				{
					double vScale0=vScale; vScale=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("VScale",vScale0));
				}
			}
		}

		/// <summary>
		/// With ValueCheck on, changing a limit re-clamps at once, and each intermediate state is
		/// clamped. Moving the range 0..10 to 20..30 by setting XMin first raises xMax to 20 and
		/// drags x to 20 before XMax=30 arrives.
		/// </summary>
		public double XMin
		{
			get{return xMin;}
			set
			{
				if(xMin!=value)
				{
					double xMin0=xMin; xMin=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("XMin",xMin0));
				}
			}
		}

		public double XMax
		{
			get{return xMax;}
			set
			{
				if(xMax!=value)
				{
					double xMax0=xMax; xMax=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("XMax",xMax0));
				}
			}
		}

		public double YMin
		{
			get{return yMin;}
			set
			{
				if(yMin!=value)
				{
					double yMin0=yMin; yMin=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("YMin",yMin0));
				}
			}
		}

		public double YMax
		{
			get{return yMax;}
			set
			{
				if(yMax!=value)
				{
					double yMax0=yMax; yMax=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("YMax",yMax0));
				}
			}
		}

		public double ZMin
		{
			get{return zMin;}
			set
			{
				if(zMin!=value)
				{
					double zMin0=zMin; zMin=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("ZMin",zMin0));
				}
			}
		}

		public double ZMax
		{
			get{return zMax;}
			set
			{
				if(zMax!=value)
				{
					double zMax0=zMax; zMax=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("ZMax",zMax0));
				}
			}
		}

		public double TMin
		{
			get{return tMin;}
			set
			{
				if(tMin!=value)
				{
					double tMin0=tMin; tMin=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("TMin",tMin0));
				}
			}
		}

		public double TMax
		{
			get{return tMax;}
			set
			{
				if(tMax!=value)
				{
					double tMax0=tMax; tMax=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("TMax",tMax0));
				}
			}
		}

		public double FMin
		{
			get{return fMin;}
			set
			{
				if(fMin!=value)
				{
					double fMin0=fMin; fMin=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("FMin",fMin0));
				}
			}
		}

		public double FMax
		{
			get{return fMax;}
			set
			{
				if(fMax!=value)
				{
					double fMax0=fMax; fMax=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("FMax",fMax0));
				}
			}
		}

		public double VMin
		{
			get{return vMin;}
			set
			{
				if(vMin!=value)
				{
					double vMin0=vMin; vMin=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("VMin",vMin0));
				}
			}
		}

		public double VMax
		{
			get{return vMax;}
			set
			{
				if(vMax!=value)
				{
					double vMax0=vMax; vMax=value;
					this.OnChanged(DSCubeChangeEventArgs.Create("VMax",vMax0));
				}
			}
		}

		/// <summary>
		/// A plain setter: switching it on raises no event and clamps nothing until the next change
		/// goes through OnChanged, or DoValueCheck is called directly.
		/// </summary>
		public bool ValueCheck
		{
			get{return valueCheck;}
			set{valueCheck=value;}
		}

		#endregion


		#region НАРАБОТКИ

		override public String ToString()
		{
			// Lists position, size and scale for X, Y, Z and V, using the current culture's number
			// format.
			return "X="+this.X.ToString()+";Y="+this.Y.ToString()+";Z="+this.Z.ToString()+";V="+this.V.ToString()+
				   ";XSize="+this.XSize.ToString()+";YSize="+this.YSize.ToString()+";ZSize="+this.ZSize.ToString()+";VSize="+this.VSize.ToString()+
				   ";XScale="+this.XScale.ToString()+";YScale="+this.YScale.ToString()+";ZScale="+this.ZScale.ToString()+";VScale="+this.VScale.ToString();
		}

		virtual public DSHashtable ToHashtable()
		{
			DSHashtable ht=new DSHashtable();
			// GetType() records the runtime type, so a derived class stores its own name;
			// FromHashtable does not read this key.
			ht["ClassType"]=this.GetType().ToString();
			// Values equal to the field defaults (0, or 1 for scales) are omitted. FromHashtable
			// skips absent keys, so reading into a new DSCube restores them, while reading into an
			// existing one keeps its current values for those keys.
			if(this.X!=0) ht["X"]=this.X;
			if(this.XSize!=0) ht["XSize"]=this.XSize;
			if(this.XScale!=1) ht["XScale"]=this.XScale;
			if(this.XMin!=0) ht["XMin"]=this.XMin;
			if(this.XMax!=0) ht["XMax"]=this.XMax;
			if(this.Y!=0) ht["Y"]=this.Y;
			if(this.YSize!=0) ht["YSize"]=this.YSize;
			if(this.YScale!=1) ht["YScale"]=this.YScale;
			if(this.YMin!=0) ht["YMin"]=this.YMin;
			if(this.YMax!=0) ht["YMax"]=this.YMax;
			if(this.Z!=0) ht["Z"]=this.Z;
			if(this.ZSize!=0) ht["ZSize"]=this.ZSize;
			if(this.ZScale!=1) ht["ZScale"]=this.ZScale;
			if(this.ZMin!=0) ht["ZMin"]=this.ZMin;
			if(this.ZMax!=0) ht["ZMax"]=this.ZMax;
			if(this.T!=0) ht["T"]=this.T;
			if(this.TSize!=0) ht["TSize"]=this.TSize;
			if(this.TScale!=1) ht["TScale"]=this.TScale;
			if(this.TMin!=0) ht["TMin"]=this.TMin;
			if(this.TMax!=0) ht["TMax"]=this.TMax;
			if(this.F!=0) ht["F"]=this.F;
			if(this.FSize!=0) ht["FSize"]=this.FSize;
			if(this.FScale!=1) ht["FScale"]=this.FScale;
			if(this.FMin!=0) ht["FMin"]=this.FMin;
			if(this.FMax!=0) ht["FMax"]=this.FMax;
			if(this.V!=0) ht["V"]=this.V;
			if(this.VSize!=0) ht["VSize"]=this.VSize;
			if(this.VScale!=1) ht["VScale"]=this.VScale;
			if(this.VMin!=0) ht["VMin"]=this.VMin;
			if(this.VMax!=0) ht["VMax"]=this.VMax;
			// ValueCheck is always written, even when false.
			ht["ValueCheck"]=this.ValueCheck;
			return ht;
		}

		virtual public void FromHashtable(IDSHashtable ht)
		{
			// A null table leaves the instance unchanged.
			if(ht==null)return;
			// Each key goes through its property setter, so every changed value raises Changed and
			// runs DoValueCheck. With ValueCheck already on, X is clamped against the old
			// XMin/XMax before the new limits are read.
			if(true==ht.ContainsKey("X"    )) this.X    =DSConvert.ToDouble(ht["X"    ],0);
			if(true==ht.ContainsKey("XSize")) this.XSize=DSConvert.ToDouble(ht["XSize"],0);
			if(true==ht.ContainsKey("XScale")) this.XScale=DSConvert.ToDouble(ht["XScale"],0);
			if(true==ht.ContainsKey("XMin" )) this.XMin =DSConvert.ToDouble(ht["XMin" ],0);
			if(true==ht.ContainsKey("XMax" )) this.XMax =DSConvert.ToDouble(ht["XMax" ],0);
			if(true==ht.ContainsKey("Y"    )) this.Y    =DSConvert.ToDouble(ht["Y"    ],0);
			if(true==ht.ContainsKey("YSize")) this.YSize=DSConvert.ToDouble(ht["YSize"],0);
			if(true==ht.ContainsKey("YScale")) this.YScale=DSConvert.ToDouble(ht["YScale"],0);
			if(true==ht.ContainsKey("YMin" )) this.YMin =DSConvert.ToDouble(ht["YMin" ],0);
			if(true==ht.ContainsKey("YMax" )) this.YMax =DSConvert.ToDouble(ht["YMax" ],0);
			if(true==ht.ContainsKey("Z"    )) this.Z    =DSConvert.ToDouble(ht["Z"    ],0);
			if(true==ht.ContainsKey("ZSize")) this.ZSize=DSConvert.ToDouble(ht["ZSize"],0);
			if(true==ht.ContainsKey("ZScale")) this.ZScale=DSConvert.ToDouble(ht["ZScale"],0);
			if(true==ht.ContainsKey("ZMin" )) this.ZMin =DSConvert.ToDouble(ht["ZMin" ],0);
			if(true==ht.ContainsKey("ZMax" )) this.ZMax =DSConvert.ToDouble(ht["ZMax" ],0);
			if(true==ht.ContainsKey("T"    )) this.T    =DSConvert.ToDouble(ht["T"    ],0);
			if(true==ht.ContainsKey("TSize")) this.TSize=DSConvert.ToDouble(ht["TSize"],0);
			if(true==ht.ContainsKey("TScale")) this.TScale=DSConvert.ToDouble(ht["TScale"],0);
			if(true==ht.ContainsKey("TMin" )) this.TMin =DSConvert.ToDouble(ht["TMin" ],0);
			if(true==ht.ContainsKey("TMax" )) this.TMax =DSConvert.ToDouble(ht["TMax" ],0);
			if(true==ht.ContainsKey("F"    )) this.F    =DSConvert.ToDouble(ht["F"    ],0);
			if(true==ht.ContainsKey("FSize")) this.FSize=DSConvert.ToDouble(ht["FSize"],0);
			if(true==ht.ContainsKey("FScale")) this.FScale=DSConvert.ToDouble(ht["FScale"],0);
			if(true==ht.ContainsKey("FMin" )) this.FMin =DSConvert.ToDouble(ht["FMin" ],0);
			if(true==ht.ContainsKey("FMax" )) this.FMax =DSConvert.ToDouble(ht["FMax" ],0);
			if(true==ht.ContainsKey("V"    )) this.V    =DSConvert.ToDouble(ht["V"    ],0);
			if(true==ht.ContainsKey("VSize")) this.VSize=DSConvert.ToDouble(ht["VSize"],0);
			if(true==ht.ContainsKey("VScale")) this.VScale=DSConvert.ToDouble(ht["VScale"],0);
			if(true==ht.ContainsKey("VMin" )) this.VMin =DSConvert.ToDouble(ht["VMin" ],0);
			if(true==ht.ContainsKey("VMax" )) this.VMax =DSConvert.ToDouble(ht["VMax" ],0);
			// ValueCheck is applied last, so any clamping during this load uses the flag the
			// instance had before the call, not the one in the table.
			if(true==ht.ContainsKey("ValueCheck"))  this.ValueCheck =DSConvert.ToBool(ht["ValueCheck"]);
		}

		#endregion
	}
}
