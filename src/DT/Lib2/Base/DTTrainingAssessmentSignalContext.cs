/*
 * Loads a training-assessment measurement from a .dsf or .bmf storage file into this HRV signal
 * context, reports the context type, and obtains assessment results from a processing object
 * looked up by name. OpenMeasurement picks a reader from the file path and accepts the result only
 * if it has more than two entries and the first three are non-null. It records failures in Error
 * and returns a negative code, or 1 on success.
 */
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.DT.Proc.ResultProcess;
using GALRALIX.Lib.Ctrl;
using System;
using System.IO;

namespace GALRALIX.DT.Lib2.Base
{
    /// <summary>
    /// IBHRM Training Signal Context
    /// </summary>
    public class DTTrainingAssessmentSignalContext : DTHRVSignalContext
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="c">dscontext</param>
        public DTTrainingAssessmentSignalContext(IDSContext c) : base(c) { }

        /// <summary>
        /// constructor
        /// </summary>
        public DTTrainingAssessmentSignalContext(IDSContext c, DTMeasurement m) : base(c, m, 0) { }

        /// <summary>
        /// Open a measurement specified by a file name
        /// </summary>
        public async override System.Threading.Tasks.Task<int> OpenMeasurement(GALRALIX.Lib.Utils.IDSStorageFile file)
        {
            // Signal is cleared before any check, so even a failed load leaves no old signal,
            // while Measurement keeps its previous value on every failure path.
            Signal = null;

            try
            {
                DTMeasurement measurement = null;
                // IndexOf > 0 matches the extension text anywhere after the first character of the
                // path; a path matching neither extension leaves measurement null and ends in -4.
                if (file?.FullPath?.IndexOf(".dsf") > 0)
                {
                    DTDSFRead dsf_read = new DTDSFRead(file);

                    if (await dsf_read.OpenStream() == null)
                    {
                        Error = new GALRALIX.Lib.Utils.DSError(2, 1, GetText("File cannot be loaded") + ".\n");
                        return -1;
                    }

                    int result = dsf_read.Read(ref measurement);
                    dsf_read.CloseStream();

                    if (result < 0)
                    {
                        Error = new GALRALIX.Lib.Utils.DSError(2, 1, GetText("File cannot be loaded") + ".\n");
                        // Reader codes are shifted so they cannot clash with this method's own
                        // codes, e.g. a read result of -2 returns -1002.
                        return result - 1000;
                    }
                }
                else if (file?.FullPath?.IndexOf(".bmf") > 0)
                {
                    DTFileRead fileread = new DTFileRead(file);

                    measurement = await fileread.ReadBMF();
                    if (measurement == null)
                    {
                        Error = new GALRALIX.Lib.Utils.DSError(2, 1, GetText("File cannot be loaded") + ".\n");
                        return -1000;
                    }
                }

                // Entries 0 to 2 are required, so a measurement of size 3 with all three set is
                // the smallest accepted.
                if (measurement != null && measurement.GetSize() > 2d && measurement[0] != null && measurement[1] != null && measurement[2] != null)
                {
                    Measurement = measurement;
                }
                else
                {
                    return -4;
                }

                // Error is reset only on this success path.
                Error = null;
            }
            catch (FileNotFoundException e)
            {
                Error = new GALRALIX.Lib.Utils.DSError(1, 1, GetText("File Not Found") + ".\n" + e.ToString());
                return -1;
            }
            catch (FileLoadException e)
            {
                Error = new GALRALIX.Lib.Utils.DSError(2, 1, GetText("File cannot be loaded") + ".\n" + e.ToString());
                return -2;
            }
            catch (IOException e)
            {
                Error = new GALRALIX.Lib.Utils.DSError(3, 1, GetText("IOException") + ".\n" + e.ToString());
                return -3;
            }

            return 1;
        }

        /// <summary>
        /// returns measurement type
        /// </summary>
        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.TrainingAssessment;
        }

        /// <summary>
        /// Returns the results of IBHRM Training Assessment measurement
        /// </summary>
        public async System.Threading.Tasks.Task<DTDOTrainingAssessmentResult> GetTrainingAssessmentResultsProcess(GALRALIX.Lib.Ctrl.IDSContext scx)
        {
            // A null lookup means no processor is available, and the caller gets null instead of a
            // result.
            if (GetMivoNexObject(scx, "DTRpTrainingAssessment") == null)
            {
                return null;
            }

            // The object is looked up a second time and cast, so it must derive from
            // DTRpTrainingAssessmentBase; this context is passed as the data source.
            return await ((DTRpTrainingAssessmentBase)GetMivoNexObject(scx, "DTRpTrainingAssessment")).GetTrainingAssessmentResultsProcess(this);
        }
    }
}
