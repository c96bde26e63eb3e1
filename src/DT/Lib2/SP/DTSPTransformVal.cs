/*
 * Computes a running statistic over one input signal and writes one output value per input sample.
 * Process copies the first input block, so the output keeps the input's length and value types,
 * then overwrites each element with the statistic chosen by Type1. Type selects how it is
 * computed: a sliding window over a ring buffer (MOVING), an incremental mean whose divisor stops
 * growing at Period (MOVING1), or a cumulative figure since Init (any other Type). The running
 * fields persist between Process calls until Init resets them, and Init must run after Type and
 * Period are set.
 */
using System.ComponentModel;
using GALRALIX.DT.Lib2.SP.Value;

namespace GALRALIX.DT.Lib2.SP
{
	/**
	 * <p>DTSPTransformVal Tranform</p>
	 * <table border="1">
	 * <tr><td>Type</td><td>DTSPData</td><td>Event</td><td>IN</td></tr>
	 * <tr><td>Type</td><td>DTSPData</td><td>Event</td><td>OUT</td></tr>
	 * </table>
	 */
	public class DTSPTransformVal : DTSPTransform
	{
		/// <summary>
		/// Window length for MOVING, and the sample count at which MOVING1 stops growing its
		/// divisor; Init reads it to size the buffer, so a later change to the window needs another
		/// Init.
		/// </summary>
		protected int period;
		/// <summary>
		/// Ring buffer holding the last period input samples for MOVING.
		/// </summary>
		protected double[] buffer;
		/// <summary>
		/// Slot the next sample is written to; it wraps to 0 at the buffer end, so once the window
		/// is full it also points at the oldest sample.
		/// </summary>
		protected int bufferPos;
		/// <summary>
		/// Samples processed since Init; zero marks a stream start, where the running fields are
		/// seeded from the first sample.
		/// </summary>
		protected int processPos;
		protected double currentOutVal;
		/// <summary>
		/// Last input sample; MOVING1 and the cumulative mode treat it as the previous sample when
		/// averaging absolute changes, including across Process calls.
		/// </summary>
		protected double currentInVal;
		/// <summary>
		/// Running minimum, maximum, mean absolute change, count of positive samples and mean; the
		/// cumulative mode carries them from sample to sample, while MOVING recomputes them from
		/// the window for every sample.
		/// </summary>
		protected double currentMin;
		protected double currentMax;
		protected double currentDiv;
		protected int currentCount;
		protected double currentAverage;
		protected DTSPTransformValType type = DTSPTransformValType.TOTAL;
		protected DTSPTransformValType1 type1 = DTSPTransformValType1.MIN;
		/// <summary>
		/// Both constructors declare one input and one output signal.
		/// </summary>
		public DTSPTransformVal(GALRALIX.Lib.Ctrl.IDSContext context) : base(context)
		{
			NBInSignals = 1;
			nbOutSignals = 1;
		}

		public DTSPTransformVal() : base()
		{
			NBInSignals = 1;
			nbOutSignals = 1;
		}

		/// <summary>
		/// Restarts the stream so the next Process call reseeds from its first sample; returns 1.
		/// </summary>
		public override int Init()
		{
			processPos = 0;
			if (type == DTSPTransformValType.MOVING)
			{
				bufferPos = 0;
				// Allocated only here and only for MOVING, so switching Type to MOVING without a
				// following Init leaves Process no buffer to write into.
				buffer = new double[period];
			}
			currentInVal = 0;
			currentOutVal = 0;
			currentMin = 0;
			currentMax = 0;
			currentDiv = 0;
			currentCount = 0;
			currentAverage = 0;
			return 1;
		}

