/*
 * Computes a multi-level wavelet decomposition and its reconstruction in place over one array, in
 * the Mallat pyramid scheme. InitFWT copies the signal into pFwtSpectrum. Each FwtTrans step
 * filters the current low band, downsampled by two, into a low half at the front and a high half
 * placed just before the high bands already produced, then halves LoBandSize and increments J.
 * FwtSynth walks back up using pHiData offsets advanced by the lengths from GetJnumbs, so
 * GetJnumbs has to be called with the same scale count and size before synthesis. The instance
 * carries this state between calls and works on one signal at a time.
 */
using System.Collections.Generic;

namespace GALRALIX.DT.Proc.Maths
{
    /// <summary>
    /// 快速小波变换算法
    /// 算法参照文献:Stephane G.Mallat, A Theory for Multiresolution
    ///				Signal Decomposition:The Wavelet Representation,IEEE 
    ///				TRANSACTIONS ON PATTERN ANALYSIS AND MACHINE INTELLIGENCE,
    ///				VOL.11,NO.7,JULY 1989
    /// 相似代码处可对照上述文献查阅
    /// </summary>
    public class DSFWT
    {
        private IList<double> tH;             //变换低通滤波器指针
        private IList<double> tG;             //变换高通滤波器指针
        private IList<double> H;              //反变换低通滤波器指针
        private IList<double> G;              //反变换高通滤波器指针
        private int thL;	                    //变换低通滤波器长度
        private int tgL;		                //变换高通滤波器长度
        private int hL;		                //反变换低通滤波器长度
        private int gL;		                //反变换高通滤波器长度
        /// <summary>
        /// Zero index: tap k + thZ of tH multiplies the sample at offset k from the output
        /// position, so offsets run from -thZ to thL - thZ - 1. The other three zero indices work
        /// the same way for their filters.
        /// </summary>
        private int thZ;	                    //变换低通滤波器时零点时刻
        private int tgZ;	                    //变换高通滤波器时零点时刻
        private int hZ;		                //反变换低通滤波器时零点时刻
        private int gZ;		                //反变换高通滤波器时零点时刻
        private int J;						//尺度数
        /// <summary>
        /// High-band lengths per scale, from GetJnumbs, coarsest first. FwtSynth adds Jnumbs[i] to
        /// pHiData after step i.
        /// </summary>
        private int[] Jnumbs;                 //每层高频数组
        private int SignalSize;               //信号长度
        private int LoBandSize;               //低频分量长度
        private IList<double> pFwtSpectrum;   //小波变换谱
        /// <summary>
        /// Scratch copy of the spectrum. High bands from earlier scales stay in it and are copied
        /// back on each step.
        /// </summary>
        private IList<double> pTmpSpectrum;   //过渡数组
        /// <summary>
        /// These are index offsets into pFwtSpectrum and pTmpSpectrum. The low band always starts
        /// at 0, and pHiData marks where the newest high band begins.
        /// </summary>
        private int pHiData;                  //高频分量起始位置
        private int pLoData;                  //低频分量起始位置

        /// <summary>
        /// 初始FWT变换集
        /// </summary>
        public DSFWT()
        {
            tH = null;
            tG = null;
            H = null;
            G = null;
            thL = 0;
            tgL = 0;
            hL = 0;
            gL = 0;
            thZ = 0;
            tgZ = 0;
            hZ = 0;
            gZ = 0;
            pFwtSpectrum = null;
            pTmpSpectrum = null;
            J = 0;
            Jnumbs = null;
        }

        /// <summary>
        /// 注销FWT变换集
        /// </summary>
        ~DSFWT()
        {
            if (tH != null)
                tH = null;
            if (tG != null)
                tG = null;
            if (H != null)
                H = null;
            if (G != null)
                G = null;
            if (pFwtSpectrum != null)
                pFwtSpectrum = null;
            if (pTmpSpectrum != null)
                pTmpSpectrum = null;
            if (Jnumbs != null)
                Jnumbs = null;
        }

