/*
 * Wraps an image in one of two forms. The URL, file and resource factories build a Xamarin.Forms
 * ImageSource in o1 for display, and the size constructors or a given bitmap build an Android
 * Bitmap in o for pixel drawing. Implicit conversions hand out whichever form is held, or null.
 * SourceType and the Source strings record where an image came from: a URL image serializes to its
 * bare address, others to a DSHashtable, and FromObject rebuilds either. DSImageConverter lets
 * XAML give images as text.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;
using Android.Graphics;
using Xamarin.CommunityToolkit.Extensions;

namespace GALRALIX.Lib.Drawing
{
    [TypeConverter(typeof(DSImageConverter))]
    public class DSImage : IDSHashtableSerializable
    {

        public bool IsDisposed { get; protected set; } = false;


        /// <summary>
        /// Origin marker for serialization. FromUrl sets 1, ToHashtable writes the lib and file
        /// strings for 2, and every other factory leaves 0.
        /// </summary>
        public int SourceType = 0;

        public Xamarin.Forms.ImageSource o1;

        /// <summary>
        /// The object cast forces a reference check. The conversion returns o1, which is null for
        /// bitmap-backed images.
        /// </summary>
        public static implicit operator Xamarin.Forms.ImageSource(DSImage d)
        {
            if ((object)d == null ||d == Empty) return null;
            return d.o1;
        }

        public static implicit operator DSImage(Xamarin.Forms.ImageSource d)
        {
            if ((object)d == null) return Empty;
            return FromO(d);
        }

        public static DSImage FromO(Xamarin.Forms.ImageSource d)
        {
            if ((object)d == null) return Empty;
            DSImage g = new DSImage();
            g.o1 = d;
            return g;
        }

        /// <summary>
        /// new Uri throws for a null or non-absolute address, so only full URLs work here. The
        /// address is kept in SourceUrl so ToSerialObject can return it.
        /// </summary>
        public static DSImage FromUrl(string url)
        {
            DSImage g = FromO(Xamarin.Forms.ImageSource.FromUri(new Uri(url)));
            g.SourceType = 1;
            g.SourceUrl = url;
            return g;
        }

        /// <summary>
        /// Leaves SourceType at 0 and keeps no path, so serialization records only ClassType and
        /// SourceType.
        /// </summary>
        public static DSImage FromFile(string path)
        {
            return FromO(Xamarin.Forms.ImageSource.FromFile(path));
        }

        /// <summary>
        /// Calls FromUrl at once and returns a task that has already completed.
        /// </summary>
        public static async Task<DSImage> FromUrlAsync(string url)
        {

            return FromUrl(url);
        }


        public static DSImage FromResourceSync(string lib, string d)
        {
            return FromO(Xamarin.Forms.ImageSource.FromResource(d));
        }
        public static async Task<DSImage> FromResource(string lib, string d)
        {
            return FromResourceSync(lib, d);
        }

        public string SourceUrl = "";
        public string SourceLib = "";
        public string SourceFile = "";

        public DSImage()
        {
        }


        /// <summary>
        /// Creates a w by h ARGB_8888 bitmap and leaves o1 null. Android rejects a width or height
        /// of zero or less.
        /// </summary>
        public DSImage(int w,int h)
        {
            o = Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888);
        }

        /// <summary>
        /// The casts truncate, so 10.9 by 4.2 gives a 10 by 4 bitmap.
        /// </summary>
        public DSImage(double w, double h) : this((int)w, (int)h)
        {

        }


        /// <summary>
        /// Width and Height come only from the bitmap, so ImageSource-backed images report 0 by 0.
        /// </summary>
        public int Width
        {
            get
            {
                if (o != null) return o.Width;
                return 0;
            }
        }
        public int Height
        {
            get
            {
                if (o != null) return o.Height;
                return 0;
            }
        }

        public DSSize Size
        {
            get
            {
                return new DSSize((double)Width, (double)Height);
            }
        }

        public static DSImage FromO(Android.Graphics.Bitmap d)
        {
            if ((object)d == null) return Empty;
            DSImage g = new DSImage();
            g.o = d;
            return g;
        }

        public static DSImage Empty
        {
            get { return null; }
        }

        public static implicit  operator Bitmap(DSImage d)
        {
            if (d == null || d == Empty) return null;
            return d.o;
        }

        public static implicit operator DSImage(Bitmap d)
        {
            if ((object)d == null) return Empty;
            return FromO(d);
        }

        /// <summary>
        /// Recycle frees the pixel memory before the handle is disposed. Both forms are cleared, so
        /// the conversions return null afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            this.IsDisposed = true;

            if (o != null)
            {
                o.Recycle();
                o.Dispose();
            }

            o = null;
            o1 = null;

        }

        public Android.Graphics.Bitmap o;
        /// <summary>
        /// Fills every pixel with c, or with transparent when c is null; with no bitmap it does
        /// nothing.
        /// </summary>
        public void Clear(GALRALIX.Lib.Drawing.DSColor c=null)
        {
            if (o == null) return;
            if (o != null)
            {
                if (c == null)
                {
                    o.EraseColor((int)DSColor.Transparent);
                }
                else
                {
                    o.EraseColor((int)c);
                }
            }
        }

        public virtual DSHashtable ToHashtable()
        {

            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = this.GetType().ToString();
            ht["SourceType"] = this.SourceType;

            if (SourceType == 2)
            {
                ht["SourceLib"] = SourceLib;
                ht["SourceFile"] = SourceFile;
            }

            if (SourceType == 1)
            {
                ht["SourceUrl"] = SourceUrl;
            }



            return ht;
        }

        /// <summary>
        /// The strings are read before SourceType so that SourceUrl is set when type 1 rebuilds o1
        /// through FromUrl. Other types, and type 1 with an empty address, restore the strings but
        /// load no image.
        /// </summary>
        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null) return;

            if (ht.ContainsKey("SourceLib"))
                SourceLib = DSConvert.GetString(ht["SourceLib"]);
            if (ht.ContainsKey("SourceFile"))
                SourceFile = DSConvert.GetString(ht["SourceFile"]);
            if (ht.ContainsKey("SourceUrl"))
                SourceUrl = DSConvert.GetString(ht["SourceUrl"]);
            if (ht.ContainsKey("SourceType"))
            {
                SourceType = DSConvert.ToInt(ht["SourceType"], 0);
                if (SourceType == 1)
                {
                    if ((SourceUrl ?? "") != "")
                        o1 = FromUrl(SourceUrl).o1;
                }
            }
        }

        /// <summary>
        /// A DSImage is returned as is, a hashtable builds a new image, and a non-empty string is
        /// taken as a URL, matching what ToSerialObject emits for type 1. Anything else, or an
        /// empty string, gives null.
        /// </summary>
        public static DSImage FromObject(object o)
        {
            DSImage d = null;
            if (o != null)
            {
                if (o is DSImage)
                {
                    d = (DSImage)o;
                }
                else
                if (o is IDSHashtable)
                {
                    d = new DSImage();
                    d.FromHashtable((IDSHashtable)o);
                }
                else
                if (o is string && o.ToString() != "")
                {
                    d = FromUrl(o.ToString());
                }

            }
            return d;
        }

        public object ToSerialObject()
        {
            if (SourceType == 1) return SourceUrl;
            return ToHashtable();
        }




    }

    /// <summary>
    /// Lets XAML give a DSImage as text: a web address ("http...") or a file path.
    /// </summary>
    public class DSImageConverter : TypeConverter
    {
        /// <summary>
        /// Empty text gives null. The prefix check ignores case, so HTTP and https both load as
        /// URLs; any other text goes to FromFile as a path.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrEmpty(value)) return DSImage.Empty;
            if (value.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return DSImage.FromUrl(value);
            return DSImage.FromFile(value);
        }
    }
}
