using System;
using System.Collections.Generic;
using System.Linq;

using GALRALIX.DT.Proc.Maths;
#if !NETSTANDARD
#endif

using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Signal;
#if !NETSTANDARD
using GALRALIX.DT.Proc.Electro;
#endif

namespace GALRALIX.DT.Proc
{
	public class DTMainMath
	{
	    /// <summary>
	    /// Апликация окна Окно БПФ (сглаживает сигнал в конце окна)
	    /// </summary>
	    /// <param name="N">выбор длины N БПФ (степень по основанию 2)</param>
	    /// <param name="type">Тип окна 0-Rectangle,1-Hamming,2-Hannig,3-Bleckman,4-BleckmanHarris,5-Welch,6-Parsen,7-Gaus,8-LanczosD,9-SymmetricFirstApproachToExponent 10 - FlatTop,11 - Poisson</param>
	    /// <param name="type1"> тип 0-Окно для БПФ, 1-УНЧ (убирает постоянную составляющую)</param>
	    /// <param name="i_real">входные данные</param>
	    /// <param name="i_imag">null</param>
	    public static int MakeSpectrumWindow(int N,
	        int type,int type1, IList<double> i_real, IList<double> i_imag)
	    {
	        int i;
	        int i8 = 0;
	        if (type < 0)
	        {
	            return 0;
	        }
	        IList<double> koef_out =
	           DSFIRFilters.Window(ref i8, 1.0f, ref N, 0, type);
	        for (i = 0; i < N; i++)
	        {
	            if (i_imag != null)
	                i_imag[i] = i_imag[i] * koef_out[i];
	            if (i_real != null)
	                i_real[i] = i_real[i] * koef_out[i];
	        }
	        return 0;
	    }

	    /// <summary> 
	    /// Количество отсчетов -степень по основанию Osnova (Спектр!)
	    /// </summary>
	    /// <param name="NumPoints">количество точек</param>
	    /// <param name="Osnova">основание  , м.б. </param>
	    /// <returns>int</returns>
	    public static int GetSpectrumLength(int NumPoints, int Osnova = 2)
	    {
	        int m = 0;
	        return DTFFT.FFT_SetNum(NumPoints, ref m, Osnova);
	    }

	    /// <summary> 
	    /// Количество отсчетов -степень по основанию Osnova (Спектр!)
	    /// </summary>
	    /// <param name="NumPoints">количество точек</param>
	    /// <param name="Osnova">основание  , м.б. </param>
	    /// <returns>int</returns>
	    public static int GetSpectrumLengthMin(int NumPoints, int Osnova = 2)
	    {
	        int m = 0;
	        return DTFFT.FFT_SetNumMin(NumPoints, ref m, Osnova);
	    }


        /// <summary>
        /// Builds a signal from its spectrum with an inverse FFT
        /// </summary>
	    public static int MakeSignalFromSpectrum(IList<double> data_out, long startN, long brN,
	        int type, int window_type, bool output_normalise,
	        IList<double> i_real, IList<double> i_imag, int N)
	    {
	        if (data_out == null || i_real == null || i_imag == null)
	        {
	            return 1;
	        }
	        if (brN <= 8 || i_real.Count <= 8 || i_imag.Count <= 8)
	        {
	            return 1;
	        }
	        if (brN > data_out.Count)
	        {
	            brN = data_out.Count;
	        }
	        if (startN < 0)
	        {
	            startN = 0;
	        }
	        if (startN + brN > data_out.Count)
	        {
	            startN = data_out.Count - brN;
	        }
	        if (startN < 0)
	        {
	            startN = 0;
	        }
	        if (startN + brN > data_out.Count)
	        {
	            brN = data_out.Count - startN;
	        }
	        int j = 0;
	        N = DTFFT.FFT_SetNum((int)N, ref j, 2);
	        double[] inp_real = new double[N];
	        if (inp_real == null)
	        {
	            return 1;
	        }
	        double[] inp_imag = new double[N];
	        if (inp_imag == null)
	        {
	            return 1;
	        }

	        double[] out_real = new double[N];
	        if (inp_real == null)
	        {
	            return 1;
	        }
	        double[] out_imag = new double[N];
	        if (inp_imag == null)
	        {
	            return 1;
	        }

	        double sc = 1;

	        if (type == 0 || type == 1 || type == 2 || type == 3 || type == 4
	            || type == 5 || type == 8)
	        {
	            for (int i = 0; i < N; i++)
	            {
	                inp_real[i] = i_real[i] * sc;
	                inp_imag[i] = -i_imag[i] * sc;
	            }
	        }
	        else
	        {
	            for (int i = 0; i < N; i++)
	            {
	                inp_real[i] = i_real[i] * sc;
	                inp_imag[i] = i_imag[i] * sc;
	            }

	        }
	        switch (type)
	        {
	            case 0:
	                DTFFT.FFTr2tb(inp_real, inp_imag, N, out_real, out_imag);
	                break;
	            case 1:
	                DTFFT.FFTr2fb(inp_real, inp_imag, N, out_real, out_imag);
	                break;
	            case 2:
	                DTFFT.FFTr4tb(inp_real, inp_imag, N, out_real, out_imag);
	                break;
	            case 3:
	                DTFFT.FFTr4td(inp_real, inp_imag, N, out_real, out_imag);
	                break;
	            case 4:

	                DTFFT.FFTr4fb(inp_real, inp_imag, N, out_real, out_imag);
	                break;
	            case 5:
	                DTFFT.FFTr4fd(inp_real, inp_imag, N, out_real, out_imag);
	                break;
	            case 6:
	                DTFFT.FFTRealI(inp_real, inp_imag, N, out_real);
	                break;
	            case 7:
	                DTFFT.FFT_DHTI(inp_real,
	                    N, out_real);
	                break;
	            case 8:
	                DTFFT.FFTGoertzel(inp_real, N, out_real);
	                break;
	            case 9:
	                DTFFT.FFTA_ComplexFFT(N, 1, inp_real, inp_imag, 0);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < N; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case 10:
	                DTFFT.FFTA_ComplexFFT(N, 1, inp_real, inp_imag, 1);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < N; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case 11:
	                DTFFT.FFT_FFT(N, 1, inp_real, inp_imag);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < N; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case 12:
	                DTFFT.FFT_HartleyI(inp_real, inp_imag, N, out_real);
	                break;
	            case 13:
	                DTFFT.FFTA_Real(N, 1, inp_real, inp_imag);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < N; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case 16:
	                DTFFT.Accord_FFT(N, (IList<double>)inp_real, (IList<double>)inp_imag, 1);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < N; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case 17:
	                DTFFT.Accord_FFT(N, (IList<double>)inp_real, (IList<double>)inp_imag,
	                    (IList<double>)out_real, (IList<double>)out_imag, 1);
	                break;
	            case 18:
	                DTFFT.Accord_FFT2(N, inp_real, inp_imag, out_real, out_imag, 1);
	                break;

	        }

	        if (output_normalise)
	        {
	            for (int i = 0; i < N; i++)
	            {
	                out_real[i] = out_real[i] / N;
	                out_imag[i] = out_imag[i] / N;
	            }

	        }

	        int f = 0;
	        for (int i = (int)startN; i < brN + startN; i++)
	        {
	            if (f >= N)
	            {
	                break;
	            }
	            double val = out_real[f];
	            data_out[i] = val;
	            f++;
	            if (f > N)
	            {
	                f = 0;
	            }
	        }

	        return N;
	    }