        /// <summary>
        /// 实例化FWT集
        /// </summary>
        /// <param name="tH">变换低通滤波器指针</param>
        /// <param name="tG">变换高通滤波器指针</param>
        /// <param name="H">反变换低通滤波器指针</param>
        /// <param name="G">反变换高通滤波器指针</param>
        /// <param name="data">待变换的数组</param>
        /// <param name="size">数组长度</param>
        /// <returns>启用为真</returns>
        public bool InitFWT(IList<double> tH, IList<double> tG, IList<double> H, IList<double> G, IList<double> data, int size)
        {
            // Resets both band sizes to the full length and puts the first high band at index
            // size, one past the end, so the first FwtTrans step moves it back to size / 2.
            LoBandSize = size;
            SignalSize = size;
            pFwtSpectrum = new double[size];
            pTmpSpectrum = new double[size];

            pLoData = 0;                        //低频指针地址置最开始
            pHiData = pLoData + size;         //高频指针地址置低频右侧

            for (int i = 0; i < size; i++)      //把数据拷入FWT变换集
                pFwtSpectrum[i] = data[i];

            for (int i = 0; i < size; i++)      //零化过渡数组
                pTmpSpectrum[i] = 0.0F;

            J = 0;
            return true;
        }

        /// <summary>
        /// 注销FWT变换集
        /// </summary>
        public void CloseFWT()
        {
            // After this call both spectrum arrays are null, so InitFWT has to run again before
            // any transform.
            if (tH != null)
                tH = null;
            if (tG != null)
                tG = null;
            if (H != null)
                H = null;
            if (G != null)
                G = null;
            if (pFwtSpectrum != null)
                pFwtSpectrum = null;
            if (pTmpSpectrum != null)
                pTmpSpectrum = null;
            if (Jnumbs != null)
                Jnumbs = null;

        }

        /// <summary>
        /// 一尺度FWT变换
        /// </summary>
        public void HiLoTrans()
        {
            int j;
            double LoData, HiData;

            // Each of the LoBandSize / 2 outputs is a filter sum centered on input 2i, which
            // downsamples by two.
            for (int i = 0; i < LoBandSize / 2; i++)
            {
                LoData = 0.0F;
                HiData = 0.0F;

                for (int k = -thZ; k < thL - thZ; k++)
                {
                    j = 2 * i + k;

                    // Out-of-range indices reflect about the first and last samples without
                    // repeating them. For example, j = -2 reads index 2, and with LoBandSize = 8,
                    // j = 9 reads 8 - 2 - 1 = 5. One reflection stays in range only while j lies
                    // between -(LoBandSize - 1) and 2·LoBandSize - 2.
                    if (j < 0)                      //关于小波的一些知识---Mallat算法的应用
                        j = 0 - j;

                    if (j >= LoBandSize)
                        j = LoBandSize - 2 - (int)(j - LoBandSize);

                    LoData += tH[k + thZ] * pFwtSpectrum[j];
                }

                for (int k = -tgZ; k < tgL - tgZ; k++)
                {
                    j = 2 * i + k;

                    if (j < 0)
                        j = 0 - j;

                    if (j >= LoBandSize)
                        j = LoBandSize - 2 - (int)(j - LoBandSize);

                    HiData += tG[k + tgZ] * pFwtSpectrum[j];
                }

                // The low half goes to the front, and the high half goes to pHiData, which
                // FwtTrans has just moved back by LoBandSize / 2.
                pTmpSpectrum[pLoData + i] = LoData;
                pTmpSpectrum[pHiData + i] = HiData;
            }

            // Copies the whole signal length, not just the current band, so the high bands from
            // earlier scales still held in pTmpSpectrum are carried back unchanged.
            for (int i = 0; i < SignalSize; i++)        //数组拷贝
                pFwtSpectrum[i] = pTmpSpectrum[i];

        }

        /// <summary>
        /// N尺度FWT变换
        /// </summary>
        /// <param name="scales">已确定的尺度个数</param>
        public void FwtTrans(int scales)
        {
            for (int i = 0; i < scales; i++)
            {
                // With size 8 and two scales, pHiData goes 8 → 4 → 2 and LoBandSize goes 8 → 4 →
                // 2. This leaves the layout [low 0-1 | high 2-3 | high 4-7].
                pHiData -= LoBandSize / 2;              //高频分量指针地址相对前一次运算己右偏
                HiLoTrans();
                LoBandSize /= 2;                        //下次运算的长度从现在的长度一半开始

                J++;                                  //进预尺度
            }

        }

