///***************************************************************************
///                         DTMeasurement.cs
///
///This file has the definition of the classes that
///represent Measurements  in Dranelix
///***************************************************************************

using System;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;


namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// Dranelix representation of "Measurement" 
    /// (measurement is a set of signals that was recorded simultaneously)
    /// Normal measurements have only one signal
	/// </summary>
    public class DTMeasurement : IDTMeasurement
    {
		///Measurement information

		/// <summary>
		/// This field stores a generic object, if the user of the API need it;
		/// i.e.,a pointer to an class object that stores the hardware data. 
		/// </summary>
		public object o = null;

        /// <summary>
        ///  This field stores a generic object, created for storing online data objects
        ///  this must stay different from "o" because the user might want to keep the actual data there
        /// </summary>
        public object online_obj = null;


        /// <summary>
        /// Stores last time that data was added
        /// </summary>
        public long last_data_time = 0;

        /// <summary>
        /// Hardware remote level, 0 for loss of connection (any value >0 is valid)
        /// </summary>
        public byte hwremote_level = 1;


        /// <summary>
        /// Measurement Code (Database ID)
        /// </summary>
        public String measurement_code = null;

        /// <summary>
        /// String with the name of the measurement
        /// </summary>
        public String name = null;

        /// <summary>
        /// Measurement type
        /// </summary>
        public byte type = 0;

		/// <summary>
		/// Status of the measurement	
		/// </summary>
		public byte status = 0;

        /// <summary>
        /// This variable stores the number of signals
        /// in the measuremnet and signals stores an 
        /// array with them.
        /// </summary>
        public System.Collections.Generic.IList<DTSignal> signals = null;

        /// <summary>
        /// This object stores the measurement information
        /// </summary>
        public DTMeasurementInfo measurementinfo = null;

        /// <summary>
        /// This object stores the patient information
        /// </summary>
        public DTPatientInfo patientinfo = null;

        /// <summary>
        /// The class constructor with no parameters.
        /// It does nothing
        /// </summary>
        public DTMeasurement()
        {
        }

        /// <summary>
        /// The class constructor with the size of the measurement
        /// for nomal measurements the size is one. 
        /// Memeory is pre-allocated with this parameter
        /// </summary>
        /// <param name="l">Size should be 1 for normal
        ///                 measurements and more for
        ///                 serial measurements.</param>
        public DTMeasurement(long l)
		{
			// The long is cast to int, so values above int range wrap.
			InitSignals((int)l);
		}

        /// <summary>
        /// The class constructor with the array of signals with the size of the measurement
        /// for nomal measurements the size is one. 
        /// Memeory is pre-allocated with this parameter
        /// </summary>
        /// <param name="ss">IList signals array</param>
        public DTMeasurement(System.Collections.Generic.IList<DTSignal> ss)
        {
            signals = ss;
            // Info and the hardware level are taken from the first signal only; the other signals
            // are not consulted.
            if (ss != null && ss.Count > 0 && ss[0] != null)
            {
                this.measurementinfo = ss[0].measurementinfo;
                this.patientinfo = ss[0].patientinfo;
                this.hwremote_level = ss[0].hwremote_level;
                if (ss[0].measurementinfo != null)
                {
                    DBID = ss[0].measurementinfo.DBID;
                }
            }
            if (measurementinfo != null)
            {
                this.measurement_code = measurementinfo.DBID;
            }
        }

        /// <summary>
        /// The class constructor with the signal and the measurement.
        /// </summary>
        /// <param name="ss">The signal</param>
        public DTMeasurement(DTSignal ss, DTMeasurement m=null)
        {
            // The list is a fixed-size array of one, so it cannot be grown by Add; AddSignal
            // replaces it through SetSize.
            signals = new DTSignal[1];
            signals[0] = ss;
            // Values from m are applied first, so the signal's own info only fills gaps that m
            // leaves null.
            if (m != null)
            {
                this.measurementinfo = m.measurementinfo;
                this.patientinfo = m.patientinfo;
                this.o = m.o;
                this.online_obj = m.online_obj;
                this.last_data_time = m.last_data_time;
                this.DBID = m.DBID;
                this.name = m.name;
                this.type = m.type;
                this.status = m.status;
                this.hwremote_level = m.hwremote_level;
            }
            if (ss != null)
            {
                if (measurementinfo == null)
                {
                    this.measurementinfo = ss.measurementinfo;
                }
                if (patientinfo == null)
                {
                    this.patientinfo = ss.patientinfo;
                }
                // The hardware level and last data time are taken from the signal only when no
                // parent measurement is given.
                if (m == null)
                {
                    this.hwremote_level = ss.hwremote_level;
                    this.last_data_time = ss.last_data_time;
                }
            }

            // The code is taken from the info DBID when info exists, overriding the DBID copied
            // from m.
            if (measurementinfo != null)
            {
                this.measurement_code = measurementinfo.DBID;
            }
        }

        /// <summary>
        /// Method used to get a pointer to a new Measurement and to a specific signal
        /// </summary>
        /// <param name="i">Index of position of the signal in the measurements</param>
        /// <returns>A pointer to the measurement object. null is
        ///          if it not exists.</returns>
        public DTMeasurement GetSignalMeasurement(int i)
        {
            DTSignal s = GetSignal(i);
            if (signals == null || s == null) return null;
            // A single-signal measurement returns itself rather than a wrapper, so changes through
            // the result affect this object.
            if (signals.Count == 1 && i == 0)
            {
                return this;
            }
            // For other cases a new measurement shares the parent's info objects, not copies of
            // them.
            return new DTMeasurement(signals[i],this);
        }

        /// <summary>
        /// Method used to get a pointer to a specific
        /// signal inside a measurement.
        /// Should not be used casually, normally it is
        /// only used when a measurments has more than 
        /// one signal and they should be stored in different
        /// files. Please see GetSignalMeasurement for a better way to open signals.
        /// </summary>
        /// <param name="i">Index of position of the signal in the measurement</param>
        /// <returns>A pointer to the signal object. null is
        ///          if it not exists.</returns>
        public DTSignal GetSignal(int i) {
			if (signals == null || signals.Count <= i || i < 0) return null;
			return signals[ (int)(i)];
		}


		/// <summary>
		/// Method used to set a signal in 
		/// a measurement
		/// </summary>
		/// <param name="i">Index of the signal </param>
		/// <param name="v">Pointer to the signal class</param>
		public void SetSignal(int i,DTSignal v) 
		{
			// Out-of-range indexes are ignored; use AddSignal or SetSize to grow.
			if (signals == null || signals.Count <= i || i < 0) return;
			signals[ (int)(i)] = v;
		}

        /// <summary>
        /// Method used to get a signal by Measurement type
        /// </summary>
        /// <param name="test">Signal category type see DTSignalTestType</param>
        /// <param name="test1">Signal type1 see DTSignalTest1</param>
        /// <returns></returns>
        public DTSignal GetSignalByTest(DTTestType test, int test1 = 0)
        {
            return GetSignal(GetSignalIndexByTest(test, test1));
        }

        /// <summary>
        /// Method used to get the index of a signal by channel type
        /// </summary>
        /// <param name="test">Signal measurement type see DTSignalTestType</param>
        /// <param name="test1">Signal test1 see DTSignalTest1</param>
        /// <returns></returns>
        public int GetSignalIndexByTest(DTTestType test, int test1 = 0)
        {
            int index = -1;
            for (int i = 0; i < GetSize(); i++)
            {
                DTSignal s = GetSignal(i);
                if (s != null && s.test == test)
                {
                    // A test1 of zero or less matches any signal of the test type; the first match
                    // wins.
                    if (test1 <= 0 ||
                        s.test1 == test1)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Method used to set a signal in the
        /// measurement.
        /// </summary>
        /// <param name="sig">Signal to be added</param>
        public void AddSignal(DTSignal sig) {
			// Grows the array by one while keeping existing signals; the new last slot gets sig.
			SetSize((int)this.GetSize()+1);
			signals[(int)( GetSize()-1)] = sig;
		}

        /// <summary>
        /// Method used to allocate a number of signal structures
        /// </summary>
        public void InitSignals(int l) {
			// Every slot holds a fresh empty signal, never null.
			signals = new DTSignal[l];
			for (int i = 0; i < l;i++) signals[i] = new DTSignal();
		}


		/// <summary>
		/// Method used to get the 
		/// size of the measurement that 
		/// is defined by the number of signals.
		/// In Normal measurements, it should return 1.
		/// </summary>
		/// <returns></returns>
		public long Size {
			get { return (long)GetSize(); }
		}
	
		/// <summary>
		/// This method ges the size of the 
		/// Measurement. 
		/// Mainly used for serial measurements.
		/// For normal measurements it should return 1
		/// </summary>
		/// <returns></returns>
		public double GetSize()
		{
			if (signals == null) return 0;
			return signals.Count;
		}

        /// <summary>
        /// This method sets how many signals should be in a measurement
        /// Mainly used for serial measurements.
        /// For normal measurements it should not be called.
        /// </summary>
        /// <param name="l">the number of signals</param>
        public void SetSize(long l) {
			System.Collections.Generic.IList<DTSignal> ss_ = signals;
			// Allocated before the empty check so InitSignals can replace it; a negative l throws
			// here.
			signals = new DTSignal[l];
			if (ss_ == null || ss_.Count == 0) {
				InitSignals((int)l);
				return;
			}
			int newS = (int)(l);
			// Shrinking keeps the first l signals; growing fills new slots with empty signals. For
			// example, going from 2 to 4 keeps both signals and adds two new ones.
			if (newS > ss_.Count) newS = ss_.Count;
			for (int i = 0; i < newS;i++) signals[i] = ss_[i];
			for (int i = newS;i < l;i++) signals[i] = new DTSignal();
            if (l == 0) signals = new DTSignal[0];
        }

        /// <summary>
		/// This property is used to access the measurement in the DBID
		/// This parameter is a unique identifier of the measurement. 
		/// </summary>
		public String DBID
		{
			get { return measurement_code; } 
			set { measurement_code = value;}
		}

        /// <summary>
        /// This property is used to access the measurement date/time mode
        /// 0 indicates UTC and 1 indicates local time
        /// </summary>
        public int DateTimeMode
        {
            // These accessors throw when measurementinfo is null; no fallback is applied.
            get { return measurementinfo.datetime_mode; }
            set { measurementinfo.datetime_mode = value; }
        }


        /// <summary>
        /// This property is used to access the measurement date
        /// </summary>
        public DSDateTime ResDate
        {
            get { return measurementinfo.date; }
            set { measurementinfo.date = value; }
        }

        /// <summary>
        /// This property is used to access the measurement test type
        /// </summary>
        public DTTestType TestType
        {
            get { return measurementinfo.test; }
            set { measurementinfo.test = value; }
        }

        /// <summary>
        /// This property is used to access the measurement test1 value
        /// </summary>
        public int Test1
        {
            get { return measurementinfo.test1; }
            set { measurementinfo.test1 = value; }
        }

        /// <summary>
        /// This property is used to access the measurement test2 value
        /// </summary>
        public int Test2
        {
            get { return measurementinfo.test2; }
            set { measurementinfo.test2 = value; }
        }

        /// <summary>
        /// (please use TestType)
        /// This property is used to access the measurement test type
        /// </summary>
        public virtual DTTestType test
        {
            get { return TestType; }
        }

        /// <summary>
        /// (please use Test1)
        /// This property is used to access the measurement test1 value
        /// </summary>
        public virtual int test1
        {
            get { return Test1; }
        }

        
        public String ToXML(int id)
        {
            return ToXML(id, false);
        }

        ///<summary> 
		/// Method used to get a string with the XML representation
		/// of the class
		///</summary>
		public String ToXML(int id,bool do_xml_info)
		{
			DSStringBuilder xml = "";
			DTMeasurement m = (DTMeasurement)this;
			xml = xml + "<measurement>\n";
			xml = xml + "<index>"+id.ToString()+"</index><name>"+System.Security.SecurityElement.Escape(m.name)+"</name><type>"+
				m.type.ToString()+"</type><size>"+m.Size.ToString()+"</size><status>"+
				m.status.ToString()+"</status>\n";
			if (do_xml_info && measurementinfo != null) xml = xml + measurementinfo.ToXML(); 
			if (do_xml_info && patientinfo != null) xml = xml + patientinfo.ToXML();
            for (int i = 0; i < m.GetSize();i++)
            {
                DTSignal s = m.GetSignal(i);
                // Signals without channels are skipped but keep their index in the output.
                if (s != null && s.GetChannelCount() > 0)
                {
                    xml = xml + s.ToXML(i);
                }
            }
            xml = xml + "</measurement>\n";
			return xml.ToString();
		}

        /// <summary>
        /// This indexer allows the access to the Signals of the Measurement
        /// </summary>
        /// <param name="k"></param>
        /// <returns></returns>
        public DTSignal this[int k]
        {
            get
            {
                return GetSignal(k);
            }
            set
            {
                SetSignal(k,value);
            }
        }
    }
}