	    /// <summary> 
	    /// БПФ сигнала и подготовка данных для построения спектра
	    /// </summary>
	    /// <param name="input_real1">входные данные</param>
	    /// <param name="input_imag1">входные данные</param>
	    /// <param name="startN">с данных с какого отсчета ( если 0 и полный спектр (0 в длине) - спектр без окна) </param>
	    /// <param name="brN">ширина спектра (если =0 , то вычисляется)</param>
	    /// <param name="type"> тип спектра  (смотри DSSpectrumType)</param>
	    /// <param name="window_type"> тип окна при выполнении БПФ (0 - нет окна) </param>
	    /// <param name="output_normalise"> нормализировать выходные данные</param>
	    /// <param name="output_power">данные для построения спектра (могут быть комплексные)</param> 
	    /// <param name="output_real1">первый массив данные (если null тоже создается) (могут быть комплексные)</param>
	    /// <param name="output_imag1">второй массив данные (если null тоже создается) (могут быть комплексные)</param> 
	    public static int MakeSpectrum1(IList<double> input_real1, IList<double> input_imag1,
	        int startN, int brN, int type,
	        int window_type, bool output_normalise, 
	        IList<double> output_power,
	        IList<double> output_real1, IList<double> output_imag1)
	    {
	        if (input_real1 == null || brN <= 8 || input_real1.Count <= 8)
	        {
	            return 1;
	        }
	        if (brN > input_real1.Count)
	        {
	            brN = input_real1.Count;
	        }
	        if (startN < 0)
	        {
	            startN = 0;
	        }
	        if (startN + brN > input_real1.Count)
	        {
	            startN = input_real1.Count - brN;
	        }
	        if (startN < 0)
	        {
	            startN = 0;
	        }
	        if (startN + brN > input_real1.Count)
	        {
	            brN = input_real1.Count - startN;
	        }
	        int j = 2;
	        int m = 0;
	        j = DTFFT.FFT_SetNum((int)brN, ref m, 2);
	        IList<double> inp_real = null;
	        if (window_type <= 0 && startN == 0 && input_real1.Count < j * 4)
	        {
                if (type == (int)DSSpectrumType.Accord1
                    ||
                    ((type == (int)DSSpectrumType.R2FF 
                        || type == (int)DSSpectrumType.R4 
                        || type == (int)DSSpectrumType.HartleyR
                        || type == (int)DSSpectrumType.Accord2)
                        && j == brN))
	            {
	                inp_real = input_real1;
	            }
	            else
	            {
	                inp_real = new double[j];
	            }
	        }
	        else
	        {
	            inp_real = new double[j];
	        }

	        IList<double> inp_imag = null;
	        if (inp_real == input_real1 || type == (int)DSSpectrumType.RealD
	            || type == (int)DSSpectrumType.FFT_F
	            || type == (int)DSSpectrumType.Goertzel
	            || type == (int)DSSpectrumType.HartleyR
	            || type == (int)DSSpectrumType.Accord1 ||
	            type == (int)DSSpectrumType.Accord2)
	        {
	            inp_imag = input_imag1;
	        }
	        else
	        {
	            inp_imag = new double[j];
	        }

	        IList<double> out_real = output_real1;
	        if (out_real == null && type != (int)DSSpectrumType.CFFT_D
	            && type != (int)DSSpectrumType.CFFT_F
	            && type != (int)DSSpectrumType.FFT_D
	            && type != (int)DSSpectrumType.Real
	            && type != (int)DSSpectrumType.Accord ||
                (out_real != null && out_real.Count != j)
	            )
	        {
	            out_real = new double[j];
	        }

	        IList<double> out_imag = output_imag1;
	        if (out_real != output_real1)
	        {
	            out_imag = new double[j];
	        }

	        if (inp_real != input_real1)
	        {
	            int c = (int)startN;
	            for (int i = 0; i < j; i++)
	            {
	                if (input_real1 != null && c < input_real1.Count)
	                {
	                    inp_real[i] = input_real1[c];
	                }
	                else
	                {
	                    inp_real[i] = 0;
	                }
	                if (inp_imag != null)
	                {
	                    if (input_imag1 != null && c < input_imag1.Count)
	                    {
	                        inp_imag[i] = input_imag1[c];
	                    }
	                    else
	                     {
	                        inp_imag[i] = 0;
	                    }
	                }

	                c++;
	            }
	        }

	        if (window_type > 0)
	        {
	            MakeSpectrumWindow((int)brN, window_type, 0, inp_real, inp_imag);
	        }
	        switch (type)
	        {
	            case (int)DSSpectrumType.R2FT:
	                DTFFT.FFTr2tb(inp_real, inp_imag, j, out_real, out_imag);
	                break;
	            case (int)DSSpectrumType.R2FF:
	                DTFFT.FFTr2fb(inp_real, inp_imag, j, out_real, out_imag);
	                break;
	            case (int)DSSpectrumType.R4:
	                DTFFT.FFTr4tb(inp_real, inp_imag, j, out_real, out_imag);
	                break;
	            case (int)DSSpectrumType.R4TD:
	                DTFFT.FFTr4td(inp_real, inp_imag, j, out_real, out_imag);
	                break;
	            case (int)DSSpectrumType.R4FD:

	                DTFFT.FFTr4fb(inp_real, inp_imag, j, out_real, out_imag);
	                break;
	            case (int)DSSpectrumType.R4FF:
	                DTFFT.FFTr4fd(inp_real, inp_imag, j, out_real, out_imag);
	                break;
	            case (int)DSSpectrumType.RealD:
	                DTFFT.FFTReal(inp_real, j, out_real, out_imag);
	                break;
	            case (int)DSSpectrumType.FFT_F:
	                DTFFT.FFT_DHT(inp_real, j, out_real);
	                break;
	            case (int)DSSpectrumType.Goertzel:
	                DTFFT.FFTGoertzel(inp_real, j, out_real);
	                break;
	            case (int)DSSpectrumType.CFFT_D:
	                DTFFT.FFTA_ComplexFFT(j, 0, inp_real, inp_imag, 0);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < j; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case (int)DSSpectrumType.CFFT_F:
	                DTFFT.FFTA_ComplexFFT(j, 0, inp_real, inp_imag, 1);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < j; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case (int)DSSpectrumType.FFT_D:
	                DTFFT.FFT_FFT(j, 0, inp_real, inp_imag);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < j; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case (int)DSSpectrumType.HartleyR:
	                DTFFT.FFT_HartleyR(inp_real, j, out_real, out_imag);
	                break;
	            case (int)DSSpectrumType.Real:
	                DTFFT.FFTA_Real(j, 0, inp_real, inp_imag);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < j; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case (int)DSSpectrumType.RealI:
	                DTFFT.FFTRealI(inp_real, inp_imag, j, out_real);
	                break;
	            case (int)DSSpectrumType.HartleyI:
	                DTFFT.FFT_HartleyI(inp_real, inp_imag, j, out_real);
	                break;
	            case (int)DSSpectrumType.Accord:
	                DTFFT.Accord_FFT(j, inp_real, inp_imag, 0);
	                if (out_real != null && out_real != inp_real)
	                {
	                    for (int i = 0; i < j; i++)
	                    {
	                        out_real[i] = inp_real[i];
	                        out_imag[i] = inp_imag[i];
	                    }
	                }
	                else
	                {
	                    out_real = inp_real;
	                    out_imag = inp_imag;
	                }
	                break;
	            case (int)DSSpectrumType.Accord1:
	                DTFFT.Accord_FFT(j, inp_real, inp_imag, out_real, out_imag, 0);
	                break;
	            case (int)DSSpectrumType.Accord2:
	                DTFFT.Accord_FFT2(j, inp_real, inp_imag, out_real, out_imag, 0);
	                break;

	        }

	        if (output_normalise)
	        {
	            for (int i = 0; i < j; i++)
	            {
	                if (out_real != null)
	                {
	                    out_real[i] = out_real[i] / (j);
	                }
	                if (out_imag != null)
	                {
	                    out_imag[i] = out_imag[i] / (j);
	                }
                }
	        }

	        if (output_power != null && out_real != null)
	        {
	            for (int i = 0; i < j; i++)
	            {
	                output_power[i] = Math.Sqrt(out_real[i] * out_real[i] + out_imag[i] * out_imag[i]);
	            }
	        }
            if (output_real1 != null && output_real1!=out_real)
	        {
	            for (int i = 0; i < j; i++)
	            {
	                output_real1[i] = out_real[i];
	            }
	        }

	        if (output_imag1 != null && output_imag1!=out_imag)
	        {
	            for (int i = 0; i < j; i++)
	            {
	                output_imag1[i] = out_imag[i];
	            }
	        }

	        return j;
	    }

	    /// <summary> 
	    /// БПФ сигнала и подготовка данных для построения спектра
	    /// </summary>
	    /// <param name="cannel">входные данные</param>
	    /// <param name="startN">с данных с какого отсчета ( если 0 и полный спектр (0 в длине) - спектр без окна) </param>
	    /// <param name="brN">ширина спектра (если =0 , то вычисляется)</param>
	    /// <param name="type"> тип спектра  (смотри DSSpectrumType)</param>
	    /// <param name="window_type"> тип окна при выполнении БПФ (0 - нет окна) </param>
	    /// <param name="output_normalise"> нормализировать выходные данные</param>
	    /// <param name="output_power">данные для построения спектра (без нормализации выходных данных)</param>
	    /// <param name="output_real1">первый массив данные (если null тоже создается) без нормализации выходных данных</param>
	    /// <param name="output_imag1">второй массив данные (если null тоже создается) без нормализации выходных данных</param>
	    public static int MakeSpectrum(IList<double> cannel, long startN, long brN, int type,
	        int window_type, int output_normalise, 
	        IList<double> output_power,
	        IList<double> output_real1 = null, IList<double> output_imag1 = null,double sample_frequency = 1)
	    {
	        if (cannel == null || brN <= 8 || cannel.Count <= 8)
	        {
	            return 1;
	        }
	        if (brN > cannel.Count)
	        {
	            brN = cannel.Count;
	        }
	        if (startN < 0)
	        {
	            startN = 0;
	        }
	        if (startN + brN > cannel.Count)
	        {
	            startN = cannel.Count - brN;
	        }
	        if (startN < 0)
	        {
	            startN = 0;
	        }
	        if (startN + brN > cannel.Count)
	        {
	            brN = cannel.Count - startN;
	        }

            if (sample_frequency == 1 && cannel is IDSChannel)
            {
                sample_frequency = ((IDSChannel)cannel).Frequency;
            }
	        int j = 2;
	        int m = 0;
	        j = DTFFT.FFT_SetNum((int)brN, ref m, 2);
	        IList<double> inp_real = null;
	        if (window_type <= 0 && startN == 0 && cannel.Count < j * 4)
	        {
                if (type == (int)DSSpectrumType.Accord1
                    ||
                    ((type == (int)DSSpectrumType.R2FF 
                        || type == (int)DSSpectrumType.R4 
                        || type == (int)DSSpectrumType.HartleyR
                        || type == (int)DSSpectrumType.Accord2)
                        && j == brN))
	            {
	                inp_real = cannel;
	            }
	            else
	            {
	                inp_real = new double[j];
	            }
	        }
	        else
	        {
	            inp_real = new double[j];
	        }

	        IList<double> inp_imag = null;
	        if (inp_real == cannel || type == (int)DSSpectrumType.RealD
	            || type == (int)DSSpectrumType.FFT_F
	            || type == (int)DSSpectrumType.Goertzel
	            || type == (int)DSSpectrumType.HartleyR
	            || type == (int)DSSpectrumType.Accord1 ||
	            type == (int)DSSpectrumType.Accord2)
	        {
	            inp_imag = null;
	        }
	        else
	        {
	            inp_imag = new double[j];
	        }

	        IList<double> out_real = output_real1;
	        if (out_real == null && type != (int)DSSpectrumType.CFFT_D
	            && type != (int)DSSpectrumType.CFFT_F
	            && type != (int)DSSpectrumType.FFT_D
	            && type != (int)DSSpectrumType.Real
	            && type != (int)DSSpectrumType.Accord ||
                (out_real != null && out_real.Count != j)
	            )
	        {
	            out_real = new double[j];
	        }

	        IList<double> out_imag = output_imag1;
	        if (out_real != output_real1)
	        {
	            out_imag = new double[j];
	        }

	        if (inp_real != cannel)
	        {
                double correc = 0;
                if(j != brN && window_type <= 0 && (startN + 1) < cannel.Count && startN >= 0)
                {
                    int fix_dat = 0;
                    for (int i = 0; i < brN; i++)
                    {
                        if (startN + i < 0)
                        {
                            continue;
                        }
                        double dat = cannel[(int)startN + i];
                        if (dat != double.MaxValue && !double.IsNaN(dat) && !double.IsInfinity(dat))
                        {
                            correc += dat;
                            fix_dat++;
                        }

                    }
                    if (fix_dat > 0)
                    {
                        correc = (correc) / (double)fix_dat;
                    }
                    else
                    {
                        correc = 0;
                    }
                }
                for (int i = 0; i < j; i++)
                {
                    if (startN + i > startN + brN - 1)
                    {
                        inp_real[i] = correc;
                    }
                    else if (startN + i < cannel.Count && startN + i >= 0)
                    {
                        double dat_cur = cannel[(int)startN+ i];
                        if (dat_cur == double.MaxValue || double.IsNaN(dat_cur) || double.IsInfinity(dat_cur))
                        {
                            inp_real[i] = correc;
                        }
                        else
                        {
                            inp_real[i] = cannel[(int)startN + i];
                        }
                    }
                    else
                    {
                        inp_real[i] = correc;
                    }
                }
	        }
            try
            {
                if (window_type > 0)
                {
                    MakeSpectrumWindow((int)brN, window_type, 0, inp_real, inp_imag);
                }
                switch (type)
                {
                    case (int)DSSpectrumType.R2FT:
                        DTFFT.FFTr2tb(inp_real, inp_imag, j, out_real, out_imag);
                        break;
                    case (int)DSSpectrumType.R2FF:
                        DTFFT.FFTr2fb(inp_real, inp_imag, j, out_real, out_imag);
                        break;
                    case (int)DSSpectrumType.R4:
                        DTFFT.FFTr4tb(inp_real, inp_imag, j, out_real, out_imag);
                        break;
                    case (int)DSSpectrumType.R4TD:
                        DTFFT.FFTr4td(inp_real, inp_imag, j, out_real, out_imag);
                        break;
                    case (int)DSSpectrumType.R4FD:

                        DTFFT.FFTr4fb(inp_real, inp_imag, j, out_real, out_imag);
                        break;
                    case (int)DSSpectrumType.R4FF:
                        DTFFT.FFTr4fd(inp_real, inp_imag, j, out_real, out_imag);
                        break;
                    case (int)DSSpectrumType.RealD:
                        DTFFT.FFTReal(inp_real, j, out_real, out_imag);
                        break;
                    case (int)DSSpectrumType.FFT_F:
                        DTFFT.FFT_DHT(inp_real, j, out_real);
                        break;
                    case (int)DSSpectrumType.Goertzel:
                        DTFFT.FFTGoertzel(inp_real, j, out_real);
                        break;
                    case (int)DSSpectrumType.CFFT_D:
                        DTFFT.FFTA_ComplexFFT(j, 0, inp_real, inp_imag, 0);
                        if (out_real != null && out_real != inp_real)
                        {
                            for (int i = 0; i < j; i++)
                            {
                                out_real[i] = inp_real[i];
                                out_imag[i] = inp_imag[i];
                            }
                        }
                        else
                        {
                            out_real = inp_real;
                            out_imag = inp_imag;
                        }
                        break;
                    case (int)DSSpectrumType.CFFT_F:
                        DTFFT.FFTA_ComplexFFT(j, 0, inp_real, inp_imag, 1);
                        if (out_real != null && out_real != inp_real)
                        {
                            for (int i = 0; i < j; i++)
                            {
                                out_real[i] = inp_real[i];
                                out_imag[i] = inp_imag[i];
                            }
                        }
                        else
                        {
                            out_real = inp_real;
                            out_imag = inp_imag;
                        }
                        break;
                    case (int)DSSpectrumType.FFT_D:
                        DTFFT.FFT_FFT(j, 0, inp_real, inp_imag);
                        if (out_real != null && out_real != inp_real)
                        {
                            for (int i = 0; i < j; i++)
                            {
                                out_real[i] = inp_real[i];
                                out_imag[i] = inp_imag[i];
                            }
                        }
                        else
                        {
                            out_real = inp_real;
                            out_imag = inp_imag;
                        }
                        break;
                    case (int)DSSpectrumType.HartleyR:
                        DTFFT.FFT_HartleyR(inp_real, j, out_real, out_imag);
                        break;
                    case (int)DSSpectrumType.Real:
                        DTFFT.FFTA_Real(j, 0, inp_real, inp_imag);
                        if (out_real != null && out_real != inp_real)
                        {
                            for (int i = 0; i < j; i++)
                            {
                                out_real[i] = inp_real[i];
                                out_imag[i] = inp_imag[i];
                            }
                        }
                        else
                        {
                            out_real = inp_real;
                            out_imag = inp_imag;
                        }
                        break;
                    case (int)DSSpectrumType.RealI:
                        DTFFT.FFTRealI(inp_real, inp_imag, j, out_real);
                        break;
                    case (int)DSSpectrumType.HartleyI:
                        DTFFT.FFT_HartleyI(inp_real, inp_imag, j, out_real);
                        break;
                    case (int)DSSpectrumType.Accord:
                        DTFFT.Accord_FFT(j, inp_real, inp_imag, 0);
                        if (out_real != null && out_real != inp_real)
                        {
                            for (int i = 0; i < j; i++)
                            {
                                out_real[i] = inp_real[i];
                                out_imag[i] = inp_imag[i];
                            }
                        }
                        else
                        {
                            out_real = inp_real;
                            out_imag = inp_imag;
                        }
                        break;
                    case (int)DSSpectrumType.Accord1:
                        DTFFT.Accord_FFT(j, inp_real, inp_imag, out_real, out_imag, 0);
                        break;
                    case (int)DSSpectrumType.Accord2:
                        DTFFT.Accord_FFT2(j, inp_real, inp_imag, out_real, out_imag, 0);
                        break;

                }
            }
            catch 
            {

            }
            double out_normalise_coeff = 1;
            double output_normalise_coeff2 = 1;
            if (output_normalise == 0)
            {
                output_normalise_coeff2 = 1.0;
            } else if (output_normalise == 1)
            {
                output_normalise_coeff2 = 1.0 / ((double)j * (double)j);
            }
            else if (output_normalise == 2)
            {
                output_normalise_coeff2 = j / ((double)j * (double)j * sample_frequency);
            }else if (output_normalise == 3)
            {
                output_normalise_coeff2 = 1.0;
            }
            else if (output_normalise == 4)
            {
                output_normalise_coeff2 = 1.0 / (j);
            } else if (output_normalise == 5)
            {
                output_normalise_coeff2 = j / (j * sample_frequency);
            } else if (output_normalise == 6)
            {
                output_normalise_coeff2 = 1.0 / (j) * GetMagnitudeCorrectionCoeff(output_normalise, j, sample_frequency);
            }
	        if (output_normalise > 0 && out_normalise_coeff != 1)
	        {
	            for (int i = 0; i < j; i++)
	            {
	                if (out_real != null)
	                {
	                    out_real[i] = out_real[i] * out_normalise_coeff;
	                }
	                if (out_imag != null)
	                {
	                    out_imag[i] = out_imag[i] * out_normalise_coeff;
	                }
                }
	        }

	        if (output_power != null && out_real != null)
	        {
	            for (int i = 0; i < j/2; i++)
	            {
                    if (output_normalise == 3 || output_normalise == 4 || output_normalise == 5 || output_normalise == 6)
                    {
                        output_power[i] = Math.Sqrt(out_real[i] * out_real[i] + out_imag[i] * out_imag[i]) * output_normalise_coeff2;
                    } else
                    {
                        output_power[i] = (out_real[i] * out_real[i] + out_imag[i] * out_imag[i]) * output_normalise_coeff2;
                    }
                }
            }
            if (output_real1 != null && output_real1!=out_real)
	        {
	            for (int i = 0; i < j; i++)
	            {
	                output_real1[i] = out_real[i];
	            }
	        }

	        if (output_imag1 != null && output_imag1!=out_imag)
	        {
	            for (int i = 0; i < j; i++)
	            {
	                output_imag1[i] = out_imag[i];
	            }
	        }

	        return j;
	    }


