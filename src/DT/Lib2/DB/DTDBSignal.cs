/*
 * Holds one signal record linked to a measurement, patient and session, with timing, date, test
 * and hardware fields. DoCopy takes timing and test values from a DTSignalInfo, and DoCopyTo
 * writes them back, turning date and datetime_mode into a date through DTUtils and marking the
 * result with date-time mode 1. The id properties read 0 when a link is missing and create the
 * linked object on the first non-zero write.
 */
namespace GALRALIX.DT.Lib2.DB
{
    using GALRALIX.DT.Lib1.DO;
    using GALRALIX.DT.Lib1.DO.Signal;
    using GALRALIX.DT.Lib2.Base;
    using GALRALIX.Lib.Utils;

    public class DTDBSignal : DTDBObject
    {
        public DTDBMeasurement? measurement_obj;

        public DTDBPatient? patient_obj;

        public DTDBSession? session_obj;

        /// <summary>
        /// data_mode1 and datetime_mode start at 1 and duration at -1 until DoCopy assigns values
        /// from a DTSignalInfo.
        /// </summary>
        public int data_mode1 = 1;

        public int datetime_mode = 1;

        public double duration = -1;

        public int status;

        public string? code;

        public string? code1;

        public DSDateTime? cdate;

        /// <summary>
        /// date and resdate both receive the info's date in DoCopy; DoCopyTo uses resdate when date
        /// yields no result.
        /// </summary>
        public DSDateTime? date;

        public DSDateTime? resdate;

        public double data_chunk_duration;

        /// <summary>
        /// Test type held as DTTestType, copied as is in both directions, unlike type and status,
        /// which DoCopyTo narrows to bytes.
        /// </summary>
        public DTTestType test;

        public long cuser;

        public long duser;

        public long user;

        public int hw;

        public int hw1;

        public int nbchannels;

        public int test1;

        public int test2;

        public int type;

        public DTDBSignal()
        {
        }

        /// <summary>
        /// Shows the text returned by GetText for "Signal" with the code in parentheses.
        /// </summary>
        public override string? ToString()
        {
            return this.GetText("Signal") + " (" + this.code + ")";
        }

        /// <summary>
        /// Copies test, timing, type, status and date values from a DTSignalInfo; links, codes and
        /// user fields are left unchanged, and a null info changes nothing.
        /// </summary>
        public void DoCopy(DTSignalInfo? infoFrom)
        {
            if (infoFrom == null)
            {
                return;
            }

            this.test = infoFrom.test;
            this.test1 = infoFrom.test1;
            this.test2 = infoFrom.test2;
            this.data_chunk_duration = infoFrom.data_chunk_duration;
            this.data_mode1 = infoFrom.data_mode1;
            this.duration = infoFrom.duration;
            this.type = infoFrom.type;
            this.status = infoFrom.status;
            this.date = infoFrom.date;
            // The single info date fills both date and resdate, so after this call the two are
            // equal.
            this.resdate = infoFrom.date;
            // The info's DateTimeMode is stored with the dates so DoCopyTo can pass it to GetDate
            // later.
            this.datetime_mode = infoFrom.DateTimeMode;
            this.duration = infoFrom.duration;
        }

        /// <summary>
        /// Writes signal values into a DTSignalInfo and returns it, or null when infoTo is null;
        /// codes, links and user fields are not written.
        /// </summary>
        public DTSignalInfo? DoCopyTo(DTSignalInfo? infoTo)
        {
            if (infoTo == null)
            {
                return null;
            }

            if (infoTo.date == null)
            {
                infoTo.date = this.resdate;
            }

            // GetDate is given the stored date together with datetime_mode, and its result
            // replaces infoTo.date.
            infoTo.date = DTUtils.G(MivoNexContext.G())
                                 .GetDate(this.date, this.datetime_mode);
            // When GetDate returns null for date, the same call is tried with resdate in the same
            // mode.
            if (infoTo.date == null)
            {
                infoTo.date = DTUtils.G(MivoNexContext.G())
				                     .GetDate(this.resdate, this.datetime_mode);
            }

            // The output is marked with date-time mode 1 whatever datetime_mode this record holds,
            // since the date has already gone through GetDate.
            infoTo.DateTimeMode = 1;
            infoTo.duration = this.duration;
            infoTo.test = this.test;
            infoTo.test1 = this.test1;
            infoTo.test2 = this.test2;
            infoTo.data_chunk_duration = this.data_chunk_duration;
            infoTo.data_mode1 = this.data_mode1;
            infoTo.duration = this.duration;
            // type and status are narrowed to bytes, so only values 0–255 fit in the info.
            infoTo.type = (byte)this.type;
            infoTo.status = (byte)this.status;
            return infoTo;
        }

        /// <summary>
        /// Reads 0 with no session; a 0 write is ignored until a session exists, and a non-zero
        /// write creates one holding only the id.
        /// </summary>
        public long dt_session
        {
            get
            {
                if (this.session_obj == null)
                {
                    return 0L;
                }

                return this.session_obj.id;
            }
            set
            {
                if (this.session_obj == null && value == 0L)
                {
                    return;
                }

                if (this.session_obj == null)
                {
                    this.session_obj = new DTDBSession();
                }

                this.session_obj.id = value;
            }
        }

        /// <summary>
        /// A patient created here comes from the parameterless DTDBPatient constructor, so it has
        /// type 2 and only this id.
        /// </summary>
        public long patient
        {
            get
            {
                if (this.patient_obj == null)
                {
                    return 0L;
                }

                return this.patient_obj.id;
            }
            set
            {
                if (this.patient_obj == null && value == 0L)
                {
                    return;
                }

                if (this.patient_obj == null)
                {
                    this.patient_obj = new DTDBPatient();
                }

                this.patient_obj.id = value;
            }
        }

        /// <summary>
        /// Measurement id; the nested checks give the same result as the other setters, ignoring 0
        /// while no measurement exists.
        /// </summary>
        public long measurement
        {
            get
            {
                if (this.measurement_obj == null)
                {
                    return 0L;
                }

                return this.measurement_obj.id;
            }
            set
            {
                if (this.measurement_obj == null)
                {
                    if (value == 0L)
                    {
                        return;
                    }
                }

                if (this.measurement_obj == null)
                {
                    this.measurement_obj = new DTDBMeasurement();
                }

                this.measurement_obj.id = value;
            }
        }
    }
}
