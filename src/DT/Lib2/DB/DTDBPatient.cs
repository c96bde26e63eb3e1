/*
 * Holds one patient record as a flat set of public fields, exposes most of them again as
 * IDTPatient properties, and converts between that record and a DTPatientInfo. Data from a
 * DTPatientInfo comes in through the DTPatientInfo constructor, GetPersonInfo or
 * DoCopy(DTPatientInfo), which rebuild the department, organization and address objects from plain
 * strings. DoCopyTo writes the record back into a DTPatientInfo and links that info to this
 * instance. DoCopy(DTDBPatient) copies one record onto another. Linked objects sit in nullable
 * *_obj fields, and the dt_* and device properties read and write their ids (and some names),
 * creating the object on first non-empty write.
 */
namespace GALRALIX.DT.Lib2.DB
{
    using GALRALIX.DT.Lib1.DO;
    using GALRALIX.DT.Lib1.DO.Signal;
    using GALRALIX.DT.Lib2.Base;
    using GALRALIX.Lib.Utils;

    /// <summary>
    /// Patient record used both as IDTPatient and as a field holder for the DTDBObject base; the
    /// lower-case public fields are what the copy methods and properties read and write directly.
    /// </summary>
    public class DTDBPatient : DTDBObject, IDTPatient
    {
        /// <summary>
        /// Starts as an empty address object so address fields can be set without a null check;
        /// DoCopy(DTPatientInfo) replaces it with a fresh one, while DoCopy(DTDBPatient) may set it
        /// to null if the source has none.
        /// </summary>
        public DTDBAddress? address_obj = new DTDBAddress();

        /// <summary>
        /// Non-null by default; DoCopy(DTDBPatient) can still assign null if the source's code is
        /// null.
        /// </summary>
        public string code = "";

        public string? code1;

        public string? description1 = "";

        public string firstname = "";

        public string lastname = "";

        public string middlename = "";

        /// <summary>
        /// Returned by LastDateUsed; only DoCopy(DTDBPatient) sets it in this class.
        /// </summary>
        public DSDateTime? cdate;

        public DSDateTime? birthday;

        public DSDateTime? position_date;

        /// <summary>
        /// Nullable link to a department; dt_department and department_name read through it and
        /// create it on demand.
        /// </summary>
        public DTDBDepartment? department_obj;

        /// <summary>
        /// Two device links, reached only through the device and device1 id properties; neither
        /// copy method touches them.
        /// </summary>
        public DTDBDevice? device_obj;

        public DTDBDevice? device1_obj;

        public DTDBAdviser? adviser_obj;

        public DTDBEducation? education_obj;

        /// <summary>
        /// Written into DTPatientInfo as a byte by DoCopyTo, so only 0–255 fit there;
        /// DoCopy(DTPatientInfo) also uses it to derive a birthday when none is given.
        /// </summary>
        public int age;

        /// <summary>
        /// ToString treats 2 as female and every other value, including 0, as male; DoCopyTo
        /// narrows it to a byte.
        /// </summary>
        public int sex;

        public int status;

        /// <summary>
        /// Set to 2 by the parameterless constructor and left at 0 by the DTPatientInfo
        /// constructor.
        /// </summary>
        public int type;

        public string? image;

        public string? level;

        public long cuser;

        public long duser;

        public long user;

        public long userprofile;

        public DTDBOrganization? organization_obj;

        public DTDBProfession? profession_obj;

        public DTDBPosition? position_obj;

        public string note = "";

        public string param = "";

        public string other = "";

        public string other1 = "";

        public string other2 = "";

        public string other3 = "";

        public string? medicaments;

        public string? symptoms;

        public string? technician;

        public string? physician;

        public string? physician1;

        public string? nurse;

        public string? skype;

        public int patient_status;

        public int patient_status1;

        /// <summary>
        /// Eight settings strings copied as they are in both directions by every copy method; this
        /// class never reads their contents.
        /// </summary>
        public string? settings;

        public string? options;

        public string? channels_settings;

        public string? device_settings;

        public string? patient_settings;

        public string? view_settings;

        public string? filter_settings;

