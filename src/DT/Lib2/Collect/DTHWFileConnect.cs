/*
 * Opens a storage file for reading and passes the stream to the stream-connection base, which
 * returns a device tagged with the file's full path. Each failure path, including a thrown
 * exception, refreshes the connection status and returns null instead of a device. Disconnect
 * closes all devices, clears the error code and marks the connection disconnected before the base
 * disconnect runs.
 */
using System;
using System.Threading.Tasks;
using System.IO;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWFileConnect : DTHWStreamConnect
    {
        public DTHWFileConnect() : base()
        {
            // Default receive timeout set at construction, before any connect uses it.
            this.DefaultReceiveTimeout = 100;
        }

        public override async Task<int> Initialize()
        {
            return await base.Initialize();
        }

        public override async Task<int> UnInitialize()
        {
            return await base.UnInitialize();
        }

        /// <summary>
        /// Shows no dialog here; it only refreshes the status and returns null, so callers must
        /// handle a null device.
        /// </summary>
        public virtual async Task<IDTHWDevice> ConnectFileDialog()
        {
            UpdateConnectionStatus();
            return null;
        }

        public virtual async Task<IDTHWDevice> Connect(IDSStorageFile file)
        {
            try
            {
                if (file == null)
                {
                    UpdateConnectionStatus();
                    return null;
                }
                // The file is opened for read access only; a null stream ends the connect with a
                // null device.
                var fs = await file.OpenFile(FileAccess.Read, 1);
                if (fs == null)
                {
                    UpdateConnectionStatus();
                    return null;
                }

                // The opened stream is passed in both the first and third positions of the base
                // connect.
                var d = await base.Connect(fs, null, fs);

                if (d == null)
                {
                    UpdateConnectionStatus();
                    return null;
                }

                // The device code becomes the file's full path, so code-based lookups identify the
                // device by that path.
                d.Code = file?.FullPath;

                return d;

            }
            catch
            {
                UpdateConnectionStatus();
                return null;
            }
        }

        public async override Task<int> Disconnect()
        {
            // Devices are closed and the error code is reset before the status flips to
            // Disconnected.
            await base.DisconnectAllDevices();
            error = 0;
            this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            return await base.Disconnect();
        }
    }
}
