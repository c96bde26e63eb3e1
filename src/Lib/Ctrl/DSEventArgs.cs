/*
 * Event argument type with loosely typed public slots (ints, strings, objects) that callers fill
 * as needed. Every field starts at 0 or null except errorString, which starts empty.
 */
using System;

using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl
{
	public class DSEventArgs: EventArgs
	{
		public int errorID = 0;
		public int event_type = 0;
		public int type=0;
		public int type1 = 0;
		public int status = 0;
		public string code;
		public object o=null;
		public object o1 = null;
		public object o2 = null;
		public object o3 = null;
			
		public string s=null;
		public string s1 = null;		
		public string s2 = null;
		public string s3 = null;
		
		public int i=0;
		public int i1=0;
		public int i2= 0;
		public int i3=0;

		public string errorString="";
		
		public DSEventArgs() : base()
		{
		}
	}

    /// <summary>
    /// Adds no members to DSEventArgs.
    /// </summary>
    public class DSRoutedEventArgs : DSEventArgs
    {

        
        public DSRoutedEventArgs() : base()
        {
        }
    }
}
