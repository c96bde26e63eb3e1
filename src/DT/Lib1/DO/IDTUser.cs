/*
 * Describes a signed-in user: id, name, permission lookups and user-group checks.
 */
namespace GALRALIX.DT.Lib1.DO
{
    public interface IDTUser
    {
        string DBID { get; }
        string Username { get; }
        int timeregion { get; }

        long CheckPermission(string k, long default_value = 0);
        int IsContainUserGroup(int ug, int type = 0);
        /// <summary>
        /// This overload takes a DTUG instead of an int group code.
        /// </summary>
        int IsContainUserGroup(DTUG ug, int type = 0);
        string GetProperty(string k, string default_value = null);
    }
}
