/*
 * Represents a text template as a database record made of public fields. ToString returns the
 * name. The cat and cat1 properties map parent ids onto cat_obj and cat1_obj, creating those
 * objects when they are needed.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.DB;

namespace GALRALIX.DT.Lib2.DB
{
    public class DTDBTextTemplate : DTDBObject
    {
        public int type;
        public int type1;
        public int status;
        public int test;
        public int test1;
        public int language;
        public int nb;
        public int view_type;
        public long cuser;
        public long duser;
        public long user;
        public DSDateTime cdate;
        public string title;
        public string code;
        public string params0;
        public string params1;
        public bool read_only;
        public string content;
       

        
        public DTDBTextTemplate()
        {
        }
        public DTDBTextTemplate(int i, string n)
        {
            id = i;
            name = n;
        }
        public override string ToString()
        {
            return name;
        }
       
        public DTDBTextTemplate cat_obj;
        public DTDBTextTemplate cat1_obj;
        
        /// <summary>
        /// Returns 0 when cat_obj is null. Assigning 0 with no parent is ignored, and any other
        /// value creates an empty template holding only that id. Once the object exists, assigning
        /// 0 just stores 0 in it.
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
                else if (cat_obj == null) cat_obj = new DTDBTextTemplate();

                cat_obj.id = value;
            }
        }
        /// <summary>
        /// Same pattern for cat1_obj.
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
                else if (cat1_obj == null) cat1_obj = new DTDBTextTemplate();

                cat1_obj.id = value;
            }
        }
    }
}
