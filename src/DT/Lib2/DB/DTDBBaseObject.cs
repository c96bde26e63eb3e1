using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.DB
{
    /// <summary>
    /// Root of the records the server returns: the record id (id, and ID over the same field)
    /// and the caption texts of the records' ToString.
    /// </summary>
    public class DTDBBaseObject
    {
        public long id;

        public long ID { get => id; set => id = value; }

        public virtual string GetText(string s)
        {
            return DTObjectBase.GetTextS(s);
        }
    }
}
