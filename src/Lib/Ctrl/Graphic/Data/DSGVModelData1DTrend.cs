/*
 * A one-dimensional data model that sets Mode to 4 in every constructor and otherwise relies on
 * its base class for copying and serialization. Copy creates an empty instance and fills it
 * through CopyTo, and ToHashtable stamps the output with the runtime type name.
 */
using System;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Content.Res;

using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic.Data
{
	public class DSGVModelData1DTrend : DSGVModelData1D
	{
		public DSGVModelData1DTrend(IDSContext context) : base(context)
		{
			Mode = 4;
		}
		public DSGVModelData1DTrend()
		{
			Mode = 4;
		}
		/// <summary>Define the types of the values.</summary>
		/// <param name="dataT">Data type of the value.</param>
		public DSGVModelData1DTrend(DSDataType dataT, DSDataType data1T, DSDataType data2T, DSDataType data3T) 
			: base(dataT, data1T, data2T, data3T)
		{
			Mode = 4;
		}
		/// <summary>Define the types of the value.</summary>
		/// <param name="dataT">Data type of the value.</param>
		public DSGVModelData1DTrend(DSDataType dataT, DSDataType data1T, DSDataType data2T)
			: base(dataT, data1T, data2T)
		{
			Mode = 4;
		}

		public override DSGVModelData Copy()	
		{
			DSGVModelData1DTrend model = new DSGVModelData1DTrend();
			// The cast expects CopyTo to return an instance of this type; any other type would
			// throw InvalidCastException.
			model = (DSGVModelData1DTrend)CopyTo(model);
			return model;
		}

		public override DSGVModelData CopyTo(DSGVModelData g2)	
		{
			g2 = base.CopyTo(g2);
			// Targets of other types still receive the base fields and are returned unchanged.
			if (!(g2 is DSGVModelData1DTrend))
				return g2;
			DSGVModelData1DTrend model = (DSGVModelData1DTrend)g2;
			return model;
		}

		public override DSHashtable ToHashtable()
		{
			DSHashtable ht = base.ToHashtable();
			// Replaces any ClassType value written by the base with this object's full type name,
			// GALRALIX.Lib.Ctrl.Graphic.Data.DSGVModelData1DTrend.
			ht["ClassType"] = this.GetType().ToString();
			return ht;
		}
		public override void FromHashtable(IDSHashtable ht)
		{
			base.FromHashtable(ht);
		}
	}
}
