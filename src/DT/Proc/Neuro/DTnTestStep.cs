/*
 * Holds what is shown or played during one step (colors, two texts, image, sounds, video, photic
 * frequency, window and widget settings) and adds these to the base step's hashtable form. Writing
 * skips null references and zero values, and for the integer fields also negative values. Reading
 * changes only the fields whose keys are present, so absent keys keep whatever the object held,
 * which for an object made by FromObject are the field defaults. The class tag is the short "TS",
 * which DTnTestStepBase.FromObject maps back to this class.
 */
using System.Text;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Media;

namespace GALRALIX.DT.Proc.Neuro
{
    public class DTnTestStep : DTnTestStepBase
    {
        public DSColor BackgroundColor;
        public DSColor TextColor;
        public DSColor Text2Color;
        public string Text;

        public string Text2;
        
        public string Image;
        public DSSize ImageSize;
        public string Sound;

        /// <summary>
        /// 0-none
        /// 1-playback
        /// 2- recording
        /// </summary>
        public int SoundOutMode;
        public string Sound2;
        public int Sound2Delay;

        public string Video;
        public double PhoticFrequency;

        public string ActionCode;

        public int WinArrangement;  // 0= F, 1= F(S), 2= F(S,S), 3= F/S (v.h)

        public int WidgetType;
        public string WidgetOptions;

        #region Serialization
        /// <summary>
        /// Runs after the base writer, so the "CT" set there is replaced by "TS". A subclass that
        /// needs its own class recognized must overwrite "CT" again afterwards, as
        /// DTnTestTrigerStep does.
        /// </summary>
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["CT"] = "TS";

            // Each color is stored through ToSerialObject and read back through
            // DSColor.FromObject.
            if (BackgroundColor!= null)
            {
                ht["BgColor"] = BackgroundColor.ToSerialObject();
            }
            if (TextColor != null)
            {
                ht["TextColor"] = TextColor.ToSerialObject();
            }
            if (Text2Color != null)
            {
                ht["Text2Color"] = Text2Color.ToSerialObject();
            }
            if (ImageSize != null)
            {
                ht["ImageSize"] = ImageSize.ToSerialObject();
            }
            if (Text != null)
            {
                ht["Text"] = Text;
            }
            if (Text2 != null)
            {
                ht["Text2"] = Text2;
            }
            if (ActionCode != null)
            {
                ht["ActionCode"] = ActionCode;
            }
            if (Image != null)
            {
                ht["Image"] = Image;
            }
            if (Sound != null)
            {
                ht["Sound"] = Sound;
            }
            // Mode 0 is not saved and reads back as 0.
            if (SoundOutMode > 0)
            {
                ht["SoundOutMode"] = SoundOutMode;
            }
            if (Sound2 != null)
            {
                ht["Sound2"] = Sound2;
            }
            if (Sound2Delay > 0)
            {
                ht["Sound2Delay"] = Sound2Delay;
            }
            if (Video != null)
            {
                ht["Video"] = Video;
            }
            // Any nonzero frequency is written, negatives included.
            if (PhoticFrequency != 0)
            {
                ht["PhoticFrequency"] = PhoticFrequency;
            }
            // Arrangement 0 is left out, and so are negative values, which therefore read back as
            // 0 on a new object.
            if (WinArrangement > 0)
            {
                ht["WinArrangement"] = WinArrangement;
            }
            if (WidgetType > 0)
            {
                ht["WidgetType"] = WidgetType;
            }
            if (WidgetOptions!= null)
            {
                ht["WidgetOptions"] = WidgetOptions;
            }
            return ht;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null) return;
            // A present key holding null clears the color to null.
            if (ht.ContainsKey("BgColor"))
            {
                if (ht["BgColor"] != null)
                {
                    BackgroundColor = DSColor.FromObject(ht["BgColor"]);
                }
                else
                {
                    BackgroundColor = null;
                }
            }
            if (ht.ContainsKey("TextColor"))
            {
                if (ht["TextColor"] != null)
                {
                    TextColor = DSColor.FromObject(ht["TextColor"]);
                }
                else
                {
                    TextColor = null;
                }
            }
            if (ht.ContainsKey("Text2Color"))
            {
                if (ht["Text2Color"] != null)
                {
                    Text2Color = DSColor.FromObject(ht["Text2Color"]);
                }
                else
                {
                    Text2Color = null;
                }
            }
            // Unlike the colors, a stored null gives a new DSSize, so ImageSize stays non-null
            // after reading such an entry.
            if (ht.ContainsKey("ImageSize"))
            {
                if (ht["ImageSize"] != null)
                {
                    ImageSize = DSSize.FromObject(ht["ImageSize"]);
                }
                else
                {
                    ImageSize = new DSSize();
                }
            }
            if (ht.ContainsKey("Text"))
            {
                Text = DSConvert.GetString(ht["Text"]);
            }
            if (ht.ContainsKey("Text2"))
            {
                Text2 = DSConvert.GetString(ht["Text2"]);
            }
            if (ht.ContainsKey("ActionCode"))
            {
                ActionCode = DSConvert.GetString(ht["ActionCode"]);
            }
            if (ht.ContainsKey("Image"))
            {
                Image = DSConvert.GetString(ht["Image"]);
            }
            if (ht.ContainsKey("Sound"))
            {
                Sound = DSConvert.GetString(ht["Sound"]);
            }
            // 0 is passed as the ToInt fallback, which matches the unsaved mode 0.
            if (ht.ContainsKey("SoundOutMode"))
            {
                SoundOutMode = DSConvert.ToInt(ht["SoundOutMode"], 0);
            }
            if (ht.ContainsKey("Sound2"))
            {
                Sound2 = DSConvert.GetString(ht["Sound2"]);
            }
            if (ht.ContainsKey("Sound2Delay"))
            {
                Sound2Delay = DSConvert.ToInt(ht["Sound2Delay"], 0);
            }
            if (ht.ContainsKey("Video"))
            {
                Video = DSConvert.GetString(ht["Video"]);
            }
            if (ht.ContainsKey("PhoticFrequency"))
            {
                PhoticFrequency = DSConvert.ToDouble(ht["PhoticFrequency"], 0);
            }
            if (ht.ContainsKey("WinArrangement"))
            {
                WinArrangement = DSConvert.ToInt(ht["WinArrangement"], 0);
            }
            if (ht.ContainsKey("WidgetType"))
            {
                WidgetType = DSConvert.ToInt(ht["WidgetType"], 0);
            }
            if (ht.ContainsKey("WidgetOptions"))
            {
                WidgetOptions = DSConvert.GetString(ht["WidgetOptions"]);
            }
        }
        #endregion

    }
}
