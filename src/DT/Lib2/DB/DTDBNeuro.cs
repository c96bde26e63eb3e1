namespace GALRALIX.DT.Lib2.DB
{
    /// <summary>
    /// Brodmann area of the neuro reference list (x_neuro_brodmann).
    /// </summary>
    public class DTDBNeuroBrodmann : DTDBObject
    {
        public string brodmann = "";
        public string code = "";
        public int type;
        public string descr1 = "";
        public string cat_name = "";
        public string cat_name2 = "";
        public string function = "";
        public string function2 = "";
        public string name_cn = "";
        public string descr_cn = "";
        public string cat_name_cn = "";
        public string function_cn = "";
        public string function2_cn = "";

        public DTDBNeuroBrodmann() { }
    }

    /// <summary>
    /// Symptom of the neuro reference list (x_neuro_symptom), with the Brodmann areas it concerns.
    /// </summary>
    public class DTDBNeuroSymptom : DTDBObject
    {
        public string cat_name = "";
        public string symptom = "";
        public int type;
        public int type1;
        public string code = "";
        public string brodmann = "";
        public string hemisphere = "";
        public string reference = "";

        public DTDBNeuroSymptom() { }
    }

    /// <summary>
    /// Command of the x_qms_me_cmd list: a text match (match_type, match_code) and the command
    /// with its JSON parameters.
    /// </summary>
    public class DTDBQmsMeCmd : DTDBObject
    {
        public int type;
        public int match_type;
        public int cmd_type;
        public string match_code = "";
        public string json_params = "";

        public DTDBQmsMeCmd() { }
    }
}
