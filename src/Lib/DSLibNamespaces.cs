// Namespaces that the files name in `using` directives (or as the target of an alias) but that
// hold no types of their own.
// GALRALIX.Lib.Math, .Application and .Resources are left out: declared, they would hide System.Math,
// the Application base class and Android's Resources from the code under GALRALIX.Lib.

namespace GALRALIX.Framework { }
namespace GALRALIX.Lib.Account { }
namespace GALRALIX.Lib.Adjunct { }
namespace GALRALIX.Lib.AndroidLib.Ctrl { }
namespace GALRALIX.Lib.BS { }
namespace GALRALIX.Lib.BTService { }
namespace GALRALIX.Lib.Base.Socket { }
namespace GALRALIX.Lib.Collect.Device.Bluetooth { }
namespace GALRALIX.Lib.Collect.Managing { }
namespace GALRALIX.Lib.Collections { }
namespace GALRALIX.Lib.Com.IO { }
namespace GALRALIX.Lib.Comm { }
namespace GALRALIX.Lib.Common.App.DO { }
namespace GALRALIX.Lib.Core { }
namespace GALRALIX.Lib.Crypto { }
namespace GALRALIX.Lib.Ctrl.Base { }
namespace GALRALIX.Lib.Ctrl.Consoles { }
namespace GALRALIX.Lib.Ctrl.Data { }
namespace GALRALIX.Lib.Ctrl.Draw { }
namespace GALRALIX.Lib.Ctrl.Events { }
namespace GALRALIX.Lib.Ctrl.Graphic.Charts { }
namespace GALRALIX.Lib.Ctrl.Graphic.Coord { }
namespace GALRALIX.Lib.Ctrl.Graphic.Drawing { }
namespace GALRALIX.Lib.Ctrl.Graphic.Objects { }
namespace GALRALIX.Lib.Ctrl.ListEx { }
namespace GALRALIX.Lib.Ctrl.UI.Action { }
namespace GALRALIX.Lib.Ctrl.UI.Widgets { }
namespace GALRALIX.Lib.DA.HW { }
namespace GALRALIX.Lib.DAL { }
namespace GALRALIX.Lib.DB.Base { }
namespace GALRALIX.Lib.DB.V2 { }
namespace GALRALIX.Lib.DB1 { }
namespace GALRALIX.Lib.DO.Measurement { }
namespace GALRALIX.Lib.DO.Model { }
namespace GALRALIX.Lib.DO.Results { }
namespace GALRALIX.Lib.DSTime { }
namespace GALRALIX.Lib.Data.DM { }
namespace GALRALIX.Lib.Data.DO { }
namespace GALRALIX.Lib.Data.TechAL { }
namespace GALRALIX.Lib.Data.UI { }
namespace GALRALIX.Lib.Debug { }
namespace GALRALIX.Lib.Devices.Collect { }
namespace GALRALIX.Lib.Devices.Sensors.Physiology { }
namespace GALRALIX.Lib.Document.Control { }
namespace GALRALIX.Lib.Document.Presenter { }
namespace GALRALIX.Lib.Drawing.Brush { }
namespace GALRALIX.Lib.Drawing.Charts { }
namespace GALRALIX.Lib.Drawing.Graphic { }
namespace GALRALIX.Lib.Droid.Services { }
namespace GALRALIX.Lib.Droid.Utils { }
namespace GALRALIX.Lib.ES { }
namespace GALRALIX.Lib.Es { }
namespace GALRALIX.Lib.Event { }
namespace GALRALIX.Lib.Events { }
namespace GALRALIX.Lib.File { }
namespace GALRALIX.Lib.FileFromBase64 { }
namespace GALRALIX.Lib.Files { }
namespace GALRALIX.Lib.Flow { }
namespace GALRALIX.Lib.Global.Const { }
namespace GALRALIX.Lib.Global.DO { }
namespace GALRALIX.Lib.Graph { }
namespace GALRALIX.Lib.Graphic.Map { }
namespace GALRALIX.Lib.Graphics { }
namespace GALRALIX.Lib.Http { }
namespace GALRALIX.Lib.I18Ns { }
namespace GALRALIX.Lib.IO { }
namespace GALRALIX.Lib.Iface { }
namespace GALRALIX.Lib.Info.Server { }
namespace GALRALIX.Lib.LocalizeIt { }
namespace GALRALIX.Lib.Log { }
namespace GALRALIX.Lib.Logic.TechAL { }
namespace GALRALIX.Lib.MLib { }
namespace GALRALIX.Lib.MVP { }
namespace GALRALIX.Lib.Media { }
namespace GALRALIX.Lib.Misc { }
namespace GALRALIX.Lib.Model.WS.UserLogin { }
namespace GALRALIX.Lib.Models { }
namespace GALRALIX.Lib.Net { }
namespace GALRALIX.Lib.Network { }
namespace GALRALIX.Lib.Print { }
namespace GALRALIX.Lib.Printing { }
namespace GALRALIX.Lib.Protocol { }
namespace GALRALIX.Lib.Reporting { }
namespace GALRALIX.Lib.Repository { }
namespace GALRALIX.Lib.SQLite { }
namespace GALRALIX.Lib.Script { }
namespace GALRALIX.Lib.Serial { }
namespace GALRALIX.Lib.Service { }
namespace GALRALIX.Lib.Signal { }
namespace GALRALIX.Lib.Spirit { }
namespace GALRALIX.Lib.Storage.Base { }
namespace GALRALIX.Lib.Struct { }
namespace GALRALIX.Lib.Structures { }
namespace GALRALIX.Lib.Sys { }
namespace GALRALIX.Lib.Text { }
namespace GALRALIX.Lib.Timing { }
namespace GALRALIX.Lib.Tool.General.TGeneral { }
namespace GALRALIX.Lib.Tool.Specific.TSpecificP5 { }
namespace GALRALIX.Lib.Tool.XamarinForms.TXamarinForms { }
namespace GALRALIX.Lib.To { }
namespace GALRALIX.Lib.UI.Base { }
namespace GALRALIX.Lib.Util { }
namespace GALRALIX.Lib.Utility { }
namespace GALRALIX.Lib.Utils.Collect { }
namespace GALRALIX.Lib.Utils.DM { }
namespace GALRALIX.Lib.Utils.DSMath { }
namespace GALRALIX.Lib.Utils.DSUtilsNumerics { }
namespace GALRALIX.Lib.Utils.Data.Entities { }
namespace GALRALIX.Lib.Utils.Excel { }
namespace GALRALIX.Lib.Utils.File { }
namespace GALRALIX.Lib.Utils.Font { }
namespace GALRALIX.Lib.Utils.HTTP { }
namespace GALRALIX.Lib.Utils.Hardware.BT { }
namespace GALRALIX.Lib.Utils.IO { }
namespace GALRALIX.Lib.Utils.Interfaces { }
namespace GALRALIX.Lib.Utils.MVVM { }
namespace GALRALIX.Lib.Utils.Multimedia { }
namespace GALRALIX.Lib.Utils.ORM { }
namespace GALRALIX.Lib.Utils.UI.Chart { }
namespace GALRALIX.Lib.Value { }
namespace GALRALIX.Lib.WebServices { }
namespace GALRALIX.Lib.XDataModel { }
namespace GALRALIX.Lib.XMLUtils { }

