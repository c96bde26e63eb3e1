using System;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// <para lang="cs">Process Behaviours for test procedure (general and divers)</para>
    /// <para lang="en">Process Behaviours for test procedure (general and divers)</para>
    /// </summary>
    public class DTCollectQHW4TestProcedure
    {
        /// <summary>
        /// <para lang="cs">Resistance</para>
        /// <para lang="en">Resistance</para>
        /// </summary>
        public int[] Resistance = null;
        /// <summary>
        /// <para lang="cs">Reactance</para>
        /// <para lang="en">Reactance</para>
        /// </summary>
        public int[] Reactance = null;
        /// <summary>
        /// <para lang="cs">Voltage</para>
        /// <para lang="en">Voltage</para>
        /// </summary>
        public int[] Voltage = null;
        /// <summary>
        /// <para lang="cs">Current</para>
        /// <para lang="en">Current</para>
        /// </summary>
        public int[] Current = null;
        /// <summary>
        /// <para lang="cs">Frequency</para>
        /// <para lang="en">Frequency</para>
        /// </summary>
        public int[] Frequency = null;
        /// <summary>
        /// <para lang="cs">Segment</para>
        /// <para lang="en">Segment</para>
        /// </summary>
        public int[] Segment = null;
        /// <summary>
        /// <para lang="cs">Single, renew</para>
        /// <para lang="en">Single, renew</para>
        /// </summary>
        public int[] SegmentMode = null;
        /// <summary>
        /// <para lang="cs">Amplification percent 1-100%</para>
        /// <para lang="en">Amplification percent 1-100%</para>
        /// </summary>
        public int[] SegmentAmplification = null;
        /// <summary>
        /// <para lang="cs">Test type: Impedance, Admittance (Normal or Swap)</para>
        /// <para lang="en">Test type: Impedance, Admittance (Normal or Swap)</para>
        /// </summary>
        public int[] TestType = null;

        /// <summary>
        /// <para lang="cs">Resistance</para>
        /// <para lang="en">Resistance</para>
        /// </summary>
        public int[] Resistance2 = null;
        /// <summary>
        /// <para lang="cs">Reactance</para>
        /// <para lang="en">Reactance</para>
        /// </summary>
        public int[] Reactance2 = null;
        /// <summary>
        /// <para lang="cs">Voltage</para>
        /// <para lang="en">Voltage</para>
        /// </summary>
        public int[] Voltage2 = null;
        /// <summary>
        /// <para lang="cs">Current</para>
        /// <para lang="en">Current</para>
        /// </summary>
        public int[] Current2 = null;
        /// <summary>
        /// <para lang="cs">Frequency</para>
        /// <para lang="en">Frequency</para>
        /// </summary>
        public int[] Frequency2 = null;
        /// <summary>
        /// <para lang="cs">Segment</para>
        /// <para lang="en">Segment</para>
        /// </summary>
        public int[] Segment2 = null;
        /// <summary>
        /// <para lang="cs">Single, renew</para>
        /// <para lang="en">Single, renew</para>
        /// </summary>
        public int[] SegmentMode2 = null;
        /// <summary>
        /// <para lang="cs">Amplification percent 1-100%</para>
        /// <para lang="en">Amplification percent 1-100%</para>
        /// </summary>
        public int[] SegmentAmplification2 = null;
        /// <summary>
        /// <para lang="cs">Test type: Impedance, Admittance (Normal or Swap)</para>
        /// <para lang="en">Test type: Impedance, Admittance (Normal or Swap)</para>
        /// </summary>
        public int[] TestType2 = null;


        /// <summary>
        /// <para lang="cs">Message</para>
        /// <para lang="en">Message</para>
        /// </summary>
        public string[] Msg = null;
        /// <summary>
        /// <para lang="cs">Sound</para>
        /// <para lang="en">Sound</para>
        /// </summary>
        public string[] Sound = null;

    }

}
