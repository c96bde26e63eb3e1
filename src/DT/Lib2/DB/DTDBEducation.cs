/*
 * Holds an education entry with a level and a code and uses the inherited name as its display
 * text.
 */
using System.Data.SqlTypes;
using System.Net.Sockets;
using System.Net.Mail;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.DB
{
    #region By User (Technician)
    #region Patient
    #region Education
    public class DTDBEducation : DTDBObject
    {
        #region Serialization
        public DTDBEducation() { }
        #endregion Serialization
        #region Variables
        /// <summary>
        /// Both start as empty strings, so readers get "" rather than null before data is assigned.
        /// </summary>
        public string level =""; //DT_API
        public string code =""; //DT_API
        #endregion Variables
        #region Public Methods
        public override string ToString()
        {
            return this.name;
        }
        #endregion Public Methods
    }
    #endregion Education
    #endregion Patient
    #endregion By User (Technician)
}