        /// <summary>
        /// Returns the magnitude correction coefficient for a spectrum of the given size
        /// </summary>
        public static double GetMagnitudeCorrectionCoeff(int output_normalise, int spec_size, double sample_frequency = 1)
        {
            return 1.0 / Math.Sqrt(spec_size);
        }

        public static IList<double> ApplyMagnitudeCorrection(IList<double> spec_data,
            int output_normalise, double sample_frequency = 1)
        {
            if (spec_data == null)
            {
                return null;
            }
            int spec_size = spec_data.Count;
            double corrCoeff = GetMagnitudeCorrectionCoeff(output_normalise, spec_size, sample_frequency);
            for (int i = 0; i < spec_size; i ++)
            {
                spec_data[i] = corrCoeff * spec_data[i];
            }
            return spec_data;
        }

        /// <param name="spec_data">Cannot be modified in place, must be cloned before calling the function to ensure original is not</param>
        public static IList<double> ResampleSpectrum(IList<double> spec_data, int spec_size_new)
        {
            if (spec_data == null)
            {
                return null;
            }
            int spec_size_old = spec_data.Count;
            double binsize = (double)(spec_size_old - 2) / (double)(spec_size_new - 2);
            // Old spectrum data ca not be modified in place since we are still dealing with old values!
            IList<double> output = null;
            if (spec_data is DTChannelData)
            {
                output = new DTChannelData(spec_size_new);
            } else
            {

                output = new double[spec_size_new];
            }
            double val = 0;
            output[0] = spec_data[0];
            output[spec_size_new - 1] = spec_data[spec_size_old - 1];
            for (int i = 0; i < spec_size_new - 2; i++) {
                if (binsize < 1)
                {
                    val = spec_data[1 + (int)(i * binsize)] * binsize;
                    output[1 + i] = val;
                } else
                {
                    val = 0;
                    for (int j = (int)(i * binsize); j < (int)((i + 1) * binsize); j++)
                    {
                        val += spec_data[1 + j];
                    }
                    if (binsize != (int)binsize) // If not an integer
                    {
                        if (1 + (int)((i + 1) * binsize) + 1 < spec_size_old)
                        {
                            val += spec_data[1 + (int)((i + 1) * binsize) + 1] * (binsize - (int)binsize);
                        }
                    }                   
                    output[1 + i] = val;
                }
            }

            return output;
        }

        /// <summary>
        /// Compute the Welch averaged spectrum of ch
        /// </summary>
        /// <param name="type">Type of FFT algorithm (see DSSpectrumType)</param>
        public static IList<double> MakeSpectrumWelch(IList<double> ch, long startN, long brN,
            long stepN, int type, int window_type, int output_normalise)
        {
            if (ch == null)
            {
                return null;
            }
            int j = 0;
            long brN_orig = brN;
            int stepNfft = DTFFT.FFT_SetNumMin((int)stepN, ref j, 2);
            int nsteps = (int)((double)brN_orig / (double)stepNfft);
            if (nsteps != (double)brN_orig / (double)stepNfft)
            {
                if (brN_orig - nsteps * stepNfft > stepNfft / 2)
                {
                    nsteps++;
                }
            }
            DTChannelData[] spectrums = new DTChannelData[nsteps];
            for (int i = 0; i < nsteps; i++)
            {
                long startN_cur = startN + stepNfft * i;
                long brN_cur = stepNfft;
                if (startN_cur + brN_cur > startN + brN_orig)
                {
                    brN_cur = (startN + brN_orig - startN_cur);
                }
                spectrums[i] = new DTChannelData(stepNfft);
                MakeSpectrum(ch, startN_cur, brN_cur, type, window_type, output_normalise, spectrums[i]);
            }
            int num_spec = 0;
            DTChannelData spec = new DTChannelData(stepNfft);
            for (int i = 0; i < nsteps; i++)
            {
                if (spectrums[i] != null)
                {
                    for (int j2 = 0; j2 < stepNfft; j2++)
                    {
                        spec[j2] += spectrums[i][j2];
                    }
                    num_spec++;
                }
            }

            // Compute mean
            if (num_spec > 0)
            {
                for (int j2 = 0; j2 < stepNfft; j2++)
                {
                    spec[j2] = spec[j2] / (double)num_spec;
                }
            } else
            {
                return null;
            }
            return spec;
        }

		/// <summary> 
		///  Создание гистограммы
		/// </summary>
		/// <param name="canel">входные данные</param>
		/// <param name="startN">с каких данных (если =0 и полный размер, то без направления)</param>
		/// <param name="brN">ширина участка</param>
		/// <param name="step">шаг диаппозона</param>
		/// <param name="start">старт диаппозона</param>
		/// <param name="N">количество шагов</param>
		/// <param name="type">пока не используется</param>
		/// <param name="type1">пока не используется</param>
		/// <param name="his">выходные данные</param>
		public static int MakeHistogram(IList<double> canel, long startN, long brN,
			double step, double start, int N,
			int type, int type1, IList<double> his)
		{
			if (canel == null || his == null)
			{
				return 1;
			}
			if (brN > canel.Count)
			{
				brN = canel.Count;
			}
			if (startN < 0)
			{
				startN = 0;
			}
			if (startN + brN > canel.Count)
			{
				startN = canel.Count - brN;
			}
			int i, j = 0;
			for (i = 0; i < N; i++)
			{
				his[i] = 0;
			}
			for (i = (int)startN; i < startN + brN; i++)
			{
				j = (int)((canel[i] - start) / step);
				if (j < N && j >= 0)
				{
					his[j] = his[j] + 1;
				}
			}

	        return N;
		}

