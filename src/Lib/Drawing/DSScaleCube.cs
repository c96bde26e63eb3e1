/*
 * Extends a cube shape with five axis label strings (X, Y, Z, T, V) and carries them through
 * copying and hashtable serialization. Copy makes a fresh instance and passes it to CopyTo, which
 * lets the base copy its own state before adding the labels. ToHashtable and FromHashtable
 * likewise run the base first. A point type that adds a value V to a three-coordinate point sits
 * alongside it.
 */
using System;


namespace GALRALIX.Lib.Drawing
{
   public class DSScaleCube : DSCube1
   {
      /// <summary>
      /// Labels start empty rather than null, so a cube built by any constructor here reports empty
      /// strings until they are set.
      /// </summary>
      string xLabel = "";
      string yLabel = "";
      string zLabel = "";
      string tLabel = "";
      string vLabel = "";

      public DSScaleCube()
      {
      }



      public DSScaleCube(double x1, double xSize1, double y1, double ySize1)
         : base(x1, y1, xSize1, ySize1)
      {
      }

      public DSScaleCube(DSRectangle re)
         : base(re)
      {
      }

      public DSScaleCube(double x1, double xSize1, double y1, double ySize1, double z1, double zSize1, double t1, double tSize1, double v1, double vSize1)
         : base(x1, xSize1, y1, ySize1, z1, zSize1, t1, tSize1, v1, vSize1)
      {
      }

      public DSScaleCube(DSCube cu)
         : base(cu)
      {
      }
      /// <summary>
      /// The cast selects the DSCube1 overload of the base constructor; the source's labels are not
      /// copied here, only by CopyTo.
      /// </summary>
      public DSScaleCube(DSScaleCube cu)
         : base((DSCube1)cu)
      {
      }
      public override DSCube1 Copy()
      {
         return this.CopyTo(new DSScaleCube());
      }
      public override DSCube1 CopyTo(DSCube1 cu2)
      {
         if (cu2 == null)
            return null;
         // The base copy runs first. The result must be a DSScaleCube or the cast below throws,
         // which holds when Copy supplies the target.
         cu2 = base.CopyTo(cu2);
         DSScaleCube cu1 = (DSScaleCube)cu2;
         cu1.XLabel = this.XLabel;
         cu1.YLabel = this.YLabel;
         cu1.ZLabel = this.ZLabel;
         cu1.TLabel = this.TLabel;
         cu1.VLabel = this.VLabel;
         return cu1;
      }
      public string XLabel
      {
         get { return xLabel; }
         set { xLabel = value; }
      }
      public string YLabel
      {
         get { return yLabel; }
         set { yLabel = value; }
      }
      public string ZLabel
      {
         get { return zLabel; }
         set { zLabel = value; }
      }
      public string TLabel
      {
         get { return tLabel; }
         set { tLabel = value; }
      }
      public string VLabel
      {
         get { return vLabel; }
         set { vLabel = value; }
      }

      public override GALRALIX.Lib.Utils.DSHashtable ToHashtable()
      {
         GALRALIX.Lib.Utils.DSHashtable cht = base.ToHashtable();
         // Overwrites the type name the base wrote with the runtime type, so a subclass records
         // its own name.
         cht["ClassType"] = this.GetType().ToString();
         cht["XLabel"] = XLabel;
         cht["YLabel"] = YLabel;
         cht["ZLabel"] = ZLabel;
         cht["TLabel"] = TLabel;
         cht["VLabel"] = VLabel;
         return cht;
      }

      public override void FromHashtable(GALRALIX.Lib.Utils.IDSHashtable ht)
      {
         // The base receives the table before the null check. For the labels, keys absent from the
         // table leave the current values unchanged.
         base.FromHashtable(ht);
         if (ht == null)
            return;
         if (ht.ContainsKey("XLabel"))
            this.XLabel = GALRALIX.Lib.Utils.DSConvert.GetString(ht["XLabel"]);
         if (ht.ContainsKey("YLabel"))
            this.YLabel = GALRALIX.Lib.Utils.DSConvert.GetString(ht["YLabel"]);
         if (ht.ContainsKey("ZLabel"))
            this.ZLabel = GALRALIX.Lib.Utils.DSConvert.GetString(ht["ZLabel"]);
         if (ht.ContainsKey("TLabel"))
            this.TLabel = GALRALIX.Lib.Utils.DSConvert.GetString(ht["TLabel"]);
         if (ht.ContainsKey("VLabel"))
            this.VLabel = GALRALIX.Lib.Utils.DSConvert.GetString(ht["VLabel"]);
      }
   }
   public class DSPointValue : DSPoint
   {
      public double V;
      public DSPointValue(double x, double y, double z)
         : base(x, y, z)
      {
         V = 0;
      }
      public DSPointValue(double x, double y, double z, double v)
         : base(x, y, z)
      {
         V = v;
      }
      public DSPointValue()
      {
         V = 0;
      }
   }
}
