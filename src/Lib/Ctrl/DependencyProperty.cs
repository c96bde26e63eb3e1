using System;
using System.Net.Http.Headers;
using Xamarin.Forms;

using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
#if ANDROID
using Android.Animation;
using Android.Views;
using Android.Widget;
using Android.Content;
#endif


namespace GALRALIX.Lib.Ctrl
{
    public class DependencyProperty
    {
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return null;
        }
    }
    public class PropertyMetadata
    {
        public PropertyMetadata(object dd = null)
        {
        }
    }
}
