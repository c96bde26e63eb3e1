/*
 * Holds the header of a signal: test identifiers, date, timing and data chunk settings. It can
 * take those values from a DTMeasurementInfo or from another DTSignalInfo and writes them as a
 * <signal_info> fragment. It offers the same property names as DTMeasurementInfo without declaring
 * an interface.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.BTService;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DTSignalInfo
    {
        public int type;
        /// <summary>
        /// status is not copied by either DoCopy and is not written by ToXML.
        /// </summary>
        public int status;
        public DTTestType test;
        public int test1;
        public int test2;

        public DSDateTime date = new DSDateTime();
        public int datetime_mode = 1;// -1(Local), 0(UTC), 1(NTP)
        public double duration = -1;
        /// <summary>
        /// These two values come only from another DTSignalInfo, in its copy_date branch. Copying
        /// from a measurement leaves them unchanged.
        /// </summary>
        public int data_mode1 = 1;
        public double data_chunk_duration = 0;

        public int r;
        public object o;
        public object o1;
        /// <summary>
        /// k and k1 are not copied by either DoCopy.
        /// </summary>
        public object k;
        public object k1;

        #region "New IF"

        public int DateTimeMode { get => datetime_mode; set => datetime_mode = value; }
        public DSDateTime ResDate { get => date; set => date = value; }
        public DTTestType TestType { get => test; set => test = value; }
        public int Test1 { get => test1; set => test1 = value; }
        public int Test2 { get => test2; set => test2 = value; }

        #endregion

        /// <summary>
        /// Takes only the test identifiers and type from the measurement, plus date, datetime_mode
        /// and duration when copy_date is true and the source date is not null. r, o and o1 keep
        /// their current values.
        /// </summary>
        public void DoCopy(Signal.DTMeasurementInfo infoFrom, bool copy_date = true)
        {
            if (infoFrom == null)
                return;
            this.test = infoFrom.test;
            this.test1 = infoFrom.test1;
            this.test2 = infoFrom.test2;
            this.type = infoFrom.type;

            if (infoFrom.date != null & copy_date)
            {
                this.date = infoFrom.date;
                this.datetime_mode = infoFrom.datetime_mode;
                this.duration = infoFrom.duration;
            }
        }

        /// <summary>
        /// Returns at once for itself or null. o and date are shared by reference with the source.
        /// </summary>
        public void DoCopy(DTSignalInfo infoFrom,bool copy_date = true)
        {
            if (infoFrom == this)
                return;
            if (infoFrom == null)
                return;
            this.o = infoFrom.o;
            this.o1 = infoFrom.o1;            
            this.r = infoFrom.r;
            this.test = infoFrom.test;
            this.test1 = infoFrom.test1;
            this.test2 = infoFrom.test2;
            this.type = infoFrom.type;

            if (infoFrom.date != null & copy_date)
            {
                this.date = infoFrom.date;
                this.datetime_mode = infoFrom.datetime_mode;
                this.duration = infoFrom.duration;

                this.data_mode1 = infoFrom.data_mode1;
                
                this.data_chunk_duration = infoFrom.data_chunk_duration;
            }
        }

        /// <summary>
        /// Every element is always written, with no empty checks and no escaping, and the fragment
        /// ends with a newline.
        /// </summary>
        public string ToXML()
        {
            DSStringBuilder sbuilder = "";
            var infoFrom = this;
            sbuilder += "<signal_info>";
            sbuilder += "<test>" + ((int)infoFrom.test) + "</test>" + "<test1>" + infoFrom.test1 + "</test1>" + "<test2>" + infoFrom.test2 + "</test2>" + "<type>" + infoFrom.type + "</type>";
            sbuilder += "<date>" + infoFrom.date + "</date>" + "<datetime_mode>" + infoFrom.datetime_mode + "</datetime_mode>" + "<duration>" + infoFrom.duration + "</duration>" +
                "<data_mode1>" + infoFrom.data_mode1 + "</data_mode1>" +
                "<data_chunk_duration>" + infoFrom.data_chunk_duration + "</data_chunk_duration>" +
                 "</signal_info>" + '\n';

            return sbuilder.ToString();
        }

    }
}
