/*
 * Picks the display color for an annotation type, such as an ECG rhythm finding, a sleep stage, an
 * activity level or an EEG event. The one static method runs the type through a fixed series of
 * equality checks, each setting a color, and returns the result. Related findings often share one
 * color, so the color shows a group rather than the exact type. Types with no color, and types no
 * check mentions, both come back as null, so callers must handle a null result.
 */
using GALRALIX.Lib.Data.TechAL;
using GALRALIX.Lib.Logic.TechAL;
using GALRALIX.Lib.Drawing;
using TG = GALRALIX.Lib.Tool.General.TGeneral;
using TXF = GALRALIX.Lib.Tool.XamarinForms.TXamarinForms;
using TSE = GALRALIX.Lib.Tool.Specific.TSpecificP5;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DTS;
using GALRALIX.DT.Lib1.DC;
using GALRALIX.DT.Lib1.BLL;
using DT.DS.Lib2.UI.ST;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib1.BTO;
using GALRALIX.DT.Lib2.DAL;
using GALRALIX.DT.Lib1.CS;

namespace GALRALIX.DT.Lib2.UI
{
public partial class DTChannelTools : DTObjectBase
{
	#region Get Event Color

	/// <summary>
	/// Every check runs in turn with no else and no early return, so the last check that matches
	/// sets the result. For example, Artifact matches only the check that sets Gray. If two enum
	/// members ever shared one underlying value, the later check would win. skin_index and
	/// color_type default to 1 when omitted.
	/// </summary>
	public static DSColor GetEventColor( DTAnnotationType annotation_type, int skin_index = 1, int color_type = 1 )
	{
		// Null is the result for any annotation type that none of the checks below names.
		DSColor ret_val = null;

		// Connection loss uses the same Gray as the general, ECG and EEG artifact checks, so lost
		// signal looks the same as artifact on screen.
		if( annotation_type == DTAnnotationType.ConnectionLost ) ret_val = DSColor.Gray;

		if( annotation_type == DTAnnotationType.Tachycardia ) ret_val =  DSColor.Blue;
		if( annotation_type == DTAnnotationType.Bradycardia ) ret_val =  DSColor.Green;

		// Built from three component values instead of a named color, like the sleep colors
		// further down.
		if( annotation_type == DTAnnotationType.OxygenDesaturation ) ret_val =  DSColor.FromArgb( 92, 204, 214 );

		if( annotation_type == DTAnnotationType.Artifact ) ret_val =  DSColor.Gray;

		if( annotation_type == DTAnnotationType.ECG_Artifact ) ret_val =  DSColor.Gray;

		// Both ventricular extrasystole subtypes share BlueViolet, and both atrial subtypes share
		// SkyBlue, so the color does not tell type 1 from type 2.
		if( annotation_type == DTAnnotationType.ECG_VentricularExtrasystoleType1 ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_VentricularExtrasystoleType2 ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_AtrialExtrasystoleType1 ) ret_val = DSColor.SkyBlue;
		if( annotation_type == DTAnnotationType.ECG_AtrialExtrasystoleType2 ) ret_val = DSColor.SkyBlue;
		
		// All three AV block degrees share DarkSeaGreen, the same color used for sinus pause and
		// sinus arrhythmia.
		if( annotation_type == DTAnnotationType.ECG_AVBlock1Degree ) ret_val = DSColor.DarkSeaGreen;
		if( annotation_type == DTAnnotationType.ECG_AVBlock2Degree ) ret_val = DSColor.DarkSeaGreen;
		if( annotation_type == DTAnnotationType.ECG_AVBlock3Degree ) ret_val = DSColor.DarkSeaGreen;

		// Supraventricular tachycardia, atrial fibrillation, ventricular fibrillation and AVNRT
		// share DarkMagenta. Escape, AIVR and ventricular tachycardia share BlueViolet with the
		// ventricular extrasystoles.
		if( annotation_type == DTAnnotationType.ECG_SupraventricularTachycardia ) ret_val = DSColor.DarkMagenta;
		if( annotation_type == DTAnnotationType.ECG_AtrialFibrillation ) ret_val = DSColor.DarkMagenta;
	
		if( annotation_type == DTAnnotationType.ECG_VentricularEscape ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_VentricularAIVR ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_VentricularTachycardia ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_VentricularFibrillation ) ret_val = DSColor.DarkMagenta;
		if( annotation_type == DTAnnotationType.ECG_AVNRT ) ret_val = DSColor.DarkMagenta;
		// Both bundle branch blocks use DarkRed, the same as the four hypertrophy types.
		if( annotation_type == DTAnnotationType.ECG_LBBB ) ret_val = DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.ECG_RBBB ) ret_val = DSColor.DarkRed;