		/// <summary>
		/// Рассчет кросс-корреляции двух участков  
		/// </summary>
		/// <param name="canel">входные данные 1</param>
		/// <param name="startN">начало для canel</param>
		/// <param name="canel1">входные данные 2</param>
		/// <param name="startN1">начало для canel1</param>
		/// <param name="brN">глубина для обоих</param>
		/// <param name="type">тип:0-корреляция,1-свертка,2-переставленная корреляция,3-переставленная свертка,4-кросскорреляция</param>
		/// <param name="type1">0-окна оставляют постоянную составляющую, больше =0-окна убирают постоянную составляющую. Для свертки (условно) - добавляет автосвертку</param>
		/// <param name="cor">результат свертки (результат будет равен длине canel1+canel-1), его можно нормализовать на длину BPF, м.б. </param>
		/// <param name="corr1">результат БПФ- вещественная составляющая</param>
		/// <param name="cori1">результат БПФ- мнимая составляющая</param>
		/// <returns>код возврата</returns>
		public static int MakeCorrelate(IList<double> canel,long startN, IList<double> canel1, long startN1
			, long brN, int type, int type1, IList<double> cor
			, IList<double> corr1,
			IList<double> cori1)
		{
			if (canel == null || canel1 == null || canel.Count <= 8 || canel1.Count <= 8 || brN <= 8)
			{
				return 1;
			}
			if (brN > canel.Count)
			{
				brN = canel.Count;
			}
			if (startN < 0)
			{
				startN = 0;
			}
			if (startN + brN > canel.Count)
			{
				startN = canel.Count - brN;
			}

			if (brN > canel1.Count)
			{
				brN = canel1.Count;
			}
			if (startN1 < 0)
			{
				startN1 = 0;
			}
			if (startN1 + brN > canel1.Count)
			{
				startN1 = canel1.Count - brN;
			}
			int N = 2;
			int i;
			int i8 = 0;
			N = DTFFT.FFT_SetNum((int)brN, ref i8, 2);
			double[] inp_real = new double[N];
			if (inp_real == null)
			{
				return 1;
			}
			double[] inp_imag = new double[N];
			if (inp_imag == null)
			{
				return 1;
			}
			double[] inp_real1 = new double[N];
			if (inp_real1 == null)
			{
				return 1;
			}
			double[] inp_imag1 = new double[N];
			if (inp_imag1 == null)
			{
				return 1;
			}
			double[] out_real = new double[N];
			if (out_real == null)
			{
				return 1;
			}
			double[] out_imag = new double[N];
			if (out_imag == null)
			{
				return 1;
			}


			i8 = (int)startN;
			double pred_v = 0;
			if (i8 < canel.Count && i8 >= 0)
				pred_v = canel[i8];
			for (i = 0; i < N; i++)
			{
				if (i8 > startN + brN - 1)
				{
					if (type1 >= 0)
					{
						inp_real[i] = 0;
					}
					else
					{
						inp_real[i] = pred_v;
					}
				}
				else
				{
					inp_real[i] = pred_v;
					if (i8 < canel.Count && i8 >= 0)
						inp_real[i] = canel[i8];
					pred_v = (pred_v * (N - 1) + inp_real[i]) / N;
				}
				inp_imag[i] = 0;
				i8++;
			}
			i8 = (int)startN1;
			pred_v = 0;
			if (i8 < canel1.Count && i8 >= 0)
				pred_v = canel1[i8];
			for (i = 0; i < N; i++)
			{
				if (i8 > startN1 + brN - 1)
				{
					if (type1 >= 0)
					{
						inp_real1[i] = 0;
					}
					else
					{
						inp_real1[i] = pred_v;
					}
				}
				else
				{
					inp_real1[i] = pred_v;
					if (i8 < canel1.Count && i8 >= 0)
						inp_real1[i] = canel1[i8];
					pred_v = (pred_v * (N - 1) + inp_real1[i]) / N;
				}
				inp_imag1[i] = 0;
				i8++;
			}

			switch (type)
			{
				case 0:
					DTFFT.FFT_Correlation(N, 0, inp_real, inp_imag, inp_real1, inp_imag1,
						out_real, out_imag, 0);
					break;
				case 1:
					DTFFT.FFT_Convolution(N, 0, inp_real, inp_imag, inp_real1, inp_imag1,
						out_real, out_imag, 0);
					break;
				case 2:
					DTFFT.FFT_Correlation(N, 0, inp_real, inp_imag, inp_real1, inp_imag1,
						out_real, out_imag, 1);
					break;
				case 3:
					DTFFT.FFT_Convolution(N, 0, inp_real, inp_imag, inp_real1, inp_imag1,
						out_real, out_imag, 1);
					break;
				case 4:
					DTFFT.FFTA_ComplexCorrelation(N, 0, inp_real, inp_imag, inp_real1, inp_imag1);
					for (i = 0; i < N; i++)
					{
						out_real[i] = inp_real[i];
						out_imag[i] = inp_imag[i];
					}
					break;
				case 5:
					DTFFT.FFTA_ComplexConvolution(N, inp_real, inp_imag, inp_real1, inp_imag1);
					for (i = 0; i < N; i++)
					{
						out_real[i] = inp_real[i];
						out_imag[i] = inp_imag[i];
					}
					break;
				case 6:
					DTFFT.FFTA_RealCorrelation(N, 0,
						inp_real, out_imag, inp_real1);
					for (i = 0; i < N; i++)
					{
						out_real[i] = inp_real[i];
					}
					break;
				case 7:
					DTFFT.FFTA_RealConvolution(N,
						inp_real, out_imag, inp_real1);
					for (i = 0; i < N; i++)
					{
						out_real[i] = inp_real[i];
					}
					break;
			}


			for (i = 0; i < N; i++)
			{
				out_real[i] = out_real[i] / N;
				out_imag[i] = out_imag[i] / N;
			}
			if (cor != null)
			{
				int j = 1, j1 = 1;
				for (i = 0; i < N; i++)
				{
					double val;
					val = Math.Sqrt(out_real[i] * out_real[i] + out_imag[i] * out_imag[i]) * j * j1;
					cor[i] = val;
				}
			}

			if (corr1 != null)
			{
				for (i = 0; i < N; i++)
				{
					corr1[i] = out_real[i];
				}
			}
			if (cori1 != null)
			{
				for (i = 0; i < N; i++)
				{
					cori1[i] = out_imag[i];
				}
			}

			return N;
		}

		/// <summary>
		/// Рассчет кросс-корреляции двух участков  
		/// </summary>
		/// <param name="canel">входные данные 1</param>
		/// <param name="startN">начало для canel</param>
		/// <param name="canel1">входные данные 2</param>
		/// <param name="startN1">начало для canel1</param>
		/// <param name="brN">глубина для обоих</param>
		/// <param name="type">тип:0-корреляция ускояренная,1-свертка,2-переставленная корреляция,3-переставленная свертка,4-кросскорреляция</param>
		/// <param name="type1">0-окна оставляют постоянную составляющую, больше =0-окна убирают постоянную составляющую. Для свертки (условно) - добавляет автосвертку</param>
		/// <param name="cor">результат свертки (результат будет равен длине canel1+canel-1), его можно нормализовать на длину BPF, м.б. </param>
		/// <param name="corr1">результат БПФ- вещественная составляющая</param>
		/// <param name="cori1">результат БПФ- мнимая составляющая</param>
		/// <param name="corN">длина результата</param>
		/// <returns>код возврата</returns>
		public static int MakeCrossCorrelate(IList<double> canel, long startN, IList<double> canel1, long startN1
			, long brN, int type, int type1, IList<double> cor
			, IList<double> corr1,
			IList<double> cori1, int corN)
		{
			if (canel == null || canel1 == null || canel.Count <= 8 || canel1.Count <= 8 || brN <= 8)
			{
				return 1;
			}
			if (brN > canel.Count)
			{
				brN = canel.Count;
			}
			if (startN < 0)
			{
				startN = 0;
			}
			if (startN + brN > canel.Count)
			{
				startN = canel.Count - brN;
			}

			if (brN > canel1.Count)
			{
				brN = canel1.Count;
			}
			if (startN1 < 0)
			{
				startN1 = 0;
			}
			if (startN1 + brN > canel1.Count)
			{
				startN1 = canel1.Count - brN;
			}
			int N = 2;
			int i;
			int i8 = 0;
			N = corN;
			double[] inp_real = new double[brN];
			if (inp_real == null)
			{
				return 1;
			}
			double[] inp_imag = new double[brN];
			if (inp_imag == null)
			{
				return 1;
			}
			double[] inp_real1 = new double[brN];
			if (inp_real1 == null)
			{
				return 1;
			}
			double[] inp_imag1 = new double[brN];
			if (inp_imag1 == null)
			{
				return 1;
			}
			double[] out_real = new double[N];
			if (out_real == null)
			{
				return 1;
			}
			double[] out_imag = new double[N];
			if (out_imag == null)
			{
				return 1;
			}


			i8 = (int)startN;
			double pred_v = 0;
			if (i8 < canel.Count && i8 >= 0)
				pred_v = canel[i8];
			for (i = 0; i < brN; i++)
			{
				if (i8 > startN + brN - 1)
				{
					if (type1 >= 0)
					{
						inp_real[i] = 0;
					}
					else
					{
						inp_real[i] = pred_v;
					}
				}
				else
				{
					inp_real[i] = pred_v;
					if (i8 < canel.Count && i8 >= 0)
						inp_real[i] = canel[i8];
					pred_v = (pred_v * (N - 1) + inp_real[i]) / N;
				}
				inp_imag[i] = 0;
				i8++;
			}
			i8 = (int)startN1;
			pred_v = 0;
			if (i8 < canel1.Count && i8 >= 0)
				pred_v = canel1[i8];
			for (i = 0; i < brN; i++)
			{
				if (i8 > startN1 + brN - 1)
				{
					if (type1 >= 0)
					{
						inp_real1[i] = 0;
					}
					else
					{
						inp_real1[i] = pred_v;
					}
				}
				else
				{
					inp_real1[i] = pred_v;
					if (i8 < canel1.Count && i8 >= 0)
						inp_real1[i] = canel1[i8];
					pred_v = (pred_v * (N - 1) + inp_real1[i]) / N;
				}
				inp_imag1[i] = 0;
				i8++;
			}
			for (i = 0; i < N; i++)
			{
				out_real[i] = 0;
				out_imag[i] = 0;
			}
			if (type == 0)
			{
				DTFFT.CrossCorrelation((int)brN, 0,
					inp_real, inp_imag, inp_real1, inp_imag1, out_real, out_imag, N / 2, type1);
			}

			if (cor != null)
			{
				int j = 1, j1 = 1;
				for (i = 0; i < N; i++)
				{
					double val;
					if (out_real[i] < 0)
					{
						j = -1;
					}
					else
					{
						j = 1;
					}
					if (out_imag[i] < 0)
					{
						j1 = -1;
					}
					else
					{
						j1 = 1;
					}
					val = Math.Sqrt(out_real[i] * out_real[i] + out_imag[i] * out_imag[i]) * j * j1;
					cor[i] = val;
				}
			}

			if (corr1 != null)
			{
				for (i = 0; i < N; i++)
				{
					corr1[i] = out_real[i];
				}
			}
			if (cori1 != null)
			{
				for (i = 0; i < N; i++)
				{
					cori1[i] = out_imag[i];
				}
			}

			return N;
		}

