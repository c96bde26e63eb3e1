using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.DB;
using GALRALIX.Lib.Network;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB.Task;

namespace GALRALIX.DT.Lib2.DB
{
    public partial class DTDBDataAccess : DTObjectBase 
    {
    }
}
