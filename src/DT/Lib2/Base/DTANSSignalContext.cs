/*
 * Loads a measurement from a storage file, picking a reader by whether the path contains ".dsf" or
 * ".bmf". A load is accepted only if it yields channels 0, 1 and 2. Failures are reported through
 * Error and a negative return code. The class also reports its context type as ANS and hands
 * result computation to a process object looked up by name.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTANSSignalContext : DTHRVSignalContext
    {
        public DTANSSignalContext(IDSContext c) : base(c) { }

        public DTANSSignalContext(IDSContext c, DTMeasurement m) : base(c, m, 0) { }
        
        public override async Task<int> OpenMeasurement(IDSStorageFile file)
        {
            // Signal is cleared up front, but Measurement is replaced only on success, so a failed
            // load keeps the previous measurement.
            Signal = null;
            try
            {
                DTMeasurement measurement = null;
                // IndexOf must be above zero, so the extension may appear anywhere after the first
                // character; ".dsf" is tested first when both appear.
                if ((file != null) && (file.FullPath?.IndexOf(".dsf") ?? 0) > 0)
                {
                    DTDSFRead dsfRead = new DTDSFRead(file);
                    if ((await dsfRead.OpenStream()) == null)
                    {
                        Error = new DSError(2, 1, this.GetText("File cannot be loaded") + ".\n");
                        return -1;
                    }
                    int err = dsfRead.Read(ref measurement);
                    dsfRead.CloseStream();
                    if (err < 0)
                    {
                        Error = new DSError(2, 1, this.GetText("File cannot be loaded") + ".\n");
                        // Reader errors are shifted below -1000, so a read error of -2 returns
                        // -1002.
                        return err - 1000;
                    }
                }
                else if ((file != null) && (file.FullPath?.IndexOf(".bmf") ?? 0) > 0)
                {
                    DTFileRead fileRead = new DTFileRead(file);
                    measurement = await fileRead.ReadBMF();
                    if (measurement == null)
                    {
                        Error = new DSError(2, 1, this.GetText("File cannot be loaded") + ".\n");
                        return -1000;
                    }
                }
                // A null file or an unmatched extension leaves measurement null and ends here with
                // -4.
                if ((measurement != null) && (measurement.GetSize() > 2.0) && (measurement[0] != null) && (measurement[1] != null) && (measurement[2] != null))
                {
                    Measurement = measurement;
                }
                else
                {
                    return -4;
                }
                Error = null;
            }
            catch (System.IO.FileNotFoundException e)
            {
                Error = new DSError(1, 1, GetText("File Not Found") + ".\n" + e.ToString());
                return -1;
            }
            catch (System.IO.FileLoadException e)
            {
                Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n" + e.ToString());
                return -2;
            }
            catch (System.IO.IOException e)
            {
                Error = new DSError(3, 1, GetText("IOException") + ".\n" + e.ToString());
                return -3;
            }
            return 1;
        }

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.ANS;
        }

        public async Task<DTDOANSResult> GetABResultsProcess(IDSContext scx)
        {
            // Returns null when no "DTRpANS" object is available; otherwise it is cast to
            // DTRpANSBase and given this context.
            if (GetMivoNexObject(scx, "DTRpANS") == null)
            {
                return null;
            }
            return await ((GALRALIX.DT.Proc.ResultProcess.DTRpANSBase)GetMivoNexObject(scx, "DTRpANS")).GetABResultsProcess(this);
        }
    }
}