		/// <summary>
		/// Runs the base ProcessStart, computes the output block and passes it to ProcessEnd; a
		/// non-positive result from either step is returned at once, otherwise the result is 1.
		/// </summary>
		public override int Process(DTSPData[] dataArray)
		{
			int ret = ProcessStart(dataArray);
			if (ret <= 0)
			{
				return ret;
			}
			DTSPData data = dataArray[0];
			// The copy becomes the output, and the setters below convert into each element's
			// existing type, e.g. an integer input whose mean is 2.5 yields 2.
			DTSPData data1 = data.Copy();
			// Seeding reads sample 0, so the first block after Init must hold at least one value;
			// seeding currentInVal with it makes the first absolute change zero.
			if (processPos <= 0)
			{
				if (type1 == DTSPTransformValType1.AVERAGE || type1 == DTSPTransformValType1.MIN || type1 == DTSPTransformValType1.MAX)
				{
					currentOutVal = data.GetDoubleVal(0);
				}
				else
				{
					currentOutVal = 0;
				}
				currentInVal = data.GetDoubleVal(0);
				currentMin = data.GetDoubleVal(0);
				currentMax = data.GetDoubleVal(0);
				currentCount = 0;
				currentDiv = 0;
				currentAverage = data.GetDoubleVal(0);
			}
			double val1 = 0d;
			double val = 0d;
			if (type == DTSPTransformValType.MOVING)
			{
				int tmppos = 0;
				int tmpperiod = period;
				for (int i = 0; i < data.GetSize(); i++)
				{
					// The sample is stored before the scan, so the window always includes it as
					// its newest entry.
					buffer[bufferPos] = data.GetDoubleVal(i);
					// The window grows with the stream until it holds period samples; with period
					// 3 the first three samples use windows of 1, 2 and 3.
					if (processPos < period)
					{
						tmpperiod = processPos + 1;
					}
					else
					{
						tmpperiod = period;
					}
					// MIN and MAX start from the newest sample, which is also in the window; sums
					// and counts start from zero.
					if (type1 == DTSPTransformValType1.MIN || type1 == DTSPTransformValType1.MAX)
					{
						val = data.GetDoubleVal(i);
					}
					else
					{
						val = 0;
					}
					currentMin = data.GetDoubleVal(i);
					currentMax = data.GetDoubleVal(i);
					currentCount = 0;
					currentDiv = 0;
					currentAverage = 0;
					for (int bp = 0; bp < tmpperiod; bp++)
					{
						// Walks from newest (bp 0) to oldest; adding four buffer lengths keeps the
						// left operand of % non-negative, e.g. length 3, bufferPos 0, bp 2 gives
						// (12 - 2) % 3 = 1.
						tmppos = (buffer.Length * 4 + bufferPos - bp) % buffer.Length;
						val1 = buffer[tmppos];
						if (val1 < currentMin)
						{
							currentMin = val1;
						}
						if (val1 > currentMax)
						{
							currentMax = val1;
						}
						// Only values strictly above zero are counted, here and for COUNT.
						if (val1 > 0)
						{
							currentCount++;
						}
						if (type1 == DTSPTransformValType1.MIN)
						{
							if (val1 < val)
							{
								val = val1;
							}
						}
						else if (type1 == DTSPTransformValType1.MAX)
						{
							if (val1 > val)
							{
								val = val1;
							}
						}
						else if (type1 == DTSPTransformValType1.AVERAGE)
						{
							val += val1;
							currentAverage = val;
						}
						else if (type1 == DTSPTransformValType1.DIV)
						{
							// Sums the absolute change to the next newer sample in the window, so
							// a window of n samples gives n-1 changes.
							if (bp > 0)
							{
								val += System.Math.Abs(val1 - buffer[(buffer.Length * 4 + bufferPos - bp + 1) % buffer.Length]);
							}
							currentDiv = val;
						}
						else if (type1 == DTSPTransformValType1.COUNT)
						{
							if (val1 > 0)
							{
								val = val + 1;
							}
						}
						else if (type1 == DTSPTransformValType1.SD)
						{
							// SD squares each change to the next newer sample and sums them; the
							// square root of their mean over tmpperiod - 1 changes is taken below.
							if (bp > 0)
							{
								double tmpd1 = val1 - buffer[(buffer.Length * 4 + bufferPos - bp + 1) % buffer.Length];
								val += tmpd1 * tmpd1;
							}
						}
					}
					// With period 3 and AVERAGE, inputs 1, 4, 2, 5 give 1, 2.5, 7/3, then 11/3
					// once 1 has left the window (window 5, 2, 4).
					currentAverage = currentAverage / tmpperiod;
					// The summed changes are divided by the number of changes, e.g. window 1, 4, 2
					// gives (|4-2| + |1-4|) / 2 = 2.5.
					currentDiv = currentDiv / (tmpperiod - 1);
					if (type1 == DTSPTransformValType1.AVERAGE)
					{
						val = currentAverage;
					}
					else if (type1 == DTSPTransformValType1.DIV)
					{
						val = currentDiv;
					}
					else if (type1 == DTSPTransformValType1.SD)
					{
						val = System.Math.Sqrt(val / (tmpperiod - 1));
					}
					else if (type1 == DTSPTransformValType1.AMPLITUDE)
					{
						val = currentMax - currentMin;
					}
					// COUNT goes through the integer setter so the slot receives a whole number.
					if (type1 == DTSPTransformValType1.COUNT)
					{
						data1.SetIntVal1(i, (int)(val));
					}
					else
					{
						data1.SetDoubleVal1(i, val);
					}
					currentInVal = data.GetDoubleVal(i);
					currentOutVal = val;
					processPos = processPos + 1;
					bufferPos = bufferPos + 1;
					if (bufferPos >= buffer.Length)
					{
						bufferPos = 0;
					}
				}
			}
			else if (type == DTSPTransformValType.MOVING1)
			{
				// MOVING1 keeps no buffer; once processPos reaches period, each new sample has
				// weight 1/period.
				int tmpperiod = period;
				for (int i = 0; i < data.GetSize(); i++)
				{
					val1 = data.GetDoubleVal(i);
					val = 0;
					if (processPos < period)
					{
						tmpperiod = processPos + 1;
					}
					else
					{
						tmpperiod = period;
					}
					// E.g. period 4, mean 10, sample 14: (10 * 3 + 14) / 4 = 11.
					currentAverage = (currentAverage * (tmpperiod - 1) + val1) / tmpperiod;
					currentDiv = (currentDiv * (tmpperiod - 1) + System.Math.Abs(val1 - currentInVal)) / tmpperiod;
					// Only AVERAGE and DIV are computed in this mode; any other Type1 outputs 0.
					if (type1 == DTSPTransformValType1.AVERAGE)
					{
						val = currentAverage;
					}
					else if (type1 == DTSPTransformValType1.DIV)
					{
						val = currentDiv;
					}
					data1.SetDoubleVal1(i, val);
					currentInVal = data.GetDoubleVal(i);
					currentOutVal = val;
					processPos = processPos + 1;
				}
			}
			else
			{
				for (int i = 0; i < data.GetSize(); i++)
				{
					val1 = data.GetDoubleVal(i);
					val = 0;
					// Exact cumulative mean over processPos + 1 samples, e.g. mean 3 after two
					// samples and sample 6 give (3 * 2 + 6) / 3 = 4.
					currentAverage = (currentAverage * processPos + val1) / (processPos + 1);
					currentDiv = (currentDiv * processPos + System.Math.Abs(val1 - currentInVal)) / (processPos + 1);
					if (val1 < currentMin)
					{
						currentMin = val1;
					}
					if (val1 > currentMax)
					{
						currentMax = val1;
					}
					if (val1 > 0)
					{
						currentCount++;
					}
					if (type1 == DTSPTransformValType1.MIN)
					{
						val = currentMin;
					}
					else if (type1 == DTSPTransformValType1.MAX)
					{
						val = currentMax;
					}
					else if (type1 == DTSPTransformValType1.AVERAGE)
					{
						val = currentAverage;
					}
					else if (type1 == DTSPTransformValType1.DIV)
					{
						val = currentDiv;
					}
					else if (type1 == DTSPTransformValType1.COUNT)
					{
						val = currentCount;
					}
					else if (type1 == DTSPTransformValType1.SD)
					{
						// SD has no cumulative form here and outputs 0.
						val = 0;
					}
					else if (type1 == DTSPTransformValType1.AMPLITUDE)
					{
						val = currentMax - currentMin;
					}
					data1.SetDoubleVal1(i, val);
					currentInVal = data.GetDoubleVal(i);
					currentOutVal = val;
					processPos = processPos + 1;
				}
			}
			DTSPData[] tmpdataArray = new DTSPData[1];
			tmpdataArray[0] = data1;
			ret = ProcessEnd(tmpdataArray);
			if (ret <= 0)
			{
				return ret;
			}
			return 1;
		}
		
		[DefaultValue(DTSPTransformValType.TOTAL)]
		public DTSPTransformValType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		[DefaultValue(DTSPTransformValType1.MIN)]
		public DTSPTransformValType1 Type1
		{
			get
			{
				return type1;
			}
			set
			{
				type1 = value;
			}
		}

		public int Period
		{
			get
			{
				return period;
			}
			set
			{
				this.period = value;
			}
		}

		/// <summary>
		/// Exposes the last input sample; writing it changes the previous sample used by the next
		/// absolute-change step.
		/// </summary>
		public double CurrentInVal
		{
			get
			{
				return currentInVal;
			}
			set
			{
				this.currentInVal = value;
			}
		}

		[DefaultValue(0)]
		public double CurrentOutVal
		{
			get
			{
				return currentOutVal;
			}
			set
			{
				this.currentOutVal = value;
			}
		}




	}
}