        public string? analysis_settings;

        /// <summary>
        /// Only DoCopy(DTDBPatient) assigns this, taking the source's list object as is.
        /// </summary>
        public DSArrayList<DTDBSession>? session_list;

        public int traininglevel;

        public int race;

        public int sport;

        public string? room;

        public string? color_tag;

        public string? tag;

        public string? salutation;

        public string? mrn;

        public string? mrn1;

        public string? mrn2;

        public string? mrn3;

        public string? idn;

        public double weight;

        public double height;

        public int hr_rest;

        public int hr_max;

        public int hr_max_ae;

        public double vo2max;

        /// <summary>
        /// The parameterless constructor is the only place that gives type a non-zero default;
        /// DTDBReport, DTDBSession and DTDBSignal use it when they create a patient from an id.
        /// </summary>
        public DTDBPatient()
        {
            this.type = 2;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so type stays 0; with null info the
        /// object keeps only field initializer defaults.
        /// </summary>
        public DTDBPatient(DTPatientInfo? patientinfo)
        {
            if (patientinfo == null)
            {
                return;
            }

            // Resolves to the DTPatientInfo overload of DoCopy, so names, address and ids are
            // taken from the info object.
            GetPersonInfo(this, patientinfo);
        }

        /// <summary>
        /// Exposes cdate as the last-used date, so it is empty or null until a copy from another
        /// DTDBPatient fills it.
        /// </summary>
        public DSDateTime LastDateUsed => this.cdate;

        /// <summary>
        /// Null when no organization is linked, otherwise whatever name the linked object holds.
        /// </summary>
        public string? OrganizationName => this.organization_obj?.name;

        /// <summary>
        /// Properties from here to VO2Max are plain pass-throughs to the fields above, with no
        /// checks or conversion; setting one is the same as writing its field.
        /// </summary>
        public string Code
        {
            get => this.code;
            set => this.code = value;
        }

        public int Type
        {
            get => this.type;
            set => this.type = value;
        }

        public int Status
        {
            get => this.status;
            set => this.status = value;
        }

        /// <summary>
        /// The name properties are declared nullable although the fields start as empty strings, so
        /// a caller can store null and ToString then skips that part.
        /// </summary>
        public string? FirstName
        {
            get => this.firstname;
            set => this.firstname = value;
        }

        public string? LastName
        {
            get => this.lastname;
            set => this.lastname = value;
        }

        public string? MiddleName
        {
            get => this.middlename;
            set => this.middlename = value;
        }

        public string? Code1
        {
            get => this.code1;
            set => this.code1 = value;
        }

        public string? Description1
        {
            get => this.description1;
            set => this.description1 = value;
        }

        public int Age
        {
            get => this.age;
            set => this.age = value;
        }

        public DSDateTime? BirthDay
        {
            get => this.birthday;
            set => this.birthday = value;
        }

        public int Sex
        {
            get => this.sex;
            set => this.sex = value;
        }

        public string Note
        {
            get => this.note;
            set => this.note = value;
        }

        public string? Image
        {
            get => this.image;
            set => this.image = value;
        }

        public DSDateTime? PositionDate
        {
            get => this.position_date;
            set => this.position_date = value;
        }

        public string? Level
        {
            get => this.level;
            set => this.level = value;
        }

        public string? Medicaments
        {
            get => this.medicaments;
            set => this.medicaments = value;
        }

        public string? Symptoms
        {
            get => this.symptoms;
            set => this.symptoms = value;
        }

        public string? Technician
        {
            get => this.technician;
            set => this.technician = value;
        }

        public string? Physician
        {
            get => this.physician;
            set => this.physician = value;
        }

        public string? Physician1
        {
            get => this.physician1;
            set => this.physician1 = value;
        }

        public int PatientStatus
        {
            get => this.patient_status;
            set => this.patient_status = value;
        }

        public int PatientStatus1
        {
            get => this.patient_status1;
            set => this.patient_status1 = value;
        }

        public string? Nurse
        {
            get => this.nurse;
            set => this.nurse = value;
        }

        public string? Skype
        {
            get => this.skype;
            set => this.skype = value;
        }

        public int TrainingLevel
        {
            get => this.traininglevel;
            set => this.traininglevel = value;
        }

        public int Race
        {
            get => this.race;
            set => this.race = value;
        }

        public int Sport
        {
            get => this.sport;
            set => this.sport = value;
        }

        public string? ColorTag
        {
            get => this.color_tag;
            set => this.color_tag = value;
        }

        public string? Tag
        {
            get => this.tag;
            set => this.tag = value;
        }

        public string? Room
        {
            get => this.room;
            set => this.room = value;
        }

        public string? Salutation
        {
            get => this.salutation;
            set => this.salutation = value;
        }

        public string? MRN
        {
            get => this.mrn;
            set => this.mrn = value;
        }

        public string? MRN1
        {
            get => this.mrn1;
            set => this.mrn1 = value;
        }

        public string? MRN2
        {
            get => this.mrn2;
            set => this.mrn2 = value;
        }

        public string? MRN3
        {
            get => this.mrn3;
            set => this.mrn3 = value;
        }

        public string? IDN
        {
            get => this.idn;
            set => this.idn = value;
        }

        public double Weight
        {
            get => this.weight;
            set => this.weight = value;
        }

        public double Height
        {
            get => this.height;
            set => this.height = value;
        }

        public int HRRest
        {
            get => this.hr_rest;
            set => this.hr_rest = value;
        }

        public int HRMax
        {
            get => this.hr_max;
            set => this.hr_max = value;
        }

        public int HRMaxAe
        {
            get => this.hr_max_ae;
            set => this.hr_max_ae = value;
        }

        public double VO2Max
        {
            get => this.vo2max;
            set => this.vo2max = value;
        }

        /// <summary>
        /// Builds a one-line label "first middle last Age:N Gender:X " with a trailing space; for
        /// example firstname "Ann", empty middlename, lastname "Lee", age 40, sex 2 gives "Ann Lee
        /// " followed by the Age and Gender texts.
        /// </summary>
        public override string? ToString()
        {
            // Each name part is added only if non-empty, and a space is put before it only when
            // text already holds something, so missing parts leave no double spaces.
            var text = this.firstname ?? "";

            if (this.middlename != null && this.middlename.Length > 0)
            {
                if (text.Length > 0)
                {
                    text += " ";
                }

                text += this.middlename;
            }

            if (this.lastname != null && this.lastname.Length > 0)
            {
                if (text.Length > 0)
                {
                    text += " ";
                }

                text += this.lastname;
            }

            // The age part is appended even when all names are empty, in which case the result
            // starts with a space.
            text = text + " " + this.GetText("Age") + ":" + this.Age + " ";

            // Only the value 2 selects the female text; every other sex value falls to the male
            // branch.
            if (this.Sex == 2)
            {
                text = text + this.GetText("Gender") + ":" + this.GetText("KEY_Female") + " ";
            }
            else
            {
                text = text + this.GetText("Gender") + ":" + this.GetText("KEY_Male") + " ";
            }

            return text;
        }

        /// <summary>
        /// Static helper that fills an existing patient from a DTPatientInfo and returns the same
        /// instance, so it can be chained; a null info leaves pa untouched, and a null pa returns
        /// null.
        /// </summary>
        public static DTDBPatient? GetPersonInfo(DTDBPatient? pa, DTPatientInfo? info)
        {
            if (info == null || pa == null)
            {
                return pa;
            }

            // The DTPatientInfo overload is chosen here, so the linked department, organization
            // and address objects are replaced with new ones built from the info.
            pa.DoCopy(info);
            return pa;
        }

        /// <summary>
        /// Copies one patient record onto this one field by field; linked objects and the session
        /// list are assigned directly rather than rebuilt, unlike the DTPatientInfo overload. A
        /// null source leaves this record unchanged.
        /// </summary>
        public void DoCopy(DTDBPatient? infoFrom)
        {
            if (infoFrom == null)
            {
                return;
            }

            // Of the base members only id and description are copied; among this class's fields,
            // device_obj, device1_obj and other through other3 are also left as they were.
            this.id = infoFrom.id;
            this.firstname = infoFrom.firstname;
            this.lastname = infoFrom.lastname;
            this.middlename = infoFrom.middlename;
            this.sex = infoFrom.sex;
            this.description = infoFrom.description;
            this.note = infoFrom.note;
            this.param = infoFrom.param;
            // Assigning these object fields makes both patients refer to the same profession,
            // department and organization objects, so a later name or id change through one is
            // seen through the other.
            this.profession_obj = infoFrom.profession_obj;
            this.department_obj = infoFrom.department_obj;
            this.organization_obj = infoFrom.organization_obj;

            this.address_obj = infoFrom.address_obj;
            this.technician = infoFrom.technician;
            this.physician = infoFrom.physician;
            this.physician1 = infoFrom.physician1;
            this.patient_status = infoFrom.patient_status;
            this.patient_status1 = infoFrom.patient_status1;
            this.nurse = infoFrom.nurse;
            this.skype = infoFrom.skype;
            this.symptoms = infoFrom.symptoms;
            this.medicaments = infoFrom.medicaments;
            this.settings = infoFrom.settings;
            this.options = infoFrom.options;
            this.channels_settings = infoFrom.channels_settings;
            this.device_settings = infoFrom.device_settings;
            this.patient_settings = infoFrom.patient_settings;
            this.view_settings = infoFrom.view_settings;
            this.filter_settings = infoFrom.filter_settings;
            this.analysis_settings = infoFrom.analysis_settings;

            this.room = infoFrom.room;
            this.color_tag = infoFrom.color_tag;
            this.tag = infoFrom.tag;
            this.race = infoFrom.race;
            this.sport = infoFrom.sport;
            this.salutation = infoFrom.salutation;
            this.mrn = infoFrom.mrn;
            this.mrn1 = infoFrom.mrn1;
            this.mrn2 = infoFrom.mrn2;
            this.mrn3 = infoFrom.mrn3;
            this.weight = infoFrom.weight;
            this.height = infoFrom.height;
            this.traininglevel = infoFrom.traininglevel;
            this.idn = infoFrom.idn;
            this.age = infoFrom.age;
            this.hr_rest = infoFrom.hr_rest;
            this.hr_max = infoFrom.hr_max;
            this.hr_max_ae = infoFrom.hr_max_ae;
            this.vo2max = infoFrom.vo2max;
            this.birthday = infoFrom.birthday;
            this.education_obj = infoFrom.education_obj;
            this.position_obj = infoFrom.position_obj;
            this.adviser_obj = infoFrom.adviser_obj;
            this.level = infoFrom.level;
            // The session list object is taken over as is, so both records see the same list.
            this.session_list = infoFrom.session_list;
            this.code = infoFrom.code;
            this.type = infoFrom.type;
            this.status = infoFrom.status;
            this.cuser = infoFrom.cuser;
            this.duser = infoFrom.duser;
            this.user = infoFrom.user;
            this.userprofile = infoFrom.userprofile;
            this.cdate = infoFrom.cdate;
            this.code1 = infoFrom.code1;
            this.description1 = infoFrom.description1;
            this.image = infoFrom.image;
            this.position_date = infoFrom.position_date;
        }

        /// <summary>
        /// Fills this record from a DTPatientInfo: numeric ids are parsed from its code strings,
        /// names and clinical texts are copied, and department, organization and address are
        /// rebuilt as new objects carrying only names. A null info leaves the record unchanged.
        /// </summary>
        public void DoCopy(DTPatientInfo? infoFrom)
        {
            if (infoFrom == null)
            {
                return;
            }

            // An empty or null patient_code leaves the current ID in place; only a non-empty code
            // is converted, with 0 passed as the fallback value.
            if (infoFrom.patient_code != null && !infoFrom.patient_code.Equals(""))
            {
                // Goes through the ID property of the base type, while user and userprofile below
                // are written straight into fields.
                this.ID = DSConvert.ToInt(infoFrom.patient_code, 0);
            }

            if (infoFrom.usercode != null && !infoFrom.usercode.Equals(""))
            {
                this.user = DSConvert.ToInt(infoFrom.usercode, 0);
            }

            if (infoFrom.userprofile != null && !infoFrom.userprofile.Equals(""))
            {
                this.userprofile = DSConvert.ToInt(infoFrom.userprofile, 0);
            }

            // Name fields take the info's values as they are, so a null name in the info becomes
            // null here.
            this.firstname = infoFrom.fname;
            this.lastname = infoFrom.lname;
            this.middlename = infoFrom.mname;
            this.sex = infoFrom.sex;
            // Both description and note come from the same comment field; DoCopyTo reads
            // description first and falls back to note only when description is an empty string.
            this.description = infoFrom.patientcomment1;
            this.note = infoFrom.patientcomment1;
            this.symptoms = infoFrom.symptoms;
            this.medicaments = infoFrom.medicaments;
            this.technician = infoFrom.technician;
            this.physician = infoFrom.physician;
            this.physician1 = infoFrom.physician1;


            // New objects are built with id 0 and the info's names, so after this call
            // dt_department and dt_organization return 0 while department_name and
            // organization_name return the copied names.
            this.department_obj = new DTDBDepartment(0, infoFrom.department);
            this.organization_obj = new DTDBOrganization(0, infoFrom.organization);
            this.patient_status = infoFrom.patient_status;
            this.patient_status1 = infoFrom.patient_status1;

            this.nurse = infoFrom.nurse;
            this.skype = infoFrom.skype;
            this.settings = infoFrom.settings;
            this.options = infoFrom.options;
            this.channels_settings = infoFrom.channels_settings;
            this.device_settings = infoFrom.device_settings;
            this.patient_settings = infoFrom.patient_settings;
            this.view_settings = infoFrom.view_settings;
            this.filter_settings = infoFrom.filter_settings;
            this.analysis_settings = infoFrom.analysis_settings;

            // A new address object replaces any existing one; state and country become places with
            // id 0 and just the names from the info.
            this.address_obj = new DTDBAddress();
            this.address_obj.address = infoFrom.address;
            this.address_obj.address1 = infoFrom.address1;
            this.address_obj.city = infoFrom.city;
            // State and country are wrapped in DTDBPlace objects, which DoCopyTo later reads back
            // by name only when they are non-null.
            this.address_obj.state_obj = new DTDBPlace(0, infoFrom.state);
            this.address_obj.zipcode = infoFrom.zipcode;
            this.address_obj.country_obj = new DTDBPlace(0, infoFrom.country);
            this.address_obj.phone = infoFrom.phone;
            this.address_obj.phone1 = infoFrom.phone1;
            this.address_obj.email = infoFrom.email;
            this.room = infoFrom.room;
            this.color_tag = infoFrom.color_tag;
            this.tag = infoFrom.tag;
            this.race = infoFrom.race;
            this.sport = infoFrom.sport;
            this.salutation = infoFrom.salutation;
            this.mrn = infoFrom.mrn;
            this.mrn1 = infoFrom.mrn1;
            this.mrn2 = infoFrom.mrn2;
            this.mrn3 = infoFrom.mrn3;
            this.weight = infoFrom.weight;
            this.height = infoFrom.height;
            this.traininglevel = infoFrom.traininglevel;
            this.idn = infoFrom.idn;
            this.age = infoFrom.age;
            this.hr_rest = infoFrom.hr_rest;
            this.hr_max = infoFrom.hr_max;
            this.hr_max_ae = infoFrom.hr_max_ae;
            this.vo2max = infoFrom.vo2max;
            // A birth date in the info wins; without one, a birthday is derived from age alone.
            if (infoFrom.birhtDate != null)
            {
                this.birthday = infoFrom.birhtDate;
            }
            else
            {
                // The derived birthday is 1 January of the current year minus age, for example age
                // 40 in year Y gives 1 January of Y−40; age 0 gives 1 January of the current year.
                this.birthday = new DSDateTime(DSDateTime.Now.Year - infoFrom.age, 1, 1);
            }
        }

        /// <summary>
        /// Writes this record into a DTPatientInfo and returns that same object, or null when
        /// infoTo is null; fields with no source here keep the values infoTo already had.
        /// </summary>
        public DTPatientInfo? DoCopyTo(DTPatientInfo? infoTo)
        {
            if (infoTo == null)
            {
                return null;
            }

            infoTo.fname = this.firstname;
            infoTo.lname = this.lastname;
            infoTo.mname = this.middlename;
            // sex and age are narrowed to byte for DTPatientInfo, so only values 0–255 fit.
            infoTo.sex = (byte)this.sex;
            // Only an empty description falls back to note; a null description is passed through
            // as null.
            infoTo.patientcomment1 = this.description;
            if (infoTo.patientcomment1 == "")
            {
                infoTo.patientcomment1 = this.note;
            }

            // Each of profession, department and organization becomes its linked object's name, or
            // an empty string when no object is linked, so these three are always overwritten.
            if (this.profession_obj != null)
            {
                infoTo.profession = this.profession_obj.name;
            }
            else
            {
                infoTo.profession = "";
            }

            if (this.department_obj != null)
            {
                infoTo.department = this.department_obj.name;
            }
            else
            {
                infoTo.department = "";
            }

            if (this.organization_obj != null)
            {
                infoTo.organization = this.organization_obj.name;
            }
            else
            {
                infoTo.organization = "";
            }


            // With no address object the whole block is skipped and infoTo keeps its previous
            // address, city, phone and email values.
            if (this.address_obj != null)
            {
                infoTo.address = this.address_obj.address;
                infoTo.address1 = this.address_obj.address1;
                infoTo.city = this.address_obj.city;
                // State and country are written only when their place objects exist; otherwise the
                // values already in infoTo stay.
                if (this.address_obj.state_obj != null)
                {
                    infoTo.state = this.address_obj.state_obj.name;
                }

                infoTo.zipcode = this.address_obj.zipcode;
                if (this.address_obj.country_obj != null)
                {
                    infoTo.country = this.address_obj.country_obj.name;
                }

                infoTo.phone = this.address_obj.phone;
                infoTo.phone1 = this.address_obj.phone1;
                infoTo.email = this.address_obj.email;
            }

            // Links the info back to this patient instance, so later reads of patient_obj reach
            // this same object.
            infoTo.patient_obj = this;
            infoTo.symptoms = this.symptoms;
            infoTo.medicaments = this.medicaments;
            infoTo.technician = this.technician;
            infoTo.physician = this.physician;
            infoTo.physician1 = this.physician1;
            infoTo.patient_status = this.patient_status;
            infoTo.patient_status1 = this.patient_status1;
            infoTo.nurse = this.nurse;
            infoTo.skype = this.skype;

            infoTo.settings = this.settings;
            infoTo.options = this.options;
            infoTo.channels_settings = this.channels_settings;
            infoTo.device_settings = this.device_settings;
            infoTo.patient_settings = this.patient_settings;
            infoTo.view_settings = this.view_settings;
            infoTo.filter_settings = this.filter_settings;
            infoTo.analysis_settings = this.analysis_settings;

            infoTo.room = this.room;
            infoTo.color_tag = this.color_tag;
            infoTo.tag = this.tag;
            infoTo.race = this.race;
            infoTo.sport = this.sport;
            infoTo.salutation = this.salutation;
            infoTo.mrn = this.mrn;
            infoTo.mrn1 = this.mrn1;
            infoTo.mrn2 = this.mrn2;
            infoTo.mrn3 = this.mrn3;
            infoTo.weight = this.weight;
            infoTo.height = this.height;
            infoTo.traininglevel = this.traininglevel;
            infoTo.idn = this.idn;
            // Age is narrowed to a byte here, while DoCopy(DTPatientInfo) reads it back as is.
            infoTo.age = (byte)this.age;
            infoTo.hr_rest = this.hr_rest;
            infoTo.hr_max = this.hr_max;
            infoTo.hr_max_ae = this.hr_max_ae;
            infoTo.vo2max = this.vo2max;
            // ids are written back as decimal strings, matching the parsing in
            // DoCopy(DTPatientInfo); for example id 15 becomes "15".
            infoTo.patient_code = this.id.ToString() ?? "";
            infoTo.usercode = this.user.ToString() ?? "";
            infoTo.userprofile = this.userprofile.ToString() ?? "";
            // birhtDate is written only for a real birthday; null or DSDateTime.Empty leaves
            // infoTo's previous value untouched.
            if (this.birthday != null && this.birthday != DSDateTime.Empty)
            {
                infoTo.birhtDate = this.birthday;
            }

            return infoTo;
        }

        /// <summary>
        /// Organization id as a plain long: reads 0 when no organization is linked, and writing
        /// creates the object when needed.
        /// </summary>
        public long dt_organization
        {
            get
            {
                if (this.organization_obj == null)
                {
                    return 0L;
                }

                return this.organization_obj.id;
            }
            set
            {
                // Writing 0 with no object linked is ignored, so clearing an unset id never
                // creates an empty organization; writing 0 to an existing object sets its id to 0
                // but keeps the object.
                if (this.organization_obj == null && value == 0L)
                {
                    return;
                }

                // A non-zero id with no object creates a new DTDBOrganization, which then holds
                // only this id and no name.
                if (this.organization_obj == null)
                {
                    this.organization_obj = new DTDBOrganization();
                }

                this.organization_obj.id = value;
            }
        }

        /// <summary>
        /// Organization name: null when no organization is linked; setting it follows the same
        /// create-on-demand rule as the id.
        /// </summary>
        public string? organization_name
        {
            get
            {
                if (this.organization_obj == null)
                {
                    return null;
                }

                return this.organization_obj.name;
            }
            set
            {
                // A null or empty name is ignored only while no organization exists; once one
                // exists, any value, including null, is written into it.
                if (this.organization_obj == null)
                {
                    if (value == null || value.Equals(""))
                    {
                        return;
                    }
                }

                if (this.organization_obj == null)
                {
                    this.organization_obj = new DTDBOrganization();
                }

                // Writes the name into the shared object, so other holders of the same
                // DTDBOrganization see the change.
                this.organization_obj.name = value;
            }
        }

        /// <summary>
        /// Profession id, with the same rules as dt_organization: 0 when unlinked, a 0 write
        /// ignored when unlinked, otherwise the object is created and its id set.
        /// </summary>
        public long dt_profession
        {
            get
            {
                if (this.profession_obj == null)
                {
                    return 0L;
                }

                return this.profession_obj.id;
            }
            set
            {
                if (this.profession_obj == null && value == 0L)
                {
                    return;
                }

                if (this.profession_obj == null)
                {
                    this.profession_obj = new DTDBProfession();
                }

                this.profession_obj.id = value;
            }
        }

        /// <summary>
        /// Profession name, with the same rules as organization_name: empty writes are ignored only
        /// while no profession exists.
        /// </summary>
        public string? profession_name
        {
            get
            {
                if (this.profession_obj == null)
                {
                    return null;
                }

                return this.profession_obj.name;
            }
            set
            {
                if (this.profession_obj == null)
                {
                    if (value == null || value.Equals(""))
                    {
                        return;
                    }
                }

                if (this.profession_obj == null)
                {
                    this.profession_obj = new DTDBProfession();
                }

                this.profession_obj.name = value;
            }
        }

        /// <summary>
        /// Department id, following the same read-0 and create-on-non-zero-write rules as
        /// dt_organization.
        /// </summary>
        public long dt_department
        {
            get
            {
                if (this.department_obj == null)
                {
                    return 0L;
                }

                return this.department_obj.id;
            }
            set
            {
                if (this.department_obj == null && value == 0L)
                {
                    return;
                }

                if (this.department_obj == null)
                {
                    this.department_obj = new DTDBDepartment();
                }

                this.department_obj.id = value;
            }
        }

        public string? department_name
        {
            get
            {
                if (this.department_obj == null)
                {
                    return null;
                }

                return this.department_obj.name;
            }
            set
            {
                if (this.department_obj == null)
                {
                    if (value == null || value.Equals(""))
                    {
                        return;
                    }
                }

                if (this.department_obj == null)
                {
                    this.department_obj = new DTDBDepartment();
                }

                this.department_obj.name = value;
            }
        }

        /// <summary>
        /// Education id, following the same read-0 and create-on-non-zero-write rules as
        /// dt_organization.
        /// </summary>
        public long dt_education
        {
            get
            {
                if (this.education_obj == null)
                {
                    return 0L;
                }

                return this.education_obj.id;
            }
            set
            {
                if (this.education_obj == null && value == 0L)
                {
                    return;
                }

                if (this.education_obj == null)
                {
                    this.education_obj = new DTDBEducation();
                }

                this.education_obj.id = value;
            }
        }

        public string? education_name
        {
            get
            {
                if (this.education_obj == null)
                {
                    return null;
                }

                return this.education_obj.name;
            }
            set
            {
                if (this.education_obj == null)
                {
                    if (value == null || value.Equals(""))
                    {
                        return;
                    }
                }

                if (this.education_obj == null)
                {
                    this.education_obj = new DTDBEducation();
                }

                this.education_obj.name = value;
            }
        }

        /// <summary>
        /// Position id, following the same read-0 and create-on-non-zero-write rules as
        /// dt_organization.
        /// </summary>
        public long dt_position
        {
            get
            {
                if (this.position_obj == null)
                {
                    return 0L;
                }

                return this.position_obj.id;
            }
            set
            {
                if (this.position_obj == null && value == 0L)
                {
                    return;
                }

                if (this.position_obj == null)
                {
                    this.position_obj = new DTDBPosition();
                }

                this.position_obj.id = value;
            }
        }

        public string? position_name
        {
            get
            {
                if (this.position_obj == null)
                {
                    return null;
                }

                return this.position_obj.name;
            }
            set
            {
                if (this.position_obj == null)
                {
                    if (value == null || value.Equals(""))
                    {
                        return;
                    }
                }

                if (this.position_obj == null)
                {
                    this.position_obj = new DTDBPosition();
                }

                this.position_obj.name = value;
            }
        }

        /// <summary>
        /// Adviser id, following the same read-0 and create-on-non-zero-write rules as
        /// dt_organization.
        /// </summary>
        public long dt_adviser
        {
            get
            {
                if (this.adviser_obj == null)
                {
                    return 0L;
                }

                return this.adviser_obj.id;
            }
            set
            {
                if (this.adviser_obj == null && value == 0L)
                {
                    return;
                }

                if (this.adviser_obj == null)
                {
                    this.adviser_obj = new DTDBAdviser();
                }

                this.adviser_obj.id = value;
            }
        }

        public string? adviser_name
        {
            get
            {
                if (this.adviser_obj == null)
                {
                    return null;
                }

                return this.adviser_obj.name;
            }
            set
            {
                if (this.adviser_obj == null)
                {
                    if (value == null || value.Equals(""))
                    {
                        return;
                    }
                }

                if (this.adviser_obj == null)
                {
                    this.adviser_obj = new DTDBAdviser();
                }

                this.adviser_obj.name = value;
            }
        }

        /// <summary>
        /// Id of the first linked device; the devices have no name property here, so a device
        /// created by this setter carries only an id.
        /// </summary>
        public long device
        {
            get
            {
                if (this.device_obj == null)
                {
                    return 0L;
                }

                return this.device_obj.id;
            }
            set
            {
                if (this.device_obj == null && value == 0L)
                {
                    return;
                }

                if (this.device_obj == null)
                {
                    this.device_obj = new DTDBDevice();
                }

                this.device_obj.id = value;
            }
        }

        /// <summary>
        /// Id of the second linked device, kept in device1_obj and handled exactly like device.
        /// </summary>
        public long device1
        {
            get
            {
                if (this.device1_obj == null)
                {
                    return 0L;
                }

                return this.device1_obj.id;
            }
            set
            {
                if (this.device1_obj == null && value == 0L)
                {
                    return;
                }

                if (this.device1_obj == null)
                {
                    this.device1_obj = new DTDBDevice();
                }

                this.device1_obj.id = value;
            }
        }
    }
}
