namespace GALRALIX.DT.Lib2.DB
{
    /// <summary>
    /// Contact address of a patient, user, organization or department, as GetAddressByXML reads
    /// it. State and country are places; state and country give their names.
    /// </summary>
    public class DTDBAddress : DTDBObject
    {
        public string note = "";
        public string firstname = "";
        public string middlename = "";
        public string lastname = "";
        public string company = "";
        public string phone = "";
        public string phone1 = "";
        public string fax = "";
        public string mobile = "";
        public string email = "";
        public string email1 = "";
        public string title = "";
        public string position = "";
        public string salutation = "";
        public string web = "";
        public string zipcode = "";
        public string city = "";
        public string address = "";
        public string address1 = "";
        public string skype = "";
        public string signature = "";
        public string signature_name = "";
        public DTDBPlace state_obj = null;
        public DTDBPlace country_obj = null;

        public DTDBAddress() { }

        public string state => state_obj?.name;

        public string country => country_obj?.name;
    }

    /// <summary>
    /// Place (state, country, city) of the x_place lookup list.
    /// </summary>
    public class DTDBPlace : DTDBObject
    {
        public string code = "";
        public int type;
        public int status;
        public long cat;

        public DTDBPlace() { }

        public DTDBPlace(int i, string n) : base(i, n) { }
    }
}