        /// <summary> 
        /// Минимум и максимум участка в сигнале
        /// </summary>
        /// <param name="data">входные данные</param>
        /// <param name="databit">0 - нормализованные, 1 - Crete/Star, 2 -  SemaCode, 3 - Power2</param>
        /// <param name="N">сколько отсчетов</param>
        /// <param name="dataversion">0 - int, 1 - double (Tsunami,SemaCode v8-10...))</param>
        /// <param name="min">минимум</param>
        /// <param name="max">максимум</param>
        /// <param name="mean">среднее</param>
        /// <param name="o">устанавливать end-start=0</param>
        /// <param name="o1">устанавливать end-start=0</param>
        /// <returns>int OK = 1, ERROR = 0</returns>
        public static int GetMinMax(IList<double> data, int databit, int N, int dataversion, ref double min, ref double max, ref double mean, int o, int o1)
        {
            double mean1 = 0; //накапливаемая сумма

            double data_value;

            double max_data1 = -2.68435455e+8;
            double min_data1 = 2.68435455e+8;

            for (int i1 = o; i1 < N - o1; i1++)
            {
                data_value = data[(int)i1];

                if (min_data1 > data_value)
                {
                    min_data1 = data_value;
                }
                if (max_data1 < data_value)
                    max_data1 = data_value;

                mean1 = mean1 + data_value;
            }
            mean = mean1 / (N - o1 - o);
            min = min_data1;
            max = max_data1;

            return 1;
        }
        
        #region RR
        /// <summary>
        /// Авторасчет RR по пикам кардиосигнала
        /// </summary>
        /// <param name="ch">ECG</param>
        /// <param name="chBit">RR пики</param>
        /// <param name="rrs">Подношка для определения RR</param>
        public static void AutoDetectRRfromSignal(DTChannel ch, DTChannel chBit,
            DTQRSSettings rrs, long from = 0, long to = 0, int chBitsOffset = 0)
        {
            if (ch == null)
            {
                return;
            }
            if (chBit == null)
            {
                return;
            }
            if (rrs == null)
            {
                rrs = new DTQRSSettings();
                rrs.Init(1, 1, 0);
            }
            rrs.InitChannel(ch);
            rrs.rrup = 0;
            rrs.rrdown = 0;
            rrs.mean = 128;
            rrs.dif_mean = 20;
            rrs.min_dif_mean = 0;
            rrs.k = 0;
            rrs.k1 = 0;
            if (ch.Size > 2)
            {
                rrs.mean = (ch[0] + ch[1]) / 2;
                rrs.dif_mean = Math.Abs(ch[0] + ch[1]);
            }
            if (to == 0)
            {
                to = (int)ch.Size;
            }

            if (chBitsOffset < 0)
            {
                from = -chBitsOffset;
            }
            if (to - from > chBit.Size)
            {
                to = from + (int)chBit.Size;
            }
            double val;

            double frq = ch.frequency * 5;
            {
                {
                    for (int j = (int)from; j < to; j++)
                    {
                        val = ch[(int)j];
                        if (ch.IsInvalidValue(val))
                        {
                            continue;
                        }

                        if ((ch.ch_cattype == DTChCatType.PL ||
                            ch.ch_cattype == DTChCatType.DopplerWave) &&  val == 0)
                        {
                            continue;
                        }

                        double val1;

                        if ((ch.ch_cattype == DTChCatType.PL ||
                            ch.ch_cattype == DTChCatType.DopplerWave))
                        {
                            int j1 = 0;
                            for (int j8 = 0; j8 < 20; j8++)
                            {
                                if ((j - j8 + 10) >= from && (j - j8 + 10) < to)
                                {
                                    val1 = ch[j - j8 + 10];
                                    if (ch.IsInvalidValue(val1) || val1 == 0)
                                    {
                                        j1++;
                                        break;
                                    }
                                }
                            }
                            if (j1 > 0) continue;

                        }

                        {
                            if (
                                ch.IsInvalidValue(rrs.mean) || (
                                (ch.ch_cattype == DTChCatType.PL ||
                                ch.ch_cattype == DTChCatType.DopplerWave)
                                && rrs.mean == 0)
                                )
                            {
                                rrs.mean = val;
                            }

                            val1 = val - rrs.mean;
                            if (rrs.dif_mean == 0)
                            {
                                rrs.dif_mean = Math.Abs(val1);
                            }
                            if (Math.Abs(val1) > rrs.dif_mean * 100)
                            {
                                rrs.dif_mean = ((frq * 80 - 1) * rrs.dif_mean + Math.Abs(val1 / 2)) / (frq * 80);
                                rrs.mean = ((frq * 80 - 1) * rrs.mean + rrs.mean + val1 / 2) / (frq * 80);
                            }
                            else if (Math.Abs(val1) > rrs.dif_mean * 40)
                            {
                                rrs.dif_mean = ((frq * 10 - 1) * rrs.dif_mean + Math.Abs(val1 / 2)) / (frq * 10);
                                rrs.mean = ((frq * 10 - 1) * rrs.mean + rrs.mean + val1 / 2) / (frq * 10);
                            }
                            else
                            {
                                rrs.mean = ((frq - 1) * rrs.mean + val) / frq;
                                rrs.dif_mean = ((frq - 1) * rrs.dif_mean + Math.Abs(val1)) / frq;

                                if (rrs.rrdown > 20 || rrs.rrup > 20)
                                {
                                    rrs.rrdown = rrs.rrdown / 5;
                                    rrs.rrup = rrs.rrup / 5;
                                }

                                if (rrs.min_dif_mean > rrs.dif_mean * 10)
                                {
                                    rrs.min_dif_mean = rrs.dif_mean * 10;
                                }

                                if (rrs.min_dif_mean < rrs.dif_mean * 1.3)
                                {
                                    rrs.min_dif_mean = rrs.dif_mean * 1.3;
                                }
                            }

                        }


                    }
                }
            }

            AutoDetectRRfromSignal1(ch, chBit, rrs, from, to, chBitsOffset);
      
        }



