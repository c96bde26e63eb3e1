// Namespaces that files of UI and Ctrl name only in `using` directives; nothing is used from them.
// Besides those of UI and Ctrl, the ones under GALRALIX, GALRALIX.DT and GALRALIX.DT.Lib2 that no folder holds.
// (UI.Controls, UI.Device, UI.View, UI.Collect.Test, DT.Type, Lib2.Devices, Lib2.Proc, Lib2.Base.Collect,
// Lib2.Collect.HW, Lib1.ST, GALRALIX.Signal and GALRALIX.Signals would hide names the code uses, so their `using` lines are dropped instead.)

namespace DSCommon1 { }
namespace GALRALIX.DT.Lib2.Ctrl.Collect { }
namespace GALRALIX.DT.Lib2.Ctrl.Common { }
namespace GALRALIX.DT.Lib2.Ctrl.PieChart { }
namespace GALRALIX.DT.Lib2.UI.Advice { }
namespace GALRALIX.DT.Lib2.UI.Base { }
namespace GALRALIX.DT.Lib2.UI.BasePanels { }
namespace GALRALIX.DT.Lib2.UI.CN7000 { }
namespace GALRALIX.DT.Lib2.UI.Collect.Db { }
namespace GALRALIX.DT.Lib2.UI.Collect.Main { }
namespace GALRALIX.DT.Lib2.UI.Common { }
namespace GALRALIX.DT.Lib2.UI.Control { }
namespace GALRALIX.DT.Lib2.UI.DTCtrls4.ChartSP { }
namespace GALRALIX.DT.Lib2.UI.ECG { }
namespace GALRALIX.DT.Lib2.UI.Gestion.Ellavik { }
namespace GALRALIX.DT.Lib2.UI.Gestion.Realtime { }
namespace GALRALIX.DT.Lib2.UI.Main { }
namespace GALRALIX.DT.Lib2.UI.Options { }
namespace GALRALIX.DT.Lib2.UI.Report { }
namespace GALRALIX.DT.Lib2.UI.Review { }
namespace GALRALIX.DT.Lib2.UI.SubView { }
namespace GALRALIX.DT.Lib0.Base { }
namespace GALRALIX.DT.Lib2.BC { }
namespace GALRALIX.DT.Lib2.BO { }
namespace GALRALIX.DT.Lib2.Comm { }
namespace GALRALIX.DT.Lib2.DAL { }
namespace GALRALIX.DT.Lib2.DOB { }
namespace GALRALIX.DT.Lib2.DTControls.Charts { }
namespace GALRALIX.DT.Lib2.DTControls.Peakboard.Notation.BarsNLines { }
namespace GALRALIX.DT.Lib2.DTControls.UBDialog { }
namespace GALRALIX.DT.Lib2.EX { }
namespace GALRALIX.DT.Lib2.Gestion.Codification { }
namespace GALRALIX.DT.Lib2.Gestion.Tools.Patient { }
namespace GALRALIX.DT.Lib2.Mobile.DA.Collect { }
namespace GALRALIX.DT.Lib2.Quality.DA { }
namespace GALRALIX.DT.Lib2.Reports { }
namespace GALRALIX.DT.Lib2.Repository { }
namespace GALRALIX.DT.Lib2.Sensors { }
namespace GALRALIX.DT.Lib2.Xml.allXml { }
namespace GALRALIX.Base { }
namespace GALRALIX.Drawing { }
namespace GALRALIX.GeoLib { }
namespace GALRALIX.Lib2.Ctrl.Excel { }
namespace GALRALIX.Lib2.Ctrl.Printing
{
    // Named only by a `using static` in DTReportScrollView; none of its members is used.
    public static class DSPageReflowNO { }
}
namespace GALRALIX.Mobile.Lib2.Net.DSRawBTClient { }
namespace GALRALIX.Module.UI3.Chart { }

// Named only in `using` directives of UI files; they sit under other parts' namespaces, which
// declare none of them (should they add one, a second empty declaration is harmless).
namespace GALRALIX.DT.Lib2.Base.Data { }
namespace GALRALIX.DT.Lib2.Base.DTPath { }
namespace GALRALIX.DT.Lib2.Base.LD { }
namespace GALRALIX.DT.Lib2.Collect.ECG_Monitor { }
namespace GALRALIX.DT.Lib2.DB.Collect { }
namespace GALRALIX.DT.Lib2.DB.Model { }
namespace GALRALIX.DT.Lib2.DB.Offline { }
namespace GALRALIX.DT.Lib2.DO.AlertData { }
namespace GALRALIX.DT.Lib2.DO.Patient { }
namespace GALRALIX.DT.Lib2.DO.Print { }
namespace GALRALIX.DT.Lib2.DO.Settings { }
namespace GALRALIX.DT.Lib2.IO.ADinstruments { }
namespace GALRALIX.DT.Lib2.IO.BBV { }
namespace GALRALIX.DT.Lib2.IO.Bioharness3 { }
namespace GALRALIX.DT.Lib2.IO.ECGSim { }
namespace GALRALIX.DT.Lib2.IO.ExpSim { }
namespace GALRALIX.DT.Lib2.IO.Nonin { }
namespace GALRALIX.DT.Lib2.IO.PushOx { }
namespace GALRALIX.DT.Lib2.IO.Xwerks { }
namespace GALRALIX.DT.Lib2.Utils.ANS { }
