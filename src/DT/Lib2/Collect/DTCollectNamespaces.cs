// Namespaces that the files of this folder import in `using` directives and that hold no type
// of the project (or not yet): declared empty so that the directives resolve.

namespace GALRALIX.BT { }
namespace GALRALIX.DS1.Protocol { }
namespace GALRALIX.DT.Comm { }
namespace GALRALIX.DT.Extra { }
namespace GALRALIX.DT.Lib1.Enum { }
namespace GALRALIX.DT.Lib2.API { }
namespace GALRALIX.DT.Lib2.Background { }
namespace GALRALIX.DT.Lib2.Beat { }
namespace GALRALIX.DT.Lib2.Collect.Communication { }
namespace GALRALIX.DT.Lib2.Collect.Model { }
namespace GALRALIX.DT.Lib2.DA.Common.ProtocolWorker { }
namespace GALRALIX.DT.Lib2.Data { }
namespace GALRALIX.DT.Lib2.FileTransfer { }
namespace GALRALIX.DT.Lib2.HW { }
namespace GALRALIX.DT.Lib2.Measure { }
namespace GALRALIX.DT.Lib2.Message { }
namespace GALRALIX.DT.Lib2.Model.Collect { }
namespace GALRALIX.DT.Lib2.Processing { }
namespace GALRALIX.DT.Lib2.Signal { }
namespace GALRALIX.DT.Lib2.SignalProcessing { }
namespace GALRALIX.DT.Lib2.Storage { }
namespace GALRALIX.DT.Lib2.Transfer { }
namespace GALRALIX.DT.Process { }
namespace GALRALIX.DT.Tools.Filters { }
namespace GALRALIX.DT.Tools.Log { }
namespace GALRALIX.Data { }
namespace GALRALIX.Lib1.SQLite { }
namespace GALRALIX.Lib1.Utils { }
namespace GALRALIX.Net.Base { }
namespace GALRALIX.Net.Sockets { }
namespace GALRALIX.Platform.Application { }
namespace GALRALIX.Platform.UI { }