        /// <summary>
        /// Авторасчет RR по пикам кардиосигнала
        /// </summary>
        /// <param name="ch">ECG</param>
        /// <param name="chBit">RR пики</param>
        /// <param name="rrs">Подношка для определения RR</param>
        public static void AutoDetectRRfromSignal1(DTChannel ch, DTChannel chBit,
            DTQRSSettings rrs, long from, long to, int chBitsOffset = 0)
        {
            double k = 1;
            double l = 1;
            double l2 = 1;
            double l3 = 1;
            double frq = 1;
            double frqk = 12;
            double d_value = 0;
            if (ch.ch_cattype == DTChCatType.ECG)
            {
                frq = ch.frequency * 1.4;
                k = 1.0 / 1.7;
                l = 1.0 / 2.4;
                l2 = 1.0 / 1.5;
                l3 = 0.6;
                if (ch.frequency < 200)
                {
                    l3 = 0.45;
                }
            }
            else
            {
                frq = ch.frequency * 4.0;
                k = 1.0 / 0.15;
                l = 1.0 / 0.4;
                l3 = 0.2;
                if (ch.ch_cattype == DTChCatType.PL)
                {
                    if (ch.ch_type1 == 4 || ch.ch_type1 == 5
                        || ch.ch_type1 == 6 || ch.ch_type1 == 7)
                    {
                        l3 = 0.1;
                    }
                }
            }
            if (rrs.mean == 0 && (to - from) > 5)
            {
                rrs.mean = (ch[(int)from] + ch[(int)from + 1] + ch[(int)from + 2] + ch[(int)from + 3]) / 4;
            }

            int j;

            double val, val1, val2;
            double val11, val22;

            double next_val, next_val1, next_val11;
            int next_vali, next_vali1;

            int d_sig = 0;
            int o_m;
            int hb = 10;
            int glpb = rrs.ch_qrs_glpb;

            if (rrs.cert_mode > 0 && ch.ch_cattype == DTChCatType.ECG)
            {
                glpb = (int)((rrs.qrs_max * rrs.ch_x_rstep / 2));
            }

            if (from < 0)
            {
                from = 0;
            }

            for (j = (int)from; j < to - 4; j++)
            {

                val = ch[j];
                val1 = ch[j + 1];
                val2 = ch[j + 2];
                if (ch.IsInvalidValue(val1))
                {
                    chBit[(int)(chBitsOffset + j + 1)] = (double)BitChecks.SampleBeyondMax;
                }
                if (ch.IsInvalidValue(val)
                    || ch.IsInvalidValue(val1)
                    || ch.IsInvalidValue(val2))
                {
                    hb = 0;
                    continue;
                }

                if ((ch.ch_cattype == DTChCatType.PL ||
                    ch.ch_cattype == DTChCatType.DopplerWave))
                {
                    if (val == 0)
                    {
                        hb = 0;
                        continue;
                    }
                }

                hb++;
                if (hb >= 10)
                {
                    d_value = val1 - rrs.mean;
                    if (rrs.dif_mean == 0)
                    {
                        rrs.dif_mean = Math.Abs(d_value);
                    }

                    if (Math.Abs(d_value) > rrs.dif_mean * 100)
                    {
                        rrs.dif_mean = ((frq * 80 - 1) * rrs.dif_mean + Math.Abs(d_value / 2)) / (frq * 80);
                        rrs.mean = ((frq * 80 - 1) * rrs.mean + rrs.mean + d_value / 2) / (frq * 80);
                    }
                    else if (Math.Abs(d_value) > rrs.dif_mean * 40)
                    {
                        rrs.dif_mean = ((frq * 10 - 1) * rrs.dif_mean + Math.Abs(d_value / 2)) / (frq * 10);
                        rrs.mean = ((frq * 10 - 1) * rrs.mean + rrs.mean + d_value / 2) / (frq * 10);
                    }
                    else
                    {
                        rrs.mean = ((frq - 1) * rrs.mean + val1) / frq;
                        rrs.dif_mean = ((frq - 1) * rrs.dif_mean + Math.Abs(d_value)) / frq;

                        if (rrs.rrdown > 20 || rrs.rrup > 20)
                        {
                            rrs.rrdown = rrs.rrdown / 5;
                            rrs.rrup = rrs.rrup / 5;
                        }

                        if (rrs.min_dif_mean > rrs.dif_mean * 10)
                        {
                            rrs.min_dif_mean = rrs.dif_mean * 10;
                        }

                        if (rrs.min_dif_mean < rrs.dif_mean * 1.3)
                        {
                            rrs.min_dif_mean = rrs.dif_mean * 1.3;
                        }

                        d_sig = 1;
                        if (rrs.wave_polarity == 1 || rrs.wave_polarity == 2)
                        {
                            if (val1 >= val && val1 > val2
                            && Math.Abs(d_value) * k > rrs.dif_mean
                            && d_value > rrs.ch_rr_minamp
                            )
                            {
                                d_sig = 0;
                                next_val = next_val1 = val1;
                                next_vali = next_vali1 = 0;
                                if (rrs.cert_mode > 0 && ch.ch_cattype == DTChCatType.ECG)
                                {
                                    for (o_m = j + 1 - glpb; o_m < j + 1 + glpb; o_m++)
                                    {
                                        if (o_m < 0)
                                        {
                                            continue;
                                        }
                                        if (o_m >= to - 2)
                                        {
                                            break;
                                        }
                                        val11 = (ch[o_m]);
                                        next_val11 = (ch[o_m + 1]);
                                        val22 = (ch[o_m + 2]);

                                        if ((o_m) >= j + 1 - rrs.ch_qrs_glpb && (o_m) < j + 1 + rrs.ch_qrs_glpb)
                                        {
                                            if (next_val11 > val1)
                                            {
                                                d_sig = 2;
                                                break;
                                            }
                                            if ((o_m) <= j + 1)
                                            {
                                                if (next_val11 < next_val)
                                                {
                                                    next_val = next_val11;
                                                }
                                            }
                                            else if (next_val11 < next_val1)
                                            {
                                                next_val1 = next_val11;
                                            }
                                        }

                                        if ((o_m) <= j + 1)
                                        {
                                            if (val11 > next_val11)
                                            {
                                                next_vali = (o_m);
                                            }
                                        }
                                        else
                                        {
                                            if (val22 > next_val11 && next_vali1 == 0)
                                            {
                                                next_vali1 = (o_m);
                                            }
                                        }

                                    }

                                    if (ch.ch_cattype == DTChCatType.ECG &&
                                        d_sig == 0
                                        && next_vali != 0
                                        && next_vali1 != 0)
                                    {
                                        if (rrs.qrs_min > 0)
                                        {
                                            if ((next_vali1 - next_vali) < (rrs.qrs_min * rrs.ch_x_rstep / 2))
                                            {
                                                d_sig = 4;
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    for (o_m = j + 1 - rrs.ch_qrs_glpb;
                                        o_m < j + 1 + rrs.ch_qrs_glpb; o_m++)
                                    {
                                        if (o_m < 0)
                                        {
                                            continue;
                                        }
                                        if (o_m >= to - 2)
                                        {
                                            break;
                                        }
                                        next_val11 = (ch[o_m + 1]);
                                        if (next_val11 > val1)
                                        {
                                            d_sig = 5;
                                            break;
                                        }
                                        if ((o_m) <= j + 1)
                                        {
                                            if (next_val11 < next_val)
                                            {
                                                next_val = next_val11;
                                            }
                                        }
                                        else
                                        {
                                            if (next_val11 < next_val1)
                                            {
                                                next_val1 = next_val11;
                                            }
                                        }
                                    }
                                }

                                if (!(Math.Abs(next_val - val1) * l > rrs.dif_mean
                                    && Math.Abs(next_val - val1) > rrs.min_dif_mean * l3))
                                {
                                    d_sig = 6;
                                }

                                if (!(Math.Abs(next_val1 - val1) * l > rrs.dif_mean
                                    && Math.Abs(next_val1 - val1) > rrs.min_dif_mean * l3))
                                {
                                    d_sig = 7;
                                }

                                {
                                    if (Math.Abs(next_val - val1) * l > rrs.dif_mean
                                    && Math.Abs(next_val1 - val1) * l > rrs.dif_mean)
                                    {
                                        if (Math.Abs(next_val - val1) < Math.Abs(next_val1 - val1))
                                        {
                                            rrs.min_dif_mean = (frqk - 1) * rrs.min_dif_mean + Math.Abs(next_val - val1);
                                            rrs.min_dif_mean = (rrs.min_dif_mean / frqk);
                                        }
                                        else
                                        {
                                            rrs.min_dif_mean = (frqk - 1) * rrs.min_dif_mean + Math.Abs(next_val1 - val1);
                                            rrs.min_dif_mean = (rrs.min_dif_mean / frqk);
                                        }

                                    }
                                }

                                if (d_sig == 0)
                                {
                                    rrs.rrup++;
                                    if (rrs.rrup * 1.05 >= rrs.rrdown && j > rrs.k)
                                    {

                                        if (rrs.rr_ppg_detection_mode == 4 && ch.ch_cattype == DTChCatType.PL)
                                        {
                                            int poi = j;
                                            int poi_max = -1;
                                            double val3_pred = ch[j];

                                            for (o_m = 0; o_m < rrs.ch_qrs_glpb * 1.2; o_m++)
                                            {
                                                if (j - o_m - 5 < 0)
                                                {
                                                    break;
                                                }

                                                double val3 = ch[j - o_m];
                                                if (val3 < val3_pred)
                                                {
                                                    val3_pred = val3;
                                                    poi = j - o_m;
                                                }

                                                if (val3_pred < rrs.mean
                                                    && val3_pred < ch[j - o_m]
                                                    && val3_pred < ch[j - o_m - 1]
                                                    && val3_pred < ch[j - o_m - 2]
                                                    && val3_pred < ch[j - o_m - 3]
                                                    && val3_pred < ch[j - o_m - 4])
                                                {
                                                    // мин нашли
                                                    poi_max = poi;
                                                    break;
                                                }
                                            }
                                            if (poi_max > 0)
                                            {
                                                chBit[poi_max] = (double)BitChecks.BeatMax;
                                            }
                                        }
                                        else
                                        {
                                            if (rrs.cert_mode > 0)
                                            {
                                                if (rrs.last_rr <= 0 || (j + 1 - rrs.last_rr) > 270.0 * rrs.ch_x_rstep)
                                                {
                                                    chBit[(int)(chBitsOffset + j + 1)] = (double)BitChecks.BeatMax;
                                                }
                                            }
                                            else
                                            {
                                                chBit[(int)(chBitsOffset + j + 1)] = (double)BitChecks.BeatMax;
                                            }
                                        }
                                        rrs.k = j + rrs.ch_rr_next;
                                        rrs.k1 = j + rrs.ch_rr_next_skip_to;
                                        rrs.last_rr = j + 1;
                                        if (rrs.EnableVentricularWideR && rrs.last_rr1 > 0 && rrs.last_rr - rrs.last_rr1 < rrs.ch_rr_next * 1.5)
                                        {
                                            if (chBitsOffset + rrs.last_rr1 >= 0)
                                            {
                                                if (chBit[chBitsOffset + rrs.last_rr1] == (double)BitChecks.Ventricular)
                                                {
                                                    chBit[chBitsOffset + rrs.last_rr1] = (double)BitChecks.Normal;
                                                }
                                            }
                                        }
                                    }
                                } else
                                {
                                    if (rrs.EnableVentricularWideR && ch.ch_cattype == DTChCatType.ECG 
                                        && rrs.rrup * 1.05 >= rrs.rrdown && j > rrs.k
                                        && (d_value > rrs.ch_rr_minamp2 ))
                                    {
                                        d_sig = 0;
                                        next_val = next_val1 = val1;

                                        int j1_max = (j + 1 + rrs.ch_qrs_glpb * 2);

                                        for (o_m = j + 1 - rrs.ch_qrs_glpb * 2; 
                                            o_m < j1_max; o_m++)
                                        {
                                            if (o_m < 0)
                                            {
                                                continue;
                                            }
                                            if (o_m >= to - 2)
                                            {
                                                break;
                                            }
                                            next_val11 = (ch[o_m + 1]);
                                            if (next_val11 > val1)
                                            {
                                                d_sig = 15;
                                                break;
                                            }
                                            if ((o_m) <= j + 1)
                                            {
                                                if (next_val11 < next_val)
                                                {
                                                    next_val = next_val11;
                                                }
                                            }
                                            else
                                            {
                                                if (next_val11 < next_val1)
                                                {
                                                    next_val1 = next_val11;
                                                }
                                            }
                                        }

                                        if (!(Math.Abs(next_val - val1) * l2 > rrs.dif_mean
                                            && Math.Abs(next_val - val1) > rrs.min_dif_mean * l3))
                                        {
                                            d_sig = 16;
                                        }

                                        if (!(Math.Abs(next_val1 - val1) * l2 > rrs.dif_mean
                                            && Math.Abs(next_val1 - val1) > rrs.min_dif_mean * l3))
                                        {
                                            d_sig = 17;
                                        }

                                        if (d_sig == 0)
                                        {
                                            chBit[(int)(chBitsOffset + j + 1)] = (double)BitChecks.Ventricular;
                                            rrs.last_rr1 = j + 1;

                                        }


                                    }  
                                }

                            }

                        }
                        if (rrs.wave_polarity == 1 || rrs.wave_polarity == 3)
                        {
                            if (val1 <= val && val1 < val2
                            && Math.Abs(d_value) * k > rrs.dif_mean
                            && d_value < -rrs.ch_rr_minamp)
                            {
                                d_sig = 0;
                                next_val = next_val1 = val1;
                                next_vali = next_vali1 = 0;
                                if (rrs.cert_mode > 0)
                                {
                                    for (o_m = j + 1 - glpb; o_m < j + 1 + glpb; o_m++)
                                    {
                                        if (o_m < 0)
                                        {
                                            continue;
                                        }
                                        if (o_m >= to - 2)
                                        {
                                            break;
                                        }
                                        val11 = (ch[o_m]);
                                        next_val11 = (ch[o_m + 1]);
                                        val22 = (ch[o_m + 2]);

                                        if ((o_m) >= j + 1 - rrs.ch_qrs_glpb && (o_m) < j + 1 + rrs.ch_qrs_glpb)
                                        {
                                            if (next_val11 < val1)
                                            {
                                                d_sig = 2;
                                                break;
                                            }
                                            if ((o_m) <= j + 1)
                                            {
                                                if (next_val11 > next_val)
                                                {
                                                    next_val = next_val11;
                                                }
                                            }
                                            else if (next_val11 > next_val1)
                                            {
                                                next_val1 = next_val11;
                                            }
                                        }

                                        if ((o_m) <= j + 1)
                                        {
                                            if (val11 < next_val11)
                                            {
                                                next_vali = (o_m);
                                            }
                                        }
                                        else
                                        {
                                            if (val22 < next_val11 && next_vali1 == 0)
                                            {
                                                next_vali1 = (o_m);
                                            }
                                        }

                                    }

                                    if (ch.ch_cattype == DTChCatType.ECG &&
                                        d_sig == 0
                                        && next_vali != 0
                                        && next_vali1 != 0)
                                    {
                                        if (rrs.qrs_min > 0)
                                        {
                                            if ((next_vali1 - next_vali) < (rrs.qrs_min * rrs.ch_x_rstep / 2))
                                            {
                                                d_sig = 4;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    for (o_m = j + 1 - rrs.ch_qrs_glpb;
                                        o_m < j + 1 + rrs.ch_qrs_glpb; o_m++)
                                    {
                                        if (o_m < 0)
                                        {
                                            continue;
                                        }
                                        if (o_m >= to - 2)
                                        {
                                            break;
                                        }
                                        next_val11 = (ch[o_m + 1]);
                                        if (next_val11 < val1)
                                        {
                                            d_sig = 5;
                                            break;
                                        }
                                        if ((o_m) <= j + 1)
                                        {
                                            if (next_val11 > next_val)
                                            {
                                                next_val = next_val11;
                                            }
                                        }
                                        else
                                        {
                                            if (next_val11 > next_val1)
                                            {
                                                next_val1 = next_val11;
                                            }
                                        }
                                    }
                                }

                                if (!(Math.Abs(next_val - val1) * l > rrs.dif_mean && Math.Abs(next_val - val1) > rrs.min_dif_mean * l3))
                                {
                                    d_sig = 6;
                                }

                                if (!(Math.Abs(next_val1 - val1) * l > rrs.dif_mean && Math.Abs(next_val1 - val1) > rrs.min_dif_mean * l3))
                                {
                                    d_sig = 7;
                                }

                                {
                                    if (Math.Abs(next_val - val1) * l > rrs.dif_mean
                                    && Math.Abs(next_val1 - val1) * l > rrs.dif_mean)
                                    {
                                        if (Math.Abs(next_val - val1) < Math.Abs(next_val1 - val1))
                                        {
                                            rrs.min_dif_mean = (frqk - 1) * rrs.min_dif_mean + Math.Abs(next_val - val1);
                                            rrs.min_dif_mean = (rrs.min_dif_mean / frqk);
                                        }
                                        else
                                        {
                                            rrs.min_dif_mean = (frqk - 1) * rrs.min_dif_mean + Math.Abs(next_val1 - val1);
                                            rrs.min_dif_mean = (rrs.min_dif_mean / frqk);
                                        }
                                    }
                                }

                                if (d_sig == 0)
                                {
                                    rrs.rrdown++;
                                    if (rrs.rrup * 1.05 <= rrs.rrdown && j > rrs.k)
                                    {

                                        if (rrs.cert_mode > 0)
                                        {
                                            if (rrs.last_rr <= 0 || (j + 1 - rrs.last_rr) > 270.0 * rrs.ch_x_rstep)
                                            {
                                                chBit[(int)(chBitsOffset + j + 1)] = (double)BitChecks.BeatMax;
                                            }
                                        }
                                        else
                                        {
                                            chBit[(int)(chBitsOffset + j + 1)] = (double)BitChecks.BeatMax;
                                        }

                                        rrs.k = j + rrs.ch_rr_next;
                                        rrs.k1 = j + rrs.ch_rr_next_skip_to;
                                        rrs.last_rr = j + 1;
                                        if (rrs.EnableVentricularWideR && rrs.last_rr1 > 0 && rrs.last_rr - rrs.last_rr1 < rrs.ch_rr_next * 1.5)
                                        {
                                            if (chBitsOffset + rrs.last_rr1 >= 0)
                                            {
                                                if (chBit[chBitsOffset + rrs.last_rr1] == (double)BitChecks.Ventricular)
                                                {
                                                    chBit[chBitsOffset + rrs.last_rr1] = (double)BitChecks.Normal;
                                                }
                                            }
                                        }
                                    }
                                } else
                                {
                                    if (rrs.EnableVentricularWideR && ch.ch_cattype == DTChCatType.ECG
                                        && rrs.rrup * 1.05 <= rrs.rrdown && j > rrs.k
                                        && (d_value < -rrs.ch_rr_minamp2))
                                    {
                                        d_sig = 0;
                                        next_val = next_val1 = val1;

                                        int j1_max = (j + 1 + rrs.ch_qrs_glpb * 2);

                                        for (o_m = j + 1 - rrs.ch_qrs_glpb * 2;
                                            o_m < j1_max; o_m++)
                                        {
                                            if (o_m < 0)
                                            {
                                                continue;
                                            }
                                            if (o_m >= to - 2)
                                            {
                                                break;
                                            }
                                            next_val11 = (ch[o_m + 1]);
                                            if (next_val11 < val1)
                                            {
                                                d_sig = 15;
                                                break;
                                            }
                                            if ((o_m) <= j + 1)
                                            {
                                                if (next_val11 > next_val)
                                                {
                                                    next_val = next_val11;
                                                }
                                            }
                                            else
                                            {
                                                if (next_val11 > next_val1)
                                                {
                                                    next_val1 = next_val11;
                                                }
                                            }
                                        }

                                        if (!(Math.Abs(next_val - val1) * l2 > rrs.dif_mean && Math.Abs(next_val - val1) > rrs.min_dif_mean * l3))
                                        {
                                            d_sig = 16;
                                        }

                                        if (!(Math.Abs(next_val1 - val1) * l2 > rrs.dif_mean && Math.Abs(next_val1 - val1) > rrs.min_dif_mean * l3))
                                        {
                                            d_sig = 17;
                                        }

                                        if (d_sig == 0)
                                        {
                                            chBit[(int)(chBitsOffset + j + 1)] = (double)BitChecks.Ventricular;
                                            rrs.last_rr1 = j + 1;

                                        }


                                    }
                                }

                            }
                        }

                     }
                }
            }

        }
        #endregion

		/// <summary> 
		/// Автодетект Резпирации 
		/// </summary>
		/// <param name="chECG">s/n канал - Kardio ECG</param>
		/// <param name="chResp">канал R напряжения ПЛГБ</param>	
		/// <param name="chBreath">тоже R, но наоборот</param>
		/// <param name="from">начало отсчетов</param>
		/// <param name="to">конец отсчетов</param>
		/// <param name="chBits">RR пики (если null - рассчитываются)</param>
        /// <returns>Частота дыхания в Гц</returns>
        public static double AutoDetectRMFromECG(DTChannel chECG, DTChannel chBits,
            DTChannel chResp, DTChannel chBreath, long from, long to)
        {
            if (from < 0) from = 0;
            if (to < 0) to = chECG.Size - from;
            if (chECG == null)
            {
                return -1;
            }

            var ch1 = chResp;
            if (ch1 == null) ch1 = new DTChannel(chECG.Size);
            ch1.ch_cattype = DTChCatType.RespirationFlow;
            ch1.ch_type1 = 19;
            ch1.DataType = chECG.DataType;
            ch1.frequency = 4;
            ch1.status = chECG.status;
            ch1.XStart = chECG.XStart;
            ch1.XStep = (double)1 / ch1.frequency;
            ch1.XLabel = chECG.XLabel;
            ch1.VLabel = "";
            ch1.Min = -2048;
            ch1.Max = 2048;
            ch1.VStart = 0;
            ch1.VStep = 1;

            
            {
                var b = ch1.frequency / (chECG.frequency);

                var df1 = new DTChannel((long)(chECG.Size * b + 1));

                var df = new DTChannel((long)(chECG.Size * b + 1));

                DTChannel chBs = chBits;
                if (chBs == null)
                {
                    chBs = new DTChannel(chECG.Size);
                    AutoDetectRRfromSignal(chECG, chBs, null);
                }

                double v;
                double v1;
                int indmax = 0;
                int indmin = 0;
                int p, p1;

                p = 0;
                v1 = chECG[p];
                double min = 0;
                double max = 0;
                for (int p8 = 2; p8 < chBs.Size; p8++)
                {
                    if (chBs[p8] == (double)BitChecks.BeatMax)
                    {
                        v = chECG[p8];
                        if (!(v > chECG[p8 - 2]))
                        {
                            if (p == 0)
                            {
                                v1 = v;
                            }
                            if (p == 1 || p == 2)
                            {
                                min = Math.Abs(v1 - v);
                            }
                            min = (min * 15 + Math.Abs(v1 - v)) / 16;

                            v1 = v;
                            p++;
                        }
                    }
                }
                v1 = chECG[p];

                p = 0;
                max = 0;
                for (int p8 = (int)(2); p8 < chBs.Size; p8++)
                {
                    if (chBs[p8] == (double)BitChecks.BeatMax)
                    {
                        p1 = p8;

                        v = chECG[p1];

                        if (!(v > chECG[p1 - 2]))
                        {
                            if (p == 0)
                            {
                                v1 = v;
                            }

                            max = v - v1;
                            if (Math.Abs(max) > Math.Abs(min) * 20)
                            {
                                max = max / 3;
                            }

                            if (Math.Abs(max) > Math.Abs(min) * 9)
                            {
                                max = max / 2.5;
                            }
                            else if (Math.Abs(max) > Math.Abs(min) * 6)
                            {
                                max = max / 1.6;
                            }
                            else if (Math.Abs(max) > Math.Abs(min) * 3)
                            {
                                max = max / 1.2;
                            }
                            
                            var mmax = max / ((p1 - p) * b);

                            if (p * b - 1 >= 0)
                            {
                                v1 = df[(int)(p * b) - 1];
                            }

                            for (int p81 = (int)(p * b); p81 < p1 * b; p81++)
                            {
                                df[p81] = v1 + mmax * (p81 - p * b);
                            }

                            indmax++;

                            p = p1;
                            v1 = v;
                        }
                    }
                }
                if (p * b - 1 >= 0)
                {
                    v1 = df[(int)(p * b) - 1];
                }
                for (int p81 = (int)(p * b); p81 < df.Size; p81++)
                {
                    df[p81] = v1;
                }

                p = 0;
                v1 = chECG[p];
                min = 0;
                for (int p8 = 2; p8 < chBs.Size; p8++)
                {
                    if (chBs[p8] == (double)BitChecks.BeatMax)
                    {
                        v = chECG[p8];
                        if (!(v < chECG[p8 - 2]))
                        {
                            if (p == 0)
                            {
                                v1 = v;
                            }
                            if (p == 1 || p == 2)
                            {
                                min = Math.Abs(v1 - v);
                            }
                            min = (min * 15 + Math.Abs(v1 - v)) / 16;

                            v1 = v;
                            p++;
                        }
                    }
                }
                v1 = chECG[p];
                p = 0;
                max = 0;
                for (int p8 = (int)(2); p8 < chBs.Size; p8++)
                {
                    if (chBs[p8] == (double)BitChecks.BeatMax)
                    {
                        p1 = p8;

                        v = chECG[p1];
                        
                        if (!(v < chECG[p1 - 2]))
                        {
                            if (p == 0)
                            {
                                v1 = v;
                            }

                            max = v - v1;
                            if (Math.Abs(max) > Math.Abs(min) * 20)
                            {
                                max = max / 3;
                            }

                            if (Math.Abs(max) > Math.Abs(min) * 9)
                            {
                                max = max / 2.5;
                            }
                            else if (Math.Abs(max) > Math.Abs(min) * 6)
                            {
                                max = max / 1.6;
                            }
                            else if (Math.Abs(max) > Math.Abs(min) * 3)
                            {
                                max = max / 1.2;
                            }

                            var mmin = max / ((p1 - p) * b);

                            if (p * b - 1 >= 0)
                            {
                                v1 = df1[(int)(p * b) - 1];
                            }

                            for (int p81 = (int)(p * b); p81 < p1 * b; p81++)
                            {
                                df1[p81] = v1 + mmin * (p81 - p * b);
                            }

                            indmin++;

                            p = p1;
                            v1 = v;
                        }
                    }
                }

                if (p * b - 1 >= 0)
                {
                    v1 = df1[(int)(p * b) - 1];
                }
                for (int p81 = (int)(p * b); p81 < df1.Size; p81++)
                {
                    df1[p81] = v1;
                }


                if (indmax + indmin < 57)
                {
                    return -2;
                }
                else
                {
                    v1 = 0;
                    if (indmax > indmin)
                    {
                        ch1.SetSize(df.Size-1);

                        for (int p81 = 0; p81 < ch1.Size; p81++)
                        {
                            v1 = df[p81];
                            ch1[p81] = -v1;
                        }
                    }
                    else
                    {
                        ch1.SetSize(df1.Size-1);

                        for (int p81 = 0; p81 < ch1.Size; p81++)
                        {
                            v1 = df1[p81];
                            ch1[p81] = v1;
                        }
                    }

                    for (int p81 = 1; p81 < ch1.Size; p81++)
                    {
                        ch1[p81] = (ch1[p81] + ch1[p81 - 1]) / 2;
                    }
                    for (int p81 = (int)ch1.Size - 2; p81 >= 0; p81--)
                    {
                        ch1[p81] = (ch1[p81] + ch1[p81 + 1]) / 2;
                    }

                    v1 = 0;
                    if (ch1.Size > 0)
                    {
                        v1 = ch1[0];
                    }
                    if (ch1.Size > 4)
                    {
                        v1 = (ch1[1] + ch1[2] + ch1[3] + ch1[4]) / 4.0;
                    }
                    for (int p81 = (int)(0); p81 < ch1.Size; p81++)
                    {
                        v = ch1[p81];
                        ch1[p81] = (v - v1);
                        v1 = (v1 * 39 + v) / 40;
                    }

                    //----------- Get resp freq
                    int N;
                    int j = 0;
                    N = 2;
                    N = DTFFT.FFT_SetNum((int)(ch1.Size), ref j, 2);
                    var out_real = new DTChannelData((long)N);
                    var out_imag = new DTChannelData((long)N);
                    var out_power = new DTChannelData((long)N);
                    N = MakeSpectrum(ch1, (int)(from * b), (int)(to * b), (int)(DSSpectrumType.Accord2),
                        (int)(0), 0, out_power, out_real, out_imag);

                    double f_res = ch1.frequency / N;

                    v1 = 0;
                    int f_pof = 0;
                    for (int i = 0; i < N / 2; i++)
                    {
                        v = i;
                        // Ограничение для дыхания
                        if (v < (0.1 / f_res))
                        {
                            out_real[(int)(i)] = 0;
                            out_imag[(int)(i)] = 0;

                            out_real[(int)(N - 1 - i)] = 0;
                            out_imag[(int)(N - 1 - i)] = 0;

                        }
                        if (v > (0.6 / f_res))
                        {
                            out_real[(int)(i)] = 0;
                            out_imag[(int)(i)] = 0;

                            out_real[(int)(N - 1 - i)] = 0;
                            out_imag[(int)(N - 1 - i)] = 0;
                        }


                        if (!(i < (0.1 / f_res) || i>(0.4 / f_res)))
                        {
                            if (v1 <= out_power[(int)(i)])
                            {
                                f_pof = (int)(v);
                                v1 = out_power[(int)(f_pof)];
                            }
                        }

                    }
                    if (chBreath != null)
                    {
                        chBreath.ch_cattype = DTChCatType.Breathing;
                        chBreath.DataType = DSDataType.UInt16;
                        chBreath.frequency = 1f;
                        chBreath.status = 0;
                        chBreath.XStart = 0f;
                        chBreath.XStep = 1 / 1f;
                        chBreath.VStart = 0;
                        chBreath.VStep = 1f;
                        chBreath.XLabel = "nb";
                        chBreath.VLabel = "ms";
                        chBreath.Min = 0;
                        chBreath.Max = 5000;
                        chBreath.SetSize(10000);
                        p = 0;
                        j = 0;
                        for (int p8 = 1; p8 < ch1.Size - 1; p8++)
                        {
                            if (ch1[p8] > ch1[p8 - 1] && ch1[p8] > ch1[p8 + 1])
                            {
                                chBreath[j] = (p8 - p) * 1000 / ch1.frequency;
                                j++;

                                p = p8;
                            }
                            if (j >= chBreath.Count)
                            {
                                break;
                            }
                        }
                        chBreath.SetSize(j);
                    }

                    return (f_pof) * f_res;
                }
            }
        }

		/// <summary>
		/// Вейвлет-преобразование (CWT) участка сигнала на одной частоте
		/// </summary>
		/// <param name="canel">входные данные</param>
		/// <param name="startN">с данных с какого отсчета (если =0 и полный размер, то без интерполяции)</param>
		/// <param name="brN">cколько данных в окне</param>
		/// <param name="type">0 - слой Максима/Александра, 1 - CWT, 2 - CWT обратное, 3- MORL 4 - MORLN 5 - MORLF 6 - GAUS, 7 - GAUS1 8 - GAUS2, 9 - GAUS3, 10 - GAUS4</param>
		/// <param name="window_type">тип окна при выполнении CWT</param>
		/// <param name="sampling_rate">частота дискетизации</param>
		/// <param name="param1">параметр n-вейвлета</param>
		/// <param name="frequency">частота</param>
		/// <param name="output"> данные для построения, если =0 - они не рассчитываются</param>
		/// <returns>код возврата</returns>
		public static int MakeCWT(DTChannel canel, long startN, long brN, int type,
			int window_type, double sampling_rate, double param1, double frequency,
			IList<double> output)
		{
			if (canel == null || brN <= 8 || canel.Size <= 8 || canel.data == null)
			{
				return 1;
			}
			if (sampling_rate == 0) sampling_rate = canel.frequency;
			if (brN > (int)canel.Size)
			{
				brN = canel.Size;
			}
			

			if (startN < 0)
			{
				startN = 0;
			}
			if (startN + brN > (int)canel.Size)
			{
				startN = canel.Size - brN;
			}

			double[] input = new double[brN];

			for (int i = 0; i < brN; i++)
			{
				input[i] = canel[(int)startN + i];
			}
			var cwt = new DSCWT();

			if (type == 1)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.MHAT, param1, sampling_rate);
			}
			else if (type == 2)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.INV, param1, sampling_rate);
			}
			else if (type == 3)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.MORL, param1, sampling_rate);
			}
			else if (type == 4)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.MORLPOW, param1, sampling_rate);
			}
			else if (type == 5)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.MORLFULL, param1, sampling_rate);
			}
			else if (type == 6)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.GAUS, param1, sampling_rate);
			}
			else if (type == 7)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.GAUS1, param1, sampling_rate);
			}
			else if (type == 8)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.GAUS2, param1, sampling_rate);
			}
			else if (type == 9)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.GAUS3, param1, sampling_rate);
			}
			else if (type == 10)
			{
				cwt.InitCWT((int)brN, DSCWTWavelet.GAUS4, param1, sampling_rate);
			}


			var output_1 = cwt.CwtTrans((IList<double>)input, frequency, true, 0, 0);
			if (output != null)
			for (int i = 0; i < brN; i++)
			{
				output[i] = output_1[i];
			}

			cwt.CloseCWT();


			return 1;
		}

        /// <summary> 
        /// Запуск Вейвлет-преобразования
        /// </summary>
        /// <param name="canel">входные данные</param>
        /// <param name="startN">стартовый отсчет</param>
        /// <param name="brN">ширина</param>
        /// <param name="type">0 - слой Максима/Александра, 1 - CWT, 2 - CWT обратное, 3- MORL 4 - MORLN 5 - MORLF 6 - GAUS, 7 - GAUS1 8 - GAUS2, 9 - GAUS3, 10 - GAUS4</param>
        /// <param name="window_type">оконная функция, от 0 до 11 , 0 - без окна</param>
        /// <param name="sampling_rate">частота дискетизации</param>
        /// <param name="param1">параметр n-вейвлета</param>
        /// <param name="frequency_start"> частота</param>
        /// <param name="frequency_end"> до канала</param>
        /// <param name="frequency_step"> шаг</param>
        /// <param name="output"> данные для построения</param>
		public static double MakeCWT1(DTChannel canel, long startN, long brN, int type,
			int window_type, double sampling_rate, double param1, 
			double frequency_start, double frequency_end, double frequency_step,
			DTChannelData2D output)
		{
			if (canel == null || brN <= 8 || canel.Size <= 8 || canel.data == null)
			{
				return 1;
			}
			if (sampling_rate == 0) sampling_rate = canel.frequency;
			if (brN > (int)canel.Size)
			{
				brN = canel.Size;
			}
			

			if (startN < 0)
			{
				startN = 0;
			}
			if (startN + brN > (int)canel.Size)
			{
				startN = canel.Size - brN;
			}

			double k1 = sampling_rate / 2 / (frequency_end);
            k1 = k1 / 2;
            if (k1 < 1)
            {
                k1 = 1;
            }
			var sampling_rate1 = sampling_rate / k1;
            
			int brN1 = (int)(brN / k1);
            

			double[] input = new double[brN1];

			for (int i = 0; i < brN1; i++)
			{
				input[i] = canel[(int)(startN + i * k1)];
			}
			var cwt = new DSCWT();

			if (type == 1)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.MHAT, param1, sampling_rate1);
			}
			else if (type == 2)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.INV, param1, sampling_rate1);
			}
			else if (type == 3)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.MORL, param1, sampling_rate1);
			}
			else if (type == 4)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.MORLPOW, param1, sampling_rate1);
			}
			else if (type == 5)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.MORLFULL, param1, sampling_rate1);
			}
			else if (type == 6)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.GAUS, param1, sampling_rate1);
			}
			else if (type == 7)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.GAUS1, param1, sampling_rate1);
			}
			else if (type == 8)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.GAUS2, param1, sampling_rate1);
			}
			else if (type == 9)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.GAUS3, param1, sampling_rate1);
			}
			else if (type == 10)
			{
				cwt.InitCWT(brN1, DSCWTWavelet.GAUS4, param1, sampling_rate1);
			}
			var freqcount = (int)((frequency_end - frequency_start) / (frequency_step));
            output.initValues(freqcount, brN1);
			for (int freqp = 0; freqp < freqcount; freqp++)
			{
				var output_1 = cwt.CwtTrans((IList<double>)input, frequency_start + freqp * frequency_step, true, 0, 0);

				for (int i = 0; i < brN1; i++)
				{
                    output.SetValue(output_1[i], freqp, i, 0, 0);
				}
			}

			cwt.CloseCWT();

            return k1;
		}

    }
}
