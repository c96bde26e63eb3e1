// Namespaces that files of Lib2 (Base, DB, IO, SP, Utils) name in a using directive and that hold
// no type the code uses; declared here so that those directives resolve.
namespace GALRALIX.AppFW.Ctrl.BT { }
namespace GALRALIX.DT.Util { }
namespace GALRALIX.DT.Lib1.Proc { }
namespace GALRALIX.DT.Lib2.CTRL { }
namespace GALRALIX.DT.Lib2.Cloud { }
namespace GALRALIX.DT.Lib2.Common { }
namespace GALRALIX.DT.Lib2.Config { }
namespace GALRALIX.DT.Lib2.Ctrl.Graphic { }
namespace GALRALIX.DT.Lib2.ECQHW { }
namespace GALRALIX.DT.Lib2.Tools { }
namespace GALRALIX.DT.Lib2.UI.Graphic { }
namespace GALRALIX.DT.Lib2.Util { }
