/*
 * Represents a test procedure or step as a database record. It links to up to two parent records
 * through Cat and Cat1 and to child steps through Steps. Most members are plain field and property
 * pairs. The four colours are stored as hexadecimal strings and converted to and from DSColor on
 * each access. The cat and cat1 properties expose the parents' ids and create placeholder parent
 * objects when a nonzero id is set.
 */
using System;
using System.Collections.Generic;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.DB;
using GALRALIX.Lib.Drawing;
using System.ComponentModel;

using GALRALIX.DT.Lib1.DO;


namespace GALRALIX.DT.Lib2.DB
{
    public class DTDBTestProcedure : DTDBObject, GALRALIX.DT.Lib1.DO.IDTTestProcedure
    {
        /// <summary>
        /// Exposed through ReadOnly; type1 is exposed through Type1.
        /// </summary>
        public bool read_only;
        public int type1;

        public DTDBTestProcedure()
        {
        }
        public DTDBTestProcedure(int i, string n)
        {
            id = i;
            name = n;
        }
        /// <summary>
        /// With order 3 and name "Warmup" this gives "3 - Warmup". An order of 0 or below returns
        /// the name alone.
        /// </summary>
        public override string ToString()
        {
            if (order > 0) return order.ToString() + " - " + name;
            return name;
        }

        /// <summary>
        /// Parent record; the cat property reads and writes its id.
        /// </summary>
        public DTDBTestProcedure cat_obj;

        [Bindable(false)] 
        public DTDBTestProcedure Cat
        {
            get { return cat_obj; }
            set { cat_obj = value; }
        }
        public DTDBTestProcedure cat1_obj;
        [Bindable(false)]
        public DTDBTestProcedure Cat1
        {
            get { return cat1_obj; }
            set { cat1_obj = value; }
        }

        /// <summary>
        /// Null until assigned; GetItems then returns null rather than an empty list.
        /// </summary>
        public DSArrayList<DTDBTestProcedure> steps_list;
        [Bindable(false)] 
        public DSArrayList<DTDBTestProcedure> Steps { get { return steps_list; } set { steps_list = value; } }

        [Bindable(false)]
        public virtual IList<IDTTestProcedure> GetItems()
        {
            if (Steps == null) return null;
            DSArrayList<IDTTestProcedure> items = new DSArrayList<IDTTestProcedure>();
            for (int i = 0; i < Steps.Count; i++)
            {
                items.Add(Steps[i]);
            }
            return items;
        }
        public string code;

        /// <summary>
        /// Read-only views of duration and start_time; the same values are writable through
        /// Duration and StartTime.
        /// </summary>
        public double ADuration
        {
            get { return duration; }
        }
        public double AStartTime
        {
            get { return start_time; }
        }

        public string Code
        { 
            get { return code; }
            set { code = value; }
        }
        public int type;
        public int Type
        {
            get { return type; }
            set { type = value; }
        }
        public int Type1
        {
            get { return type1; }
            set { type1 = value; }
        }
        public int status;
        public int Status
        {
            get { return status; }
            set { status = value; }
        }
        public long cuser;
        public long CUser
        {
            get { return cuser; }
            set { cuser = value; }
        }
        public long duser;
        public long DUser
        {
            get { return duser; }
            set { duser = value; }
        }
        public long user;
        public long User
        {
            get { return user; }
            set { user = value; }
        }
        public DSDateTime cdate;
        public DSDateTime CDate
        {
            get { return cdate; }
            set { cdate = value; }
        }

        public string title;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        public string text;
        public string text2;
        public double start_time;
        public double duration;
        public double delay;
        public double delay2;
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public double Delay
        {
            get { return delay; }
            set { delay = value; }
        }
        public double Delay2
        {
            get { return delay2; }
            set { delay2 = value; }
        }

        public int order;
        public int Order
        {
            get { return order; }
            set { order = value; }
        }
        public int view_order;
        public int ViewOrder
        {
            get { return view_order; }
            set { view_order = value; }
        }


        public string params0;
        public string Params0
        {
            get { return params0; }
            set { params0 = value; }
        }

