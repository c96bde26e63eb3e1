/*
 * Declares DSStatisticAnalysis as a public class with no members.
 */
namespace GALRALIX.DT.Proc.Maths
{
   public class DSStatisticAnalysis
    {


    }
}