        /// <summary>
        /// 一尺度FWT反变换
        /// </summary>
        public void HiLoSynth()
        {
            int j;
            double LoData;
            double HiData;

            // Works from a snapshot because the outputs overwrite pFwtSpectrum from index 0, where
            // the low band being read also lives.
            for (int i = 0; i < SignalSize; i++)
                pTmpSpectrum[i] = pFwtSpectrum[i];

            // Each band sample i produces outputs 2i and 2i + 1, so one step fills 2·LoBandSize
            // entries. Taps at even positions of H and G feed the even output, and taps at odd
            // positions feed the odd output.
            for (int i = 0; i < LoBandSize; i++)
            {
                LoData = 0;
                HiData = 0;

                for (int k = -hZ; k < hL - hZ; k++)
                {
                    j = i - k;

                    if (j < 0)
                        j = 0 - j;

                    if (j >= LoBandSize)
                        j = LoBandSize - 2 - (int)(j - LoBandSize);

                    // Only taps whose index 2k or 2k + 1 lies inside the filter contribute. The k
                    // loop spans the whole filter range, so many iterations add nothing.
                    if (2 * k >= -hZ && 2 * k < hL - hZ)
                        LoData += H[2 * k + hZ] * pTmpSpectrum[pLoData + j];

                    if (2 * k + 1 >= -hZ && 2 * k + 1 < hL - hZ)
                        HiData += H[2 * k + 1 + hZ] * pTmpSpectrum[pLoData + j];


                }

                for (int k = -gZ; k < gL - gZ; k++)
                {
                    j = i - k;

                    if (j < 0)
                        j = 0 - j;

                    if (j >= LoBandSize)
                        j = LoBandSize - 2 - (int)(j - LoBandSize);

                    if (2 * k >= -gZ && 2 * k < gL - gZ)
                        LoData += G[2 * k + gZ] * pTmpSpectrum[pHiData + j];

                    if (2 * k + 1 >= -gZ && 2 * k + 1 < gL - gZ)
                        HiData += G[2 * k + 1 + gZ] * pTmpSpectrum[pHiData + j];
                }

                pFwtSpectrum[2 * i] = 2.0F * LoData;
                pFwtSpectrum[2 * i + 1] = 2.0F * HiData;
            }
        }

        /// <summary>
        /// N尺度FWT反变换
        /// </summary>
        /// <param name="scales">已确定的尺度个数</param>
        public void FwtSynth(int scales)
        {
            for (int i = 0; i < scales; i++)
            {
                HiLoSynth();
                // Continuing the size 8 example with two scales: Jnumbs = [2, 4] and pHiData
                // starts at 2. The first step reads the high band at 2-3 and fills 0-3. pHiData
                // then moves to 4 and LoBandSize to 4, and the second step reads 4-7 and fills
                // 0-7.
                pHiData += Jnumbs[i];                 //高频分量指针地址右移

                LoBandSize *= 2;                        //下次运算的长度为现在长度的两倍
                J--;                                  //退一尺度
            }

        }

        /// <summary>
        /// 得到每尺度分解后的高频分量的长度
        /// </summary>
        /// <param name="j">已确定的尺度数</param>
        /// <param name="size">数组长度</param>
        /// <returns>每尺度分解后的高频分量的长度</returns>
        public int[] GetJnumbs(int j, int size)
        {
            if (Jnumbs != null)
                Jnumbs = null;

            Jnumbs = new int[j];
            for (int i = 0; i < j; i++)
            {
                // Entry i is size / 2^(j - i) in integer division; j = 2 and size = 8 give [2, 4].
                // Any earlier array is replaced.
                Jnumbs[i] = size / (int)System.Math.Pow(2.0, j - i);
            }

            return Jnumbs;
        }

        /// <summary>
        /// 得到高低频分量数组长度
        /// </summary>
        /// <param name="j">已确定尺度数</param>
        /// <param name="size">总数据长度</param>
        /// <param name="hinum">高频数组长度</param>
        /// <param name="lonum">低频数组长度</param>
        public void HiLoNumbs(int j, int size, ref int hinum, ref int lonum)
        {
            lonum = 0;
            hinum = 0;
            // Halving uses integer division, so size 8 with j = 2 gives hinum = 4 + 2 = 6 and
            // lonum = 2. An odd length loses its remainder at each halving.
            for (int i = 0; i < j; i++)             //根据分解尺度数求高低频分量数组长度       
            {
                size /= 2;
                hinum = hinum + size;
            }

            lonum = size;
        }

        /// <summary>
        /// 返回小波变换谱
        /// </summary>
        /// <returns>小波变换谱</returns>
        public IList<double> GetFwtSpectrum()
        {
            // Returns the internal array itself, so later transforms change what the caller holds,
            // and caller writes change the transform's data.
            return pFwtSpectrum;
        }

        /// <summary>
        /// 返回低频分量长度
        /// </summary>
        /// <returns></returns>
        public int GetLoBandSize()
        {
            return LoBandSize;
        }

        /// <summary>
        /// 返回尺度数
        /// </summary>
        /// <returns></returns>
        public int GetJ()
        {
            return J;
        }
    }
}