        public string params1;
        public string Params1
        {
            get { return params1; }
            set { params1 = value; }
        }

        public int action;
        public string action_params;


	    public int Action
        {
            get { return action; }
            set { action = value; }
        }
	    public string ActionParams
	    {
		    get{return action_params;}
		    set{action_params = value;}
	    }
        public double StartTime
        {
            get { return start_time; }
            set { start_time = value; }
        }

	    public string Text
	    {
		    get{return text;}
		    set{text = value;}
	    }
	    public string Text2
	    {
		    get{return text2;}
		    set{text2 = value;}
	    }


        /// <summary>
        /// Each colour is a hexadecimal string, and null means no colour is stored.
        /// </summary>
        public string text_color;
        public string text2_color;
        public string graph_color;
        public string bg_color;
        /// <summary>
        /// The getter converts the stored string on every call. The setter stores null for a null
        /// colour and otherwise stores its hexadecimal form.
        /// </summary>
        public DSColor TextColor
        {
            get
            {
                return DSColor.GetColorFromHexa(text_color);
            }
            set
            {
                if (value == null) text_color = null;
                else text_color = DSColor.GetHexaFromColor(value);
            }
        }
        public DSColor Text2Color
        {
            get
            {
                return DSColor.GetColorFromHexa(text2_color);
            }
            set
            {
                if (value == null) text2_color = null;
                else text2_color = DSColor.GetHexaFromColor(value);
            }
        }
        public DSColor GraphColor
        {
            get
            {
                return DSColor.GetColorFromHexa(graph_color);
            }
            set
            {
                if (value == null) graph_color = null;
                else graph_color = DSColor.GetHexaFromColor(value);
            }
        }
        public DSColor BackgroundColor
        {
            get
            {
                return DSColor.GetColorFromHexa(bg_color);
            }
            set
            {
                if (value == null) bg_color = null;
                else bg_color = DSColor.GetHexaFromColor(value);
            }
	    }

        public int alert_type;
        public string sound;
        public string image;
        public string video;

 
        public int AlertType
        {
            get { return alert_type; }
            set { alert_type = value; }
        }
        public string Sound
        {
            get { return sound; }
            set { sound = value; }
        }
        public string Image
        {
            get { return image; }
            set { image = value; }
        }
        public string Video
        {
            get { return video; }
            set { video = value; }
        }





        public int procedure_type;
        public int ProcedureType
        {
            get { return procedure_type; }
            set { procedure_type = value; }
        }
        public int stimulation_type;
        public int StimulationType
        {
            get { return stimulation_type; }
            set { stimulation_type = value; }
        }
        public int bp_measurement;
        public int BPMmeasurement
        {
            get { return bp_measurement; }
            set { bp_measurement = value; }
        }
        public bool ReadOnly
        {
            get { return read_only; }
            set { read_only = value; }
        }

        /// <summary>
        /// Reads 0 when there is no parent object. Setting 0 with no parent does nothing. Any other
        /// value creates an empty DTDBTestProcedure that holds only the id. For example, setting
        /// cat to 7 on a fresh record creates cat_obj with id 7. Setting cat to 0 afterwards keeps
        /// that object with id 0, so Cat stays non-null.
        /// </summary>
        public long cat
        {
            get
            {
                if (cat_obj == null) return 0;
                else return cat_obj.id;
            }
            set
            {
                if ((cat_obj == null) && (value == 0)) return;
                else if (cat_obj == null) cat_obj = new DTDBTestProcedure();

                cat_obj.id = value;
            }
        }
        /// <summary>
        /// Same rule for the second parent: cat1 reads 0 without cat1_obj, and a nonzero value
        /// creates a placeholder holding only the id.
        /// </summary>
        public long cat1
        {
            get
            {
                if (cat1_obj == null) return 0;
                else return cat1_obj.id;
            }
            set
            {
                if ((cat1_obj == null) && (value == 0)) return;
                else if (cat1_obj == null) cat1_obj = new DTDBTestProcedure();

                cat1_obj.id = value;
            }
        }
       
    }
}
