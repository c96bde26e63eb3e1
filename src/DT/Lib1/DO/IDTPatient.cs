/*
 * Describes a patient record. DBID, Age, OrganizationName and LastDateUsed have no setter, so
 * callers can change BirthDay but cannot assign Age.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO
{
    public interface IDTPatient
    {
        string DBID { get; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string MiddleName { get; set; }
        DSDateTime BirthDay { get; set; }
        int Age { get; }
        int Sex { get; set; }
        double Weight { get; set; }
        double Height { get; set; }
        string OrganizationName { get; }
        DSDateTime LastDateUsed { get; }
    }
}