// Classes named only in `using static` directives.
namespace GALRALIX.Lib.Collect
{
    /// <summary>
    /// The class is static and empty, so a using static directive that names it compiles but brings
    /// no member into scope. Any static member added here becomes callable by its bare name in each
    /// file that names the class in such a directive.
    /// </summary>
    public static class DSCollectUtils { }
}
namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// A static class cannot be instantiated or inherited, so it can only ever hold static members,
    /// and this one holds none.
    /// </summary>
    public static class DSAlgUtils { }
    /// <summary>
    /// This class is in GALRALIX.Lib.Utils, the same namespace as DSArraySpan&lt;T&gt; and
    /// DSCultureAwareSynchronizationContext, so code in that namespace can use it as a type name
    /// with no directive.
    /// </summary>
    public static class DSBitUtils { }
    /// <summary>
    /// If a member is added here, a member of the same name in the calling type is found first, and
    /// the imported one is used only when the caller has none.
    /// </summary>
    public static class DSCreateStreamFromFile { }
    /// <summary>
    /// Two imported classes that gained static methods with the same name and parameters would make
    /// an unqualified call in a file naming both of them ambiguous, and that call would no longer
    /// compile.
    /// </summary>
    public static class DSFileChecking { }
    /// <summary>
    /// Like its neighbours, this class is empty: a qualified DSLogger.X call finds no member and
    /// does not compile.
    /// </summary>
    public static class DSLogger { }
}
namespace GALRALIX.Lib.Ctrl.Media
{
    /// <summary>
    /// States of a data collection (DTCollectBase.Status).
    /// </summary>
    public static class DSCollectStatus
    {
        /// <summary>
        /// As a const, the value 1 is copied into each compiled caller, so changing it requires
        /// rebuilding those callers. A Status equal to it marks a collection as collecting.
        /// </summary>
        public const int COLLECTING = 1;
    }
}
