// Namespaces that files of UI and Ctrl name only in `using` directives; nothing is used from them.
// (UI.Controls, UI.Device, UI.View and UI.Collect.Test would hide names the code uses, so their
// `using` lines are dropped instead.)

namespace DSCommon1 { }
namespace GALRALIX.DT.Lib2.Ctrl.Collect { }
namespace GALRALIX.DT.Lib2.Ctrl.Common { }
namespace GALRALIX.DT.Lib2.Ctrl.Graphic { }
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
namespace GALRALIX.DT.Lib2.UI.Graphic { }
namespace GALRALIX.DT.Lib2.UI.Main { }
namespace GALRALIX.DT.Lib2.UI.Options { }
namespace GALRALIX.DT.Lib2.UI.Report { }
namespace GALRALIX.DT.Lib2.UI.Review { }
namespace GALRALIX.DT.Lib2.UI.SubView { }
