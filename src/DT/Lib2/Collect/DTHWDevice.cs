/*
 * Contracts for a disposable hardware device with a name, codes, a connection status, a
 * DTHWConnect and a linked IDTHWDevice. A stream device also reports how many bytes are ready to
 * read.
 */
using System;

namespace GALRALIX.DT.Lib2.Collect
{
    public interface IDTHWDevice : IDisposable
    {
        object DeviceHandler { get; set; }
        object ContentHandler { get; set; }

        string Name { get; set; }
        string Code { get; set; }
        string Code1 { get; set; }

        DTHWConnectionStatus ConnectionStatus { get; set; }

        DTHWConnect Conn { get; set; }
        IDTHWDevice ConnDevice { get; set; }

        void CloseConnection();
        bool IsConnected();
    }

    public interface IDTHWStreamDevice : IDTHWDevice, IDisposable
    {
        int GetAvailableBytesToRead();
    }
}
