/*
 * Holds a patient's identity, contact, clinical and settings data as public fields and exposes
 * part of it through IDTPatient properties that read and write the same fields. DoCopy overwrites
 * one instance from another. ToXML writes a patient_info element with escaped text, and ToString
 * builds a short localised label of organisation, name, age and gender. AsPatientInfo turns an
 * IDTPatient into this type, returning the same object when it already is one and a copy for a
 * database patient.
 */
using System;
using System.Security;
using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib1.DO.Settings;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DTPatientInfo : IDTPatient
    {
        public string fname = "";
        public string mname = "";
        public string lname = "";

        public string address;
        public string address1;
        public string city;
        public string state;
        public string country;
        public string zipcode;

        public string email;
        public string phone;
        public string phone1;

        public string profession;
        public string organization;
        public string department;

        /// <summary>
        /// This starts as a new DSDateTime rather than null, so ToXML writes the birth date
        /// elements unless a caller assigns null; the BirthDay property reads and writes this
        /// field.
        /// </summary>
        public DSDateTime birhtDate = new DSDateTime();
        public double weight;
        public double height;
        public int traininglevel;
        public int hr_rest;
        public int hr_max;
        public int hr_max_ae;
        public double vo2max;

        public string mrn;
        public string mrn1;
        public string mrn2;
        public string mrn3;
        public string idn;
        public int race;
        public int sport;

        public string patient_code = "";

        public string room;
        public string color_tag;
        public string tag;
        public string salutation;
        public string technician;
        public string physician;
        public string physician1;
        public string nurse;

        public string skype;
 
        public string settings;
        public string options;

        public string channels_settings;
        public string device_settings;
        public string patient_settings;
        public string view_settings;
        public string filter_settings;
        public string analysis_settings;

        public string symptoms = "";
        public string medicaments = "";

        public int patient_status;
        public int patient_status1;	
        /// <summary>
        /// ToString reads 2 as female and every other value, including 0, as male; the Sex property
        /// casts to byte on set.
        /// </summary>
        public byte sex;
        public int type;
        public int status;
        /// <summary>
        /// Age is held as a byte, so it ranges from 0 to 255.
        /// </summary>
        public byte age;

        /// <summary>
        /// Untyped reference that DoCopy shares between instances rather than cloning.
        /// </summary>
        public object patient_obj = null;

        public string patientcomment1;
        public string usercode;
        public string userprofile;

        /// <summary>
        /// Overwrites this instance's fields from infoFrom; copying from itself or from null does
        /// nothing. Strings and patient_obj become shared references. status and LastDateUsed are
        /// left unchanged, and a null source birth date leaves this one's birth date as it was.
        /// </summary>
        public void DoCopy(DTPatientInfo infoFrom)
        {
            if (infoFrom == this) return;
            if (infoFrom == null) return;

            fname = infoFrom.fname;
            lname = infoFrom.lname;
            mname = infoFrom.mname;
            sex = infoFrom.sex;
            profession = infoFrom.profession;
            patientcomment1 = infoFrom.patientcomment1;

            department = infoFrom.department;
            organization = infoFrom.organization;

            address = infoFrom.address;
            address1 = infoFrom.address1;
            city = infoFrom.city;
            state = infoFrom.state;

            zipcode = infoFrom.zipcode;
            country = infoFrom.country;

            phone = infoFrom.phone;
            phone1 = infoFrom.phone1;
            email = infoFrom.email;

            patient_obj = infoFrom.patient_obj;
            type = infoFrom.type;

            mrn = infoFrom.mrn;
            mrn1 = infoFrom.mrn1;
            mrn2 = infoFrom.mrn2;
            mrn3 = infoFrom.mrn3;
            weight = infoFrom.weight;
            height = infoFrom.height;
            traininglevel = infoFrom.traininglevel;
            sport = infoFrom.sport;
            race = infoFrom.race;

            room = infoFrom.room;
            color_tag = infoFrom.color_tag;
            tag = infoFrom.tag;
            salutation = infoFrom.salutation;

            symptoms = infoFrom.symptoms;
            medicaments = infoFrom.medicaments;

            technician = infoFrom.technician;
            physician = infoFrom.physician;
            physician1 = infoFrom.physician1;
            nurse = infoFrom.nurse;
            skype = infoFrom.skype;

            patient_status = infoFrom.patient_status;
            patient_status1 = infoFrom.patient_status1;

            settings = infoFrom.settings;
            options = infoFrom.options;

            channels_settings = infoFrom.channels_settings;
            device_settings = infoFrom.device_settings;
            patient_settings = infoFrom.patient_settings;
            view_settings = infoFrom.view_settings;
            filter_settings = infoFrom.filter_settings;
            analysis_settings = infoFrom.analysis_settings;

            idn = infoFrom.idn;
            age = infoFrom.age;

            hr_rest = infoFrom.hr_rest;
            hr_max = infoFrom.hr_max;
            hr_max_ae = infoFrom.hr_max_ae;
            vo2max = infoFrom.vo2max;

            patient_code = infoFrom.patient_code;

            usercode = infoFrom.usercode;
            userprofile = infoFrom.userprofile;

            // The birth date is rebuilt from year, month and day through DateTime, so any time of
            // day is dropped: a source of day 5 at 14:30 becomes day 5 at 00:00. This relies on
            // DSDateTime converting from DateTime.
            if (infoFrom.birhtDate != null)
            {
                birhtDate = new DateTime(infoFrom.birhtDate.Year, infoFrom.birhtDate.Month, infoFrom.birhtDate.Day);
            }
        }

        /// <summary>
        /// Writes one patient_info element followed by a newline. Last and first name, age, type,
        /// sex, weight, height and training level are always written. Other text fields appear only
        /// when non-null and non-empty, and other numbers only when non-zero. Text goes through
        /// XmlText, while numbers are concatenated with the current culture's default formatting,
        /// so a weight of 72.5 may come out as 72,5.
        /// </summary>
        public string ToXML()
        {
            DSStringBuilder stpat = "";
            DTPatientInfo p = this;

            stpat += "<patient_info>";

            // XmlText returns null for a null name, and concatenating null adds nothing, so a null
            // lname still gives an empty lname element.
            stpat += "<lname>" + XmlText(p.lname) + "</lname><fname>" + XmlText(p.fname) + "</fname>";
            // The ?. with ?? false makes a null string behave like an empty one, so the element is
            // skipped in both cases.
            if (p.mname?.IsNotEmpty() ?? false) stpat += "<mname>" + XmlText(p.mname) + "</mname>";

            stpat += "<age>" + p.age + "</age><type>" + p.type + "</type><sex>" + p.sex + "</sex>";
            stpat += "<weight>" + p.weight + "</weight><height>" + p.height + "</height><traininglevel>" + p.traininglevel + "</traininglevel>";

            if (p.birhtDate != null)
            {
                // Day and month are not zero-padded, e.g. 5 March 1980 is written as 5/3/1980; the
                // next line writes the same parts again as separate elements.
                stpat += "<birthdate>" + p.birhtDate.Day + "/" + p.birhtDate.Month + "/" + p.birhtDate.Year + "</birthdate>";
                stpat += "<birthdate_Day>" + p.birhtDate.Day + "</birthdate_Day><birthdate_Month>" + p.birhtDate.Month + "</birthdate_Month><birthdate_Year>" + p.birhtDate.Year + "</birthdate_Year>";
            }
            // A value of 0 for race, sport or either status is treated as unset and omitted.
            if (p.race != 0) stpat += "<race>" + p.race + "</race>";
            if (p.sport != 0) stpat += "<sport>" + p.sport + "</sport>";
            if (p.patient_status != 0) stpat += "<patient_status>" + p.patient_status + "</patient_status>";
            if (p.patient_status1 != 0) stpat += "<patient_status1>" + p.patient_status1 + "</patient_status1>";

            if (p.patient_code?.IsNotEmpty() ?? false) stpat += "<patientcode>" + XmlText(p.patient_code) + "</patientcode>";

            //address, city, state, zipcode, country, phone, email
            if (p.address?.IsNotEmpty() ?? false) stpat += "<address>" + XmlText(p.address) + "</address>";
            if (p.address1?.IsNotEmpty() ?? false) stpat += "<address1>" + XmlText(p.address1) + "</address1>";
            if (p.city?.IsNotEmpty() ?? false) stpat += "<city>" + XmlText(p.city) + "</city>";
            if (p.state?.IsNotEmpty() ?? false) stpat += "<state>" + XmlText(p.state) + "</state>";
            if (p.zipcode?.IsNotEmpty() ?? false) stpat += "<zipcode>" + XmlText(p.zipcode) + "</zipcode>";
            if (p.country?.IsNotEmpty() ?? false) stpat += "<country>" + XmlText(p.country) + "</country>";
            if (p.phone?.IsNotEmpty() ?? false) stpat += "<phone>" + XmlText(p.phone) + "</phone>";
            if (p.phone1?.IsNotEmpty() ?? false) stpat += "<phone1>" + XmlText(p.phone1) + "</phone1>";
            if (p.email?.IsNotEmpty() ?? false) stpat += "<email>" + XmlText(p.email) + "</email>";
            if (p.skype?.IsNotEmpty() ?? false) stpat += "<skype>" + XmlText(p.skype) + "</skype>";

            //profession, organization
            if (p.profession?.IsNotEmpty() ?? false) stpat += "<profession>" + XmlText(p.profession) + "</profession>";
            if (p.organization?.IsNotEmpty() ?? false) stpat += "<organization>" + XmlText(p.organization) + "</organization>";
            if (p.department?.IsNotEmpty() ?? false) stpat += "<department>" + XmlText(p.department) + "</department>";
            if (p.patientcomment1?.IsNotEmpty() ?? false) stpat += "<patientcomment1>" + XmlText(p.patientcomment1) + "</patientcomment1>";

            //vo2max hrmax hrrest 
            if (p.vo2max != 0) stpat += "<vo2max>" + p.vo2max + "</vo2max>";
            if (p.hr_rest != 0) stpat += "<hr_rest>" + p.hr_rest + "</hr_rest>";
            if (p.hr_max != 0) stpat += "<hr_max>" + p.hr_max + "</hr_max>";
            if (p.hr_max_ae != 0) stpat += "<hr_max_ae>" + p.hr_max_ae + "</hr_max_ae>";

            //mrn, mrn1, mrn2, mrn3
            if (p.mrn?.IsNotEmpty() ?? false) stpat += "<mrn>" + XmlText(p.mrn) + "</mrn>";
            if (p.mrn1?.IsNotEmpty() ?? false) stpat += "<mrn1>" + XmlText(p.mrn1) + "</mrn1>";
            if (p.mrn2?.IsNotEmpty() ?? false) stpat += "<mrn2>" + XmlText(p.mrn2) + "</mrn2>";
            if (p.mrn3?.IsNotEmpty() ?? false) stpat += "<mrn3>" + XmlText(p.mrn3) + "</mrn3>";
            if (p.idn?.IsNotEmpty() ?? false) stpat += "<idn>" + XmlText(p.idn) + "</idn>";

            //usercode, userprofile
            if (p.usercode?.IsNotEmpty() ?? false) stpat += "<usercode>" + XmlText(p.usercode) + "</usercode>";
            if (p.userprofile?.IsNotEmpty() ?? false) stpat += "<userprofile>" + XmlText(p.userprofile) + "</userprofile>";

            //room,  color_tag, tag, 
            if (p.room?.IsNotEmpty() ?? false) stpat += "<room>" + XmlText(p.room) + "</room>";
            if (p.color_tag?.IsNotEmpty() ?? false) stpat += "<color_tag>" + XmlText(p.color_tag) + "</color_tag>";
            if (p.tag?.IsNotEmpty() ?? false) stpat += "<tag>" + XmlText(p.tag) + "</tag>";

            //salutation, technician, physician, physician1, nurse
            if (p.salutation?.IsNotEmpty() ?? false) stpat += "<salutation>" + XmlText(p.salutation) + "</salutation>";
            if (p.technician?.IsNotEmpty() ?? false) stpat += "<technician>" + XmlText(p.technician) + "</technician>";
            if (p.physician?.IsNotEmpty() ?? false) stpat += "<physician>" + XmlText(p.physician) + "</physician>";
            if (p.physician1?.IsNotEmpty() ?? false) stpat += "<physician1>" + XmlText(p.physician1) + "</physician1>";
            if (p.nurse?.IsNotEmpty() ?? false) stpat += "<nurse>" + XmlText(p.nurse) + "</nurse>";

            // The language element comes from the global context's current language, not from the
            // patient.
            stpat += "<language>" + XmlText(MivoNexContext.Global.Properties.GetLanguage().ToString()) + "</language>";

            stpat += "</patient_info>\n";

            return stpat.ToString();
        }

        /// <summary>
        /// SecurityElement.Escape replaces &amp;, &lt;, &gt;, double quote and apostrophe with XML
        /// entities; a null value passes through as null.
        /// </summary>
        internal static string XmlText(string value)
        {
            return value == null ? null : SecurityElement.Escape(value);
        }

        /// <summary>
        /// Builds a one-line label from organisation, first and last name, age and gender, with
        /// labels from MivoNexContext.Global.GetText. For example, with everything set, age 40 and
        /// sex 2, the result reads ORG \ FIRST LAST  Age:40 Gender:Female with a trailing space and
        /// the labels in their translated form.
        /// </summary>
        public override string ToString()
        {
            string res = "";
            if (OrganizationName != null && OrganizationName != "")
                res += OrganizationName + " \\ ";
            else
                res += OrganizationName + " ";
            if (fname != null && fname != "")
                res += fname + " ";
            if (lname != null && lname != "")
                res += lname + " ";
            // The leading space here and the trailing space after the last name leave two spaces
            // before the age label.
            res += " " + MivoNexContext.Global.GetText("Age") + ":" + age + " ";
            if (sex == 2)
                res += MivoNexContext.Global.GetText("Gender") + ":" + MivoNexContext.Global.GetText("Female") + " ";            
            else
                res +=  MivoNexContext.Global.GetText("Gender") + ":" + MivoNexContext.Global.GetText("Male") + " ";            
            return res;
        }

        /// <summary>
        /// Returns the same instance for a DTPatientInfo, so edits to the result affect the
        /// caller's object. For a DTDBPatient it returns whatever that patient's DoCopyTo gives for
        /// a fresh DTPatientInfo. null or any other IDTPatient yields null.
        /// </summary>
        public static DTPatientInfo AsPatientInfo(IDTPatient patient_obj)
        {
            if (patient_obj is DTPatientInfo) return (DTPatientInfo)patient_obj;
            if (patient_obj is DTDBPatient) return ((DTDBPatient)patient_obj).DoCopyTo(new DTPatientInfo());
            return null;
        }

        #region IDTPatient Members

        /// <summary>
        /// DBID is stored in patient_code, so setting it also changes the patientcode element that
        /// ToXML writes.
        /// </summary>
        public string DBID
        {
            get
            {
                return patient_code;
            }
            set
            {
                patient_code = value;
            }
        }

        /// <summary>
        /// Read-only view of organization; ToString uses it for the label prefix.
        /// </summary>
        public string OrganizationName
        {
            get
            {
                return organization;
            }
        }

        public string FirstName
        {
            get { return fname; }
            set { fname = value; }
        }

        public string LastName
        {
            get { return lname; }
            set { lname = value; }
        }

        public string MiddleName
        {
            get { return mname; }
            set { mname = value; }
        }

        public DSDateTime BirthDay
        {
            get
            {
                return birhtDate;
            }
            set
            {
                birhtDate = value;
            }
        }

        public int Age
        {
            get
            {
                return age;
            }
            set
            {
                // Casting to byte keeps only values from 0 to 255; in the default unchecked
                // context, 300 wraps to 44 instead of throwing.
                age = (byte)value;
            }
        }

        public int Sex {
            get
            {
                return sex;
            }
            set
            {
                // This uses the same byte cast as Age; ToString reads only the value 2 as female.
                sex = (byte)value;
            }
        }

        public double Weight {
            get 
            {
                return weight;
            }
            set
            {
                weight = value;
            }
        }        
        public double Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        /// <summary>
        /// Auto-property with its own storage; neither DoCopy nor ToXML touches it.
        /// </summary>
        public DSDateTime LastDateUsed { get; set; }

        #endregion
 
    }
}
