/*
 * Declares DTLib2Save, a public class with no members.
 */
using System.Data.Common;

namespace GALRALIX.DT.Lib2.UI.Collect.Save
{
    public class DTLib2Save
    {
    }
}
