/*
 * Connection states of a hardware device. The three connected states take the top values, 9 to 11,
 * after every unconnected one.
 */
namespace GALRALIX.DT.Lib2.Collect
{
    public enum DTHWConnectionStatus
    {
        UnInitializated = 0,

        Error = 1,
        Disconnected = 2,
        Searching = 3,
        SearchingCompleted = 4,
        Connecting = 5,
        DisconnectedAutoReconnect = 6,
        Stopping = 7,
        ReadyAndNoDevices = 8,

        Connected = 9,
        ConnectedAndPaused = 10,
        ConnectedAndRecord = 11,
    }
}