		// Ventricular group patterns all use BlueViolet. Supraventricular bigeminy and trigeminy
		// use DarkMagenta, while supraventricular couplets and triplets use SkyBlue like atrial
		// extrasystoles.
		if( annotation_type == DTAnnotationType.ECG_VentricularTrigeminy ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_VentricularBigeminy ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_VentricularCouplet ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_VentricularTriplet ) ret_val = DSColor.BlueViolet;
		if( annotation_type == DTAnnotationType.ECG_SupraventricularTrigeminy ) ret_val = DSColor.DarkMagenta;
		if( annotation_type == DTAnnotationType.ECG_SupraventricularBigeminy ) ret_val = DSColor.DarkMagenta;
		if( annotation_type == DTAnnotationType.ECG_SupraventricularCouplet ) ret_val = DSColor.SkyBlue;
		if( annotation_type == DTAnnotationType.ECG_SupraventricularTriplet ) ret_val = DSColor.SkyBlue;

		if( annotation_type == DTAnnotationType.ECG_AtrialHypertrophyRight ) ret_val = DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.ECG_AtrialHypertrophyLeft ) ret_val = DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.ECG_VentricularHypertrophyRight ) ret_val = DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.ECG_VentricularHypertrophyLeft ) ret_val = DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.ECG_SinusPause ) ret_val = DSColor.DarkSeaGreen;
		if( annotation_type == DTAnnotationType.ECG_SinusArrhythmia ) ret_val = DSColor.DarkSeaGreen;


		// Every apnea variant, obstructive or central, gets the same value, and every hypopnea
		// variant gets another shared value, so the color does not mark obstructive or central.
		if( annotation_type == DTAnnotationType.Sleep_Apnea ) ret_val = DSColor.FromArgb( 240, 30, 10 );
		if( annotation_type == DTAnnotationType.Sleep_Hypopnea ) ret_val = DSColor.FromArgb( 245, 27, 217 );
		if( annotation_type == DTAnnotationType.Sleep_ApneaObstructive ) ret_val = DSColor.FromArgb( 240, 30, 10 );
		if( annotation_type == DTAnnotationType.Sleep_ApneaCentral ) ret_val = DSColor.FromArgb( 240, 30, 10 );
		if( annotation_type == DTAnnotationType.Sleep_HypopneaObstructive ) ret_val = DSColor.FromArgb( 245, 27, 217 );
		if( annotation_type == DTAnnotationType.Sleep_HypopneaCentral ) ret_val = DSColor.FromArgb( 245, 27, 217 );
		if( annotation_type == DTAnnotationType.Sleep_Snoring ) ret_val = DSColor.FromArgb( 167, 100, 243 );
		// Not sleeping and awakening share one value.
		if( annotation_type == DTAnnotationType.Sleep_NotSleeping ) ret_val = DSColor.FromArgb( 237, 130, 25 );
		if( annotation_type == DTAnnotationType.Sleep_Awakening ) ret_val = DSColor.FromArgb( 237, 130, 25 );
		if( annotation_type == DTAnnotationType.Sleep_REM ) ret_val = DSColor.FromArgb( 0, 0, 240 );
		if( annotation_type == DTAnnotationType.Sleep_General ) ret_val = DSColor.FromArgb( 69, 207, 183 );
		// Sleep_Other, Sleep_NREM and Sleep_NREM4 all get the same value; NREM1, NREM2 and NREM3
		// each get their own.
		if( annotation_type == DTAnnotationType.Sleep_Other ) ret_val = DSColor.FromArgb( 42, 162, 3 );      
		if( annotation_type == DTAnnotationType.Sleep_NREM ) ret_val = DSColor.FromArgb( 42, 162, 3 );      
		if( annotation_type == DTAnnotationType.Sleep_NREM1 ) ret_val = DSColor.FromArgb( 206, 204, 26 );      
		if( annotation_type == DTAnnotationType.Sleep_NREM2 ) ret_val = DSColor.FromArgb( 141, 166, 22 );      
		if( annotation_type == DTAnnotationType.Sleep_NREM3 ) ret_val = DSColor.FromArgb( 63, 210, 15 );      
		if( annotation_type == DTAnnotationType.Sleep_NREM4 ) ret_val = DSColor.FromArgb( 42, 162, 3 );      

		// Activity colors mix named colors with component values; physical activity and physical
		// recovery share one value.
		if( annotation_type == DTAnnotationType.Activity_Relax ) ret_val = DSColor.Green;
		if( annotation_type == DTAnnotationType.Activity_Stress ) ret_val = DSColor.Red; 
		if( annotation_type == DTAnnotationType.Activity_PhysicalRecovery ) ret_val = DSColor.FromArgb( 32, 82, 163 );
		if( annotation_type == DTAnnotationType.Activity_Physical ) ret_val = DSColor.FromArgb( 32, 82, 163 );
		if( annotation_type == DTAnnotationType.Activity_Slow ) ret_val = DSColor.FromArgb( 83, 137, 200 );
		if( annotation_type == DTAnnotationType.Activity_Fast ) ret_val = DSColor.MediumAquamarine;
		if( annotation_type == DTAnnotationType.Activity_VeryFast ) ret_val = DSColor.LightGray;


		// EEG artifact uses the shared Gray like the other artifact types.
		if( annotation_type == DTAnnotationType.EEG_Artifact ) ret_val =  DSColor.Gray;

		// K-complexes, spindles, spikes, sharp waves and triphasics all share SkyBlue.
		if( annotation_type == DTAnnotationType.EEG_KComplex ) ret_val = DSColor.SkyBlue;

		if( annotation_type == DTAnnotationType.EEG_SleepSpindle ) ret_val =  DSColor.SkyBlue;
		if( annotation_type == DTAnnotationType.EEG_Spike ) ret_val =  DSColor.SkyBlue;
		if( annotation_type == DTAnnotationType.EEG_SharpWave ) ret_val =  DSColor.SkyBlue;
		if( annotation_type == DTAnnotationType.EEG_SpikeAndSharpWave ) ret_val =  DSColor.SkyBlue;
		if( annotation_type == DTAnnotationType.EEG_Triphasics ) ret_val =  DSColor.SkyBlue;

		// Discharge and burst share Orange, while suppression uses DarkSeaGreen.
		if( annotation_type == DTAnnotationType.EEG_Discharge ) ret_val =  DSColor.Orange;
		if( annotation_type == DTAnnotationType.EEG_Suppression ) ret_val =  DSColor.DarkSeaGreen;
		if( annotation_type == DTAnnotationType.EEG_Burst ) ret_val =  DSColor.Orange;

		// Poly-spikes and spike-wave complexes use DarkMagenta in their non-periodic form.
		if( annotation_type == DTAnnotationType.EEG_PolySpikes ) ret_val =  DSColor.DarkMagenta;
		if( annotation_type == DTAnnotationType.EEG_SpikeWaveComplex ) ret_val =  DSColor.DarkMagenta;

		// Periodic forms, burst-suppression and juvenile myoclonic epilepsy all use DarkRed, which
		// sets them apart from the non-periodic colors above.
		if( annotation_type == DTAnnotationType.EEG_Periodic_PolySpikes ) ret_val =  DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.EEG_Periodic_SpikeWaveComplex ) ret_val =  DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.EEG_Periodic_Discharge ) ret_val =  DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.EEG_Periodic_Burst ) ret_val =  DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.EEG_BurstSuppression ) ret_val =  DSColor.DarkRed;
		if( annotation_type == DTAnnotationType.EEG_JuvenileMyoclonicEpilepsy ) ret_val =  DSColor.DarkRed;

		// EEG activity states are set to null on purpose. The caller gets the same result as for
		// an unlisted type, so it cannot tell an uncolored state from an unknown one.
		if( annotation_type == DTAnnotationType.EEG_Activity_EyesOpen ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_EyesClosed ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_Sleep ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_ERP ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_Drowsy ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_HyperVentilation ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_HyperVentilationPost ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_PhoticStimulation ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_PhoticStimulationPost ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_Coma ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_SemiComa ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_Epilepticus ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_Awake ) ret_val =  null;
		if( annotation_type == DTAnnotationType.EEG_Activity_BrainTask ) ret_val =  null;
	

		// May be null, either from the EEG activity checks or because no check matched.
		return ret_val;
	}

	#endregion


}

}
