/*
 * Context interfaces on three levels: app, session and UI. Each level gives access to itself and
 * to the levels above it, so a UI context reaches its session and app, and a session reaches its
 * app.
 */
using GALRALIX.Lib.Collections;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl
{
    /// <summary>
    /// Marks any context (app, session, UI); DSUIContextHelper finds the level a caller needs.
    /// </summary>
    public interface IDSContext
    {
    }

    public interface IDSAppContext : IDSContext
    {
        IDSAppContext GetDSAppContext();
    }
    public interface IDSSessionContext : IDSContext
    {
        IDSSessionContext GetDSSessionContext();

        IDSAppContext GetDSAppContext();
    }


    /// <summary>
    /// Unlike IDSUIContext, this reaches only the app context.
    /// </summary>
    public interface IDSUIAppContext : IDSContext
    {
        IDSAppContext GetDSAppContext();
    }
    public interface IDSUIContext : IDSContext
    {
        IDSUIContext GetDSUIContext();

        IDSSessionContext GetDSSessionContext();
        IDSAppContext GetDSAppContext();
    }
}
