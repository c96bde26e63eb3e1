///***************************************************************************
///                         DTSignal.cs
///
///This file has the definition of the classes that
///represent signals and sets of signals in Dranelix
///***************************************************************************

using System;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;


namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
	/// Dranelix representation of "Signal" 
	/// (signal is a group od channels)
	/// </summary>
    public class DTSignal : IDSSignal
    {
        ///Signal information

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
        public byte hwremote_level=1;

        /// <summary>
        /// Signal Code (Database ID)
        /// </summary>
        public String signal_code = null;
        /// <summary>
        /// String with the name of the signal
        /// </summary>
        public String name = null;
        /// <summary>
        /// Signal type
        /// </summary>
        public int type = 0;
        /// <summary>
		/// Status of the signal	
		/// </summary>
		public int status = 0;

        /// <summary>
        /// This array of channel stores all the signal data
        /// for all the channels.
        /// When you want to access the nth channel of a signal 
        /// you should use the GetChannel(n) or [n] methods.
        /// The number of channels should equal the value returned
        /// by the GetChannelCount() method.
        /// </summary>
        public DTChannelList Channels = null;

        ///This object stores the signal information
        public DTSignalInfo signalinfo = null;

        ///This object stores the measurement information
        public DTMeasurementInfo measurementinfo = null;

        ///This object stores the patient information
        public DTPatientInfo patientinfo = null;

        ///This object stores the event information
        public DSArrayListEvent eventList = null;

        /// <summary>
        /// Signals constructor
        /// </summary>
        public DTSignal()
        {
		}

        /// <summary>
        /// Method used to access a channel of a signal
        /// if the channel number is invalid (out of range)
        /// it will return null.
        /// </summary>
        /// <param name="i">Position of the channel in the
        ///                 Channel structure. This should
        ///                 equal the index of the channel.</param>
        /// <returns>A pointer to the channel. null is no channel exist
        ///          at that position.</returns>
        public DTChannel GetChannel(long i)
        {
            // The index is checked against the count before the cast to int, so an out-of-range
            // long returns null instead of wrapping to a wrong position.
            if (Channels == null || Channels.Count <= i || i < 0) return null;
            return Channels[(int)(i)];
        }

        /// <summary>
		/// Method used to set a channel
		/// of a signal
		/// </summary>
		/// <param name="i">Index of the channel</param>
		/// <param name="ch">Pointer to the channel class</param>
		public void SetChannel(long i,DTChannel ch)
		{
			// Start date and datetime mode come from the signal info first; the measurement info
			// is used only when the signal info gives no date.
			if (ch != null)
            {
                // This overwrites any start date the channel already had, even with null when
                // signalinfo is null.
                ch.StartDate = signalinfo?.ResDate;
                if (signalinfo != null)
                {
                    ch.datetime_mode = signalinfo.datetime_mode;
                }
                if (ch.StartDate == null && measurementinfo != null)
                {
                    ch.StartDate = measurementinfo.ResDate;
                    if (measurementinfo != null)
                    {
                        ch.datetime_mode = measurementinfo.datetime_mode;
                    }
                }
            }
			// Setting at the index equal to the count appends instead of failing, so
			// SetChannel(Count, ch) grows the list by one. On a null list only index 0 creates it.
			if ((Channels == null  && i == 0)  || (Channels != null && Channels.Count == i)) {
                // AddChannel repeats the date assignment above and returns without adding when ch
                // is null.
                AddChannel(ch,false);
                return;
			}
			// Any other index past the end, or negative, is ignored without error.
			if (Channels == null || Channels.Count <= i || i < 0) return;
			Channels[(int)(i)] = ch;
		}

        /// <summary>
		/// Method used to get a channel by channel type
		/// </summary>
		/// <param name="ch_cattype">Channel category type see DTChCatType</param>
		/// <param name="ch_type1">Channel type1 see DTChType1</param>
		/// <returns></returns>
		public DTChannel GetChannelByType(DTChCatType ch_cattype,int ch_type1=0)
		{
			return GetChannel(GetChannelIndexByType(ch_cattype,ch_type1));
		}

        /// <summary>
        /// Method used to get the index of a channel by channel type
        /// </summary>
        /// <param name="ch_cattype">Channel category type see DTChCatType</param>
        /// <param name="ch_type1">Channel type1 see DTChType1</param>
        /// <returns></returns>
        public int GetChannelIndexByType(DTChCatType ch_cattype, int ch_type1 = 0)
        {
            int index = -1;
            // The requested type1 is normalised first, so the value compared below may differ from
            // the one passed in.
            ch_type1 = DTDefinitions.CheckChType1(ch_cattype,ch_type1);
            for (int i = 0; i < GetChannelCount(); i++)
            {
                DTChannel ch = GetChannel(i);
                if (ch != null && ch.ch_cattype == ch_cattype )
                {
                    // A type1 of zero or less matches any channel of the category. The -1 branch
                    // is never reached, because -1 already passes the first test, so the first
                    // channel of the category wins.
                    if (ch_type1 <= 0 || 
                        ch.ch_type1 == ch_type1 ||
                        ((ch_type1 == -1) && (ch.ch_type1 == 0 || ch.ch_type1 == 1))  )
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        

        /// <summary>
        /// Method used to get a list with the channels for a channel type requested
        /// </summary>
        /// <param name="ch_cattype">Channel category type see DT_CHCATTYPE</param>
        /// <param name="ch_type1">Channel type1 see DTChType1</param>
        /// <returns></returns>
        public DTChannelList GetChannelsByType(DTChCatType ch_cattype, int ch_type1=0)
        {
            // Stays null when nothing matches, so callers must expect null rather than an empty
            // list.
            DTChannelList lst = null;
            ch_type1 = DTDefinitions.CheckChType1(ch_cattype, ch_type1);
            for (int i = 0; i < GetChannelCount(); i++)
            {
                DTChannel ch = GetChannel(i);
                if (ch != null && ch.ch_cattype == ch_cattype)
                {
                    if (ch_type1 <= 0 || ch.ch_type1 == ch_type1)
                    {
                        if (lst == null)
                        {
                            // The new list takes its kind and settings from this signal's channel
                            // list but none of its channels.
                            lst = DTChannelList.Create(this.Channels, false);
                        }
                        lst.Add(ch);
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Method used to get a channel by channel type
        /// </summary>
        /// <param name="channel_type">Channel type code</param>
        /// <returns></returns>
        public DTChannel GetChannelByChannelType(Int32 channel_type)
        {
            DTChCatType ch_catype;
            int ch_type1 = 0;
            // The combined type code is split into a category and a type1 before the search.
            DTDefinitions.GetChannelType1Static(channel_type,out ch_catype,out ch_type1);
            int progress_index = GetChannelIndexByType(ch_catype,ch_type1);
            if (progress_index < 0)
            {
                return null;
            }
            // A negative index is excluded above; the indexer returns null for out-of-range
            // positions anyway.
            return this[progress_index];
        }

        /// <summary>
        /// Method used to add a channel to the Signal
        /// </summary>
        /// <param name="ch">Channel to be added</param>
        /// <param name="replaceIfExist">Replace the channel of the same type if it exists</param>
        public void AddChannel(DTChannel ch, bool replaceIfExist = false)
		{
            if (ch == null) return;
			if (Channels == null) {
				Channels = new DTChannelList();
			}
            // This is the same date inheritance as in SetChannel: a date from the signal info
            // wins, then the measurement info.
            ch.StartDate = signalinfo?.ResDate;
            if (signalinfo != null)
            {
                ch.datetime_mode = signalinfo.datetime_mode;
            }
            if (ch.StartDate == null)
            {
                ch.StartDate = measurementinfo?.ResDate;
                if (measurementinfo != null)
                {
                    ch.datetime_mode = measurementinfo.datetime_mode;
                }
            }
            // With replaceIfExist the first channel matching the category and type1 is swapped in
            // place, so its position and the count stay unchanged.
            if (replaceIfExist)
            {
                int chIndex = GetChannelIndexByType(ch.ch_cattype, ch.ch_type1);
                if (chIndex >= 0)
                {
                    Channels[chIndex] = ch;
                    return;
                }
                else
                {
                    Channels.Add(ch);
                }
            }
            else
            {
                Channels.Add(ch);
            }
        }


        /// <summary>
		/// This method get the number of channels of a signal
		/// </summary>
		/// <returns>Number of channels.
		/// 0 means that there is no channel.
		/// </returns>

		public double GetChannelCount() {
			if (Channels == null) return 0;
			return Channels.Count;
		}


		/// <summary>
		/// Method used to get the size of the signal
		/// that is defined by the number of channels.
		/// </summary>
		/// <returns></returns>
		public long Size {
			get { return (long)GetChannelCount(); }
		}


		/// <summary>
		/// This method setups how many channels should be in a signal
		/// should be invoke before any channels are added.
		/// It will add that number of new empty channels.
		/// </summary>
		/// <param name="k">the number of channels</param>

		public void InitChannels(int k) 
		{
			if (Channels == null) {
				Channels = new DTChannelList();
			}
			// Each new channel inherits start date and datetime mode before it is appended after
			// any existing channels; k of zero or less adds nothing.
			for (int i = 0; i < k;i++)
			{
				DTChannel ch = new DTChannel();
                ch.StartDate = signalinfo?.ResDate;
                if (signalinfo != null)
                {
                    ch.datetime_mode = signalinfo.datetime_mode;
                }
                if (ch.StartDate == null)
                {
                    ch.StartDate = measurementinfo?.ResDate;
                    if (measurementinfo != null)
                    {
                        ch.datetime_mode = measurementinfo.datetime_mode;
                    }
                }
                Channels.Add(ch);
			}
		}

        /// <summary>
        /// Used to get the channel
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public DTChannel this[int i]
        {
            get
            {
                return GetChannel(i);
            }
        }

        ///<summary>
		/// Property to access the signal code the DataBase UniqueID
		///</summary>
		public String DBID
		{
			get { return signal_code; } 
			set { signal_code = value;}
		}


        public string ToXML(int id)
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
			DTSignal sig = (DTSignal)this;
			xml = xml + "<signal>\n";
			// The name is escaped; the other values are numbers.
			xml = xml + "<index>"+id.ToString()+"</index><name>"+System.Security.SecurityElement.Escape(sig.name)+"</name><type>"+
				sig.type.ToString()+"</type><size>"+sig.GetChannelCount().ToString()+"</size><status>"+
				sig.status.ToString()+"</status>\n";
			// Info blocks are written only when do_xml_info is true and the object exists.
			if (do_xml_info && signalinfo != null) xml = xml + signalinfo.ToXML(); 
            if (do_xml_info && measurementinfo != null) xml = xml + measurementinfo.ToXML();
            if (do_xml_info && patientinfo != null) xml = xml + patientinfo.ToXML();
            for (int i = 0; i < sig.GetChannelCount();i++)
            {
                DTChannel ch = sig.GetChannel(i);
                // Channels that are null or report no samples on axis 0 are skipped, but the loop
                // index is still passed on, so written indexes may have gaps.
                if (ch != null && ch.GetSize(0) > 0)
                {
                    xml = xml + ch.ToXML(i); 
                }
            }

            xml = xml + "</signal>\n";
			return xml.ToString();
		}

        /// <summary>
        /// Used to retrieve the test this signal was assigned to
        /// </summary>
        public virtual DTTestType TestType
        {
            get
            {
                // The signal's own test is used unless it is missing or Unknown; only then does
                // the measurement info decide.
                if (signalinfo == null || signalinfo.TestType == DTTestType.Unknown)
                {
                    if (measurementinfo == null) return DTTestType.Unknown;
                    return measurementinfo.TestType;
                }
                return signalinfo.TestType;
            }
            set
            {
                // Setting does nothing when signalinfo is null, so a later get can still return
                // the measurement value.
                if (signalinfo != null) signalinfo.TestType = value;
            }
        }

        /// <summary>
        /// Used to retrieve the secondary test (for UDS, INTRA) this signal was assigned to
        /// </summary>
        public virtual int Test1
        {
            get
            {
                // Test1 falls back on the same condition as TestType (the signal's TestType), not
                // on Test1's own value, so the three values always come from one source.
                if (signalinfo == null || signalinfo.TestType == DTTestType.Unknown)
                {
                    if (measurementinfo == null) return 0;
                    return measurementinfo.Test1;
                }
                return signalinfo.Test1;
            }
            set
            {
                if (signalinfo != null) signalinfo.Test1 = value;
            }
        }

        /// <summary>
        /// Used to retrieve the third test (for INTRA) this signal was assigned to
        /// </summary>
        public virtual int Test2
        {
            get
            {
                if (signalinfo == null || signalinfo.TestType == DTTestType.Unknown)
                {
                    if (measurementinfo == null) return 0;
                    return measurementinfo.Test2;
                }
                return signalinfo.Test2;
            }
            set
            { 
                if (signalinfo != null) signalinfo.Test2 = value; 
            }
        }

        
        /// <summary>
        /// (please use TestType)
        /// Used to retrieve the test this signal was assigned to
        /// </summary>
        public virtual DTTestType test
        {
            get
            {
                return this.TestType;
            }
            set
            {
                this.TestType = value;
            }
        }

        /// <summary>
        /// (please use Test1)
        /// Used to retrieve the secondary test (for UDS, INTRA) this signal was assigned to
        /// </summary>
        public virtual int test1
        {
            get
            {
                return this.Test1;
            }
            set
            {
                Test1 = value;
            }
        }

        /// <summary>
        /// (please use Test2)
        /// Used to retrieve the third test (for INTRA) this signal was assigned to
        /// </summary>
        public virtual int test2
        {
            get
            {
                return this.Test2;
            }
            set
            {
                this.Test2 = value;
            }
        }
    }
}
