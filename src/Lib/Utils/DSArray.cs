/*
 * Stores a one- to four-dimensional array whose first index is split into chunks of at most
 * DataChunkSize entries, so no single allocation has to hold the whole first dimension. Init turns
 * the sizes into a chunk count and a last-chunk length, then builds either rectangular chunks
 * (ArrayType 1: T[], T[,], T[,,]) or jagged chunks (ArrayType 2: T[][] up to T[][][][]), and
 * caches chunk 0 in the row0/roj0 fields. The indexers map a first index to chunk = index /
 * DataChunkSize and offset = index % DataChunkSize; the two- and three-index indexers and the
 * one-index setters forward to the four-index indexer with zeros, and jagged writes go through
 * SetArrayValue, which creates inner rows on demand. With EnableEmptyChunks, chunks stay null
 * until a value other than null or InvalidValue is written, and reads from them return
 * InvalidValue. Resize rebuilds the chunk list for a new first size, sharing the old full chunks
 * and copying the old last chunk.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// Chunked array class. Supports arraya with 1, 2, 3 and 4 indecies
    /// </summary>
    /// <typeparam name="T">Item type</typeparam>
    public class DSArray<T> : IDSArray<T>
    {
        /// <summary>
        /// Max number of elements per one array row (one chunk) (Minimum value is 1).
        /// One array row can't contain more elements than this value
        /// </summary>
        public int DataChunkSize = 5000000;
        /// <summary>
        /// Specifies whether empty chunks are enabled(non-allocated).
        /// In order to increase resource utilisation efficiency, empty chunks are not allocated until they 
        /// are assigned new values.
        /// </summary>
        public bool EnableEmptyChunks;
        /// <summary>
        /// Current invalid value for readed values(for example in EnableEmptyChunks mode)
        /// It is default($) value for type T
        /// </summary>
        public T InvalidValue;
        /// <summary> Current size of arrays with 1, 2, 3 and 4 indecies(DataSize0 - DataSize3) or 0 for arrays with 1, 2, 3 and 4 dimensions(DataSize0 - DataSize3 = 0) </summary>
        public int DataSize0;
        /// <summary>
        /// Sizes of the second, third and fourth dimensions. Init(d, size0, ...) stores 1 for each
        /// dimension beyond the requested count, and chunk allocation and SetArrayValue use these
        /// values as the lengths of inner rows, so rows that already exist keep the lengths they
        /// were created with.
        /// </summary>
        public long DataSize1;
        public long DataSize2;
        public long DataSize3;
        /// <summary> <see cref="ArrayType" /> </summary>
        public int ArrayType = 1;
        /// <summary> Current size(arrays with 1, 2, 3 and 4 dimensions). DSArray supports array with 1,2,3 and 4 dimensions </summary>
        protected int dimensions = 1;
        /// <summary> List of array chunk(Multidimensional array type 1) for arrays with 1 dimension(DataChunkSize, DataSize1) or 0 dimension(>DataChunkSize, 1) </summary>
        protected T[][] row_array1;
        /// <summary> List of array chunk(Multidimensional array type 1) for arrays with 2 dimensions(DataChunkSize, DataSize1) </summary>
        protected T[][,] row_array2;
        /// <summary> List of array chunk(Multidimensional array type 1) for arrays with 3 dimensions</summary>
        protected T[][,,] row_array3;
        /// <summary>
        /// Cached references to chunk 0 of the rectangular chunk lists. With EnableEmptyChunks off,
        /// reads and writes whose first index is below DataChunkSize go straight to these arrays
        /// and skip the division; Init and Resize refresh them each time they replace a chunk list.
        /// </summary>
        protected T[] row0_array1;
        protected T[,] row0_array2;
        protected T[,,] row0_array3;
        /// <summary>
        /// Chunk lists for the jagged layout (ArrayType 2) with 2, 3 and 4 dimensions. Each chunk
        /// holds one entry per first index, and the nested arrays below an entry stay null until
        /// SetArrayValue writes a value other than null or InvalidValue into them.
        /// </summary>
        protected T[][][] roj_array2;
        protected T[][][][] roj_array3;
        protected T[][][][][] roj_array4;
        /// <summary>
        /// Cached chunk 0 of each jagged chunk list, used like row0_array1 for first indexes below
        /// DataChunkSize when EnableEmptyChunks is off.
        /// </summary>
        protected T[][] roj0_array2;
        protected T[][][] roj0_array3;
        protected T[][][][] roj0_array4;

        /// <summary> Creata DSArray with 0 size </summary>
        public DSArray()
        {
            // Builds one chunk of length zero, so Count is 0 until Resize or Init is called with a
            // size.
            Init(1, 0);
        }
        /// <summary> Create DSArray with size = size0 </summary>
        public DSArray(long size0)
        {
            // Uses the default DataChunkSize, so larger sizes span several chunks: size0 12000000
            // gives three chunks holding 5000000, 5000000 and 2000000 entries.
            Init(1, size0);
        }
        /// <summary> Creata DSArray with size = {size0, size1} </summary>
        public DSArray(long size0, long size1)
        {
            // Keeps the default ArrayType 1, so each chunk is a rectangular T[rows, size1] block
            // holding all columns of its first indexes in one allocation.
            Init(2, size0, size1);
        }
        /// <summary> Creata DSArray with size = {size0, size1, size2} </summary>
        public DSArray(long size0, long size1, long size2)
        {
            // Each chunk is a rectangular T[rows, size1, size2] block under the default ArrayType
            // 1.
            Init(3, size0, size1, size2);
        }
        /// <summary> Creata DSArray with size = {size0, size1, size2, size3} </summary>
        public DSArray(long size0, long size1, long size2, long size3) 
        {
            // Four dimensions have no rectangular layout here; Init switches ArrayType from 1 to
            // 2, so the storage is jagged and the nested arrays are created on the first valid
            // write.
            Init(4, size0, size1, size2, size3);
        }

        /// <summary>
        /// Factory returning a default-configured array through the IDSArray interface; the next
        /// three overloads differ only in the number of sizes they pass on.
        /// </summary>
        public static IDSArray<T> CreateArray(long size0)
        {
            return new DSArray<T>(size0);
        }
        public static IDSArray<T> CreateArray(long size0, long size1)
        {
            return new DSArray<T>(size0, size1);
        }
        public static IDSArray<T> CreateArray(long size0, long size1, long size2)
        {
            return new DSArray<T>(size0, size1, size2);
        }
        public static IDSArray<T> CreateArray(long size0, long size1, long size2, long size3)
        {
            return new DSArray<T>(size0, size1, size2, size3);
        }
        /// <summary>
        /// Builds a one-dimensional array sized to items and copies them one by one through the int
        /// indexer, whose setter forwards to the four-index setter with zero trailing indexes. An
        /// empty items array yields Count 0 with one empty chunk.
        /// </summary>
        public static IDSArray<T> Create(params T[] items)
        {
            IDSArray<T> arr = DSArray<T>.CreateArray(items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                arr[i] = items[i];
            }
            return arr;
        }
        /// <summary>
        /// Drops every storage reference so the chunks can be collected. DataSize0 and the trailing
        /// sizes are left as they were, so Count still reports the old size; afterwards, reads in
        /// EnableEmptyChunks mode return InvalidValue, while accesses through the cached or listed
        /// chunks throw NullReferenceException.
        /// </summary>
        public virtual void Dispose()
        {
            row_array1 = null;
            row_array2 = null;
            row_array3 = null;
            row0_array1 = null;
            row0_array2 = null;
            row0_array3 = null;
            roj_array2 = null;
            roj_array3 = null;
            roj_array4 = null;
            roj0_array2 = null;
            roj0_array3 = null;
            roj0_array4 = null;
        }

        /// <summary> Create DSArray with size = size0. Extended parameters canb be controlled</summary>
        /// <param name="dataChunkSize">set <see cref="DataChunkSize" /> - Max number of elements per one array row (chunk) (Minimum value is 1). One array row can't contain more elements than this value</param>
        /// <param name="invalidValue">set <see cref="InvalidValue" /> - Invalid value for type T. Used in not-allocated chunks of array in EnableEmptyChunks mode.
        /// While reading a value from such not-allocated chunk of array, DSArray return value = InvalidValue. 
        /// Setting invalid value to element of not-allocated chunk will define allocation of such chunk.
        /// ATTENTION! InvalidValue MAY ONLY be set on initialisation. It can't be changed on-the-fly.
        /// </param>
        /// <param name="enableEmptyChunks">see <see cref="EnableEmptyChunks" /> - Specifies whether empty chunks are enabled(non-allocated).
        /// In order to increase resource utilisation efficiency, empty chunks ARE NOT ALLOCATED until they 
        /// are assigned new values.</param>
        /// <param name="size0">size0 - The size of DSArray with 1 index(DataSize0)</param>
        public DSArray(int dataChunkSize, T invalidValue, int data_type, int array_type, bool enableEmptyChunks, long size0)
        {
            // The settings are assigned before Init because Init reads DataChunkSize, ArrayType
            // and EnableEmptyChunks to decide the chunk count, the layout and whether chunks are
            // allocated at once.
            DataChunkSize = dataChunkSize;
            InvalidValue = invalidValue;
            ArrayType = array_type;
            EnableEmptyChunks = enableEmptyChunks;
            // A chunk size of zero would make the integer division in Init throw, so any value of
            // 0 or less falls back to the default 5000000.
            if (DataChunkSize <= 0)
                DataChunkSize = 5000000;
            Init(1, size0);
        }
        public DSArray(int dataChunkSize, T invalidValue, int data_type, int array_type, bool enableEmptyChunks, long size0, long size1)
        {
            DataChunkSize = dataChunkSize;
            InvalidValue = invalidValue;
            ArrayType = array_type;
            EnableEmptyChunks = enableEmptyChunks;
            if (DataChunkSize <= 0)
                DataChunkSize = 5000000;
            Init(2, size0, size1);
        }
        public DSArray(int dataChunkSize, T invalidValue, int data_type, int array_type, bool enableEmptyChunks, long size0, long size1, long size2)
        {
            DataChunkSize = dataChunkSize;
            InvalidValue = invalidValue;
            ArrayType = array_type;
            EnableEmptyChunks = enableEmptyChunks;
            if (DataChunkSize <= 0)
                DataChunkSize = 5000000;
            Init(3, size0, size1, size2);
        }
        /// <summary>
        /// With four sizes Init replaces an array_type of 1 by 2, so the four-dimensional array is
        /// always built from jagged chunks.
        /// </summary>
        public DSArray(int dataChunkSize, T invalidValue, int data_type, int array_type, bool enableEmptyChunks, long size0, long size1, long size2, long size3)
        {
            DataChunkSize = dataChunkSize;
            InvalidValue = invalidValue;
            ArrayType = array_type;
            EnableEmptyChunks = enableEmptyChunks;
            if (DataChunkSize <= 0)
                DataChunkSize = 5000000;
            Init(4, size0, size1, size2, size3);
        }

        /// <summary>
        /// Factory forms of the extended constructors; they return the new array as
        /// IDSArray&lt;T&gt; and apply the same fallback for a chunk size of 0 or less.
        /// </summary>
        public static IDSArray<T> CreateArray(int dataChunkSize, T invalidValue, int data_type, int array_type, bool enableEmptyChunks, long size0)
        {
            return new DSArray<T>(dataChunkSize, invalidValue, data_type, array_type, enableEmptyChunks, size0);
        }
        public static IDSArray<T> CreateArray(int dataChunkSize, T invalidValue, int data_type, int array_type, bool enableEmptyChunks, long size0, long size1)
        {
            return new DSArray<T>(dataChunkSize, invalidValue, data_type, array_type, enableEmptyChunks, size0, size1);
        }
        public static IDSArray<T> CreateArray(int dataChunkSize, T invalidValue, int data_type, int array_type, bool enableEmptyChunks, long size0, long size1, long size2)
        {
            return new DSArray<T>(dataChunkSize, invalidValue, data_type, array_type, enableEmptyChunks, size0, size1, size2);
        }
        public static IDSArray<T> CreateArray(int dataChunkSize, T invalidValue, int data_type, int array_type, bool enableEmptyChunks, long size0, long size1, long size2, long size3)
        {
            return new DSArray<T>(dataChunkSize, invalidValue, data_type, array_type, enableEmptyChunks, size0, size1, size2, size3);
        }

        /// <summary>Sets the size of DSArray (Number of elements for each dimension). Extended parameters should be defined on initialization</summary>
        /// <param name="d">The dimensions of array (1 to 4)</param>
        /// <param name="size0">Number of elements for array with 1 dimensiom (DataSize0)</param>
        /// <param name="size1">Number of elements for array with 2 dimensiom (DataSize0, DataSize1)</param>
        /// <param name="size2">Number of elements for array with 3 dimensiom (DataSize0, DataSize1, DataData2)</param>
        /// <param name="size3">Number of elements for array with 4 dimensiom (DataSize0, DataSize1, DataData2, DataSize3)</param>
        public void Init(int d, long size0, long size1 = 1, long size2 = 1, long size3 = 1)
        {
            // A negative first size is treated as zero, which still produces one empty chunk.
            if (size0 < 0)
                size0 = 0;
            // Rectangular chunks exist only for one to three dimensions, so a four-dimensional
            // request switches to the jagged layout; the new ArrayType stays in the field for
            // every later call.
            dimensions = d;
            if (ArrayType == 1 && dimensions > 3)
                ArrayType = 2;
            // c0 is the number of chunks, size0 divided by DataChunkSize and rounded up. The
            // double comparison detects a remainder: with chunk size 5, size 12 compares 2.4 with
            // 2 and becomes 3 chunks, while size 10 compares 2.0 with 2 and stays at 2.
            long c0 = size0 / DataChunkSize;
            if ((double)size0 / (double)DataChunkSize != size0 / DataChunkSize)
                ++c0;
            // Even a size of zero keeps one chunk, so index 0 of the chunk list exists for the
            // row0 caches to point at.
            if (c0 <= 0)
                c0 = 1;
            // es0 is the length of the last chunk: the remainder, or a full chunk when size0
            // divides evenly. Chunk size 5 gives es0 2 for size 12 and es0 5 for size 10; size 0
            // gives a last chunk of length 0.
            long es0 = size0 % DataChunkSize;
            if (es0 == 0 && size0 > 0)
                es0 = DataChunkSize;
            if(dimensions == 1)
            {
                row_array1 = new T[c0][];
                // Without EnableEmptyChunks every chunk is allocated now, c0 - 1 full chunks
                // followed by one of es0 entries. With it, the list holds only nulls, and a chunk
                // appears on the first write of a value other than null or InvalidValue.
                if (!EnableEmptyChunks)
                {
                    for (int i = 0; i < c0 - 1; i++)
                        row_array1[i] = new T[DataChunkSize];
                    row_array1[c0 - 1] = new T[es0];
                }
                // row0_array1 caches chunk 0 for the fast path of the indexers; in
                // EnableEmptyChunks mode it is null, and the indexers then take the chunk-checking
                // path instead of reading it.
                row0_array1 = null;
                if(c0 > 0)
                    row0_array1 = row_array1[0];
            }
            else if (dimensions == 2)
            {
                // Rectangular layout: each chunk is a T[rows, size1] block, full-sized except the
                // last, which has es0 rows; with chunk size 5, sizes 12 by 3 give blocks of 5x3,
                // 5x3 and 2x3.
                if (ArrayType == 1)
                {
                    row_array2 = new T[c0][,];
                    if (!EnableEmptyChunks)
                    {
                        for (int i = 0; i < c0 - 1; i++)
                            row_array2[i] = new T[DataChunkSize, size1];
                        row_array2[c0 - 1] = new T[es0, size1];
                    }
                    row0_array2 = null;
                    if (c0 > 0)
                        row0_array2 = row_array2[0];
                }
                else if (ArrayType == 2)
                {
                    // Jagged layout: a chunk is an array of row references that all start null,
                    // even when empty chunks are disabled; SetArrayValue creates each row of
                    // DataSize1 entries on its first valid write, and reads of a missing row
                    // return InvalidValue.
                    roj_array2 = new T[c0][][];
                    if (!EnableEmptyChunks)
                    {
                        for (int i = 0; i < c0 - 1; i++)
                            roj_array2[i] = new T[DataChunkSize][];
                        roj_array2[c0 - 1] = new T[es0][];
                    }
                    roj0_array2 = null;
                    if (c0 > 0)
                        roj0_array2 = roj_array2[0];
                }
            }
            else if (dimensions == 3)
            {
                // Rectangular three-dimensional chunks are T[rows, size1, size2] blocks, allocated
                // in full now unless EnableEmptyChunks is set.
                if (ArrayType == 1)
                {
                    row_array3 = new T[c0][,,];
                    if (!EnableEmptyChunks)
                    {
                        for (int i = 0; i < c0 - 1; i++)
                            row_array3[i] = new T[DataChunkSize, size1, size2];
                        row_array3[c0 - 1] = new T[es0, size1, size2];
                    }
                    row0_array3 = null;
                    if (c0 > 0)
                        row0_array3 = row_array3[0];
                }
                else if (ArrayType == 2)
                {
                    // Jagged three-dimensional chunks hold one T[][] entry per first index; both
                    // nested levels are created by SetArrayValue when a valid value is first
                    // written.
                    roj_array3 = new T[c0][][][];
                    if (!EnableEmptyChunks)
                    {
                        for (int i = 0; i < c0 - 1; i++)
                            roj_array3[i] = new T[DataChunkSize][][];
                        roj_array3[c0 - 1] = new T[es0][][];
                    }
                    roj0_array3 = null;
                    if (c0 > 0)
                        roj0_array3 = roj_array3[0];
                }
            }
            else if (dimensions == 4)
            {
                // Only the jagged layout is built here, which the ArrayType switch above provides
                // for an ArrayType of 1; an ArrayType other than 1 or 2 leaves every chunk list
                // unset for any dimension count.
                if (ArrayType == 2)
                {
                    roj_array4 = new T[c0][][][][];
                    if (!EnableEmptyChunks)
                    {
                        for (int i = 0; i < c0 - 1; i++)
                            roj_array4[i] = new T[DataChunkSize][][][];
                        roj_array4[c0 - 1] = new T[es0][][][];
                    }
                    roj0_array4 = null;
                    if (c0 > 0)
                        roj0_array4 = roj_array4[0];
                }
            }
            // DataSize0 is narrowed to int here. The trailing sizes are recorded even for
            // dimensions the array does not use, where they default to 1, and the setters and
            // SetArrayValue read them when they allocate chunks and rows later.
            DataSize0 = (int)size0;
            DataSize1 = size1;
            DataSize2 = size2;
            DataSize3 = size3;
        }

        /// <summary>Resize the array</summary>
        /// <param name="size0">The new size of array with 1 dimension(DataSize0)</param>
        public void Resize(long size0)
        {
            // The trailing sizes are kept as they are; only the first dimension changes.
            long size1 = DataSize1, size2 = DataSize2, size3 = DataSize3;
            // An array of size zero has no data to keep, so it is rebuilt by Init with the new
            // first size and the old trailing sizes.
            if (DataSize0 == 0)
            {
                Init(dimensions, size0, size1, size2, size3);
                return;
            }
            // c0 and es0 are computed as in Init, for the new size: the chunk count rounded up and
            // the length of the new last chunk.
            long c0 = size0 / DataChunkSize;
            if ((double)size0 / (double)DataChunkSize != size0 / DataChunkSize)
                ++c0;
            if (c0 <= 0)
                c0 = 1;
            long es0 = size0 % DataChunkSize;
            if (es0 == 0 && size0 > 0)
                es0 = DataChunkSize;
            if (dimensions == 1)
            {
                // c00 serves as the old chunk count; it is the size DSMatrix.GetSize reports for
                // dimension 0 of the old chunk list.
                long c00 = DSMatrix.GetSize<T>(row_array1, 0);
                T[][] rows_1_new = new T[c0][];
                // Each new chunk before the last is filled in one of three ways: old chunks before
                // the old last one are shared by reference, not copied; slots beyond them get a
                // fresh full chunk unless empty chunks are enabled; the slot of the old last chunk
                // gets a full chunk holding a copy of its entries. With chunk size 5 and size 9 to
                // 12, chunk 0 is shared, chunk 1 is new with the old 4 entries copied, and the new
                // last chunk has 2 default entries.
                for (int i = 0; i < c0 - 1; i++)
                {
                    if (i < c00 - 1)
                        rows_1_new[i] = row_array1[i];
                    else if (!EnableEmptyChunks)
                        rows_1_new[i] = new T[DataChunkSize];
                    // The old last chunk can be shorter than DataChunkSize, so it is copied into a
                    // full-length chunk instead of being shared; in EnableEmptyChunks mode a null
                    // old chunk is passed over and its slot stays null.
                    if (i == (c00 - 1) && row_array1[c00 - 1] != null)
                    {
                        long s = DSMatrix.GetSize<T>(row_array1[c00 - 1], 0);
                        if (rows_1_new[i] == null)
                            rows_1_new[i] = new T[DataChunkSize];
                        for (int k = 0; k < s; k++)
                            rows_1_new[i][k] = row_array1[c00 - 1][k];
                    }
                }
                // The new last chunk gets its exact length es0; in EnableEmptyChunks mode it stays
                // null unless the block below copies old data into it.
                if (!EnableEmptyChunks)
                    rows_1_new[c0 - 1] = new T[es0];
                // When the chunk count is unchanged or smaller, the old chunk at the new last slot
                // is copied into the new last chunk, cut off at es0 when shrinking. Example: size 9
                // to 7 with chunk 5 copies 2 of the 4 old elements, and size 12 to 9 copies 4 of
                // the 5 elements of old chunk 1.
                if (c0 <= c00 && row_array1[c0 - 1] != null)
                {
                    long s = DSMatrix.GetSize<T>(row_array1[c0 - 1], 0);
                    if (rows_1_new[c0 - 1] == null)
                        rows_1_new[c0 - 1] = new T[es0];
                    for (int k = 0; k < s; k++)
                    {
                        if (k >= es0)
                            break;
                        rows_1_new[c0 - 1][k] = row_array1[c0 - 1][k];
                    }
                }

                // The old list is replaced only after all copying, and chunk 0 is cached again
                // because it may be a new array, as when an array with a single chunk grows or
                // shrinks.
                row_array1 = rows_1_new;
                if (c0 > 0)
                    row0_array1 = row_array1[0];
                else
                    row0_array1 = null;
            }
            else if (dimensions == 2)
            {
                if (ArrayType == 1)
                {
                    // Rectangular two-dimensional chunks follow the same plan, copying each old
                    // row across all DataSize1 columns.
                    long c00 = DSMatrix.GetSize<T[,]>(row_array2, 0);
                    T[][,] rows_2_new = new T[c0][,];
                    for (int i = 0; i < c0 - 1; i++)
                    {
                        if (i < c00 - 1)
                            rows_2_new[i] = row_array2[i];
                        else if (!EnableEmptyChunks)
                            rows_2_new[i] = new T[DataChunkSize, size1];
                        if (i == (c00 - 1) && row_array2[c00 - 1] != null)
                        {
                            long s = DSMatrix.GetSize<T>(row_array2[c00 - 1], 0);
                            if (rows_2_new[i] == null)
                                rows_2_new[i] = new T[DataChunkSize, size1];

                            for (int k = 0; k < s; k++)
                                for (int l = 0; l < size1; l++)
                                    rows_2_new[i][k, l] = row_array2[c00 - 1][k, l];
                        }
                    }
                    if (!EnableEmptyChunks)
                        rows_2_new[c0 - 1] = new T[es0, size1];
                    // When the chunk count does not grow, rows of the kept last chunk are copied
                    // only up to es0, so shrinking drops every row beyond the new size.
                    if (c0 <= c00 && row_array2[c0 - 1] != null)
                    {
                        long s = DSMatrix.GetSize<T>(row_array2[c0 - 1], 0);
                        if (rows_2_new[c0 - 1] == null)
                            rows_2_new[c0 - 1] = new T[es0, size1];

                        for (int k = 0; k < s; k++)
                        {
                            if (k >= es0)
                                break;
                            for (int l = 0; l < size1; l++)
                                rows_2_new[c0 - 1][k, l] = row_array2[c0 - 1][k, l];
                        }
                    }
                    row_array2 = rows_2_new;
                    if (c0 > 0)
                        row0_array2 = row_array2[0];
                    else
                        row0_array2 = null;
                }
                else if (ArrayType == 2)
                {
                    // In the jagged layout the shared chunks keep their row arrays, while rows of
                    // the old last chunk are copied element by element, so the new chunk gets row
                    // arrays of its own.
                    long c00 = DSMatrix.GetSize<T>(roj_array2, 0);
                    T[][][] rows_2_new = new T[c0][][];
                    for (int i = 0; i < c0 - 1; i++)
                    {
                        if (i < c00 - 1)
                            rows_2_new[i] = roj_array2[i];
                        else if (!EnableEmptyChunks)
                            rows_2_new[i] = new T[DataChunkSize][];
                        if (i == c00 - 1 && roj_array2[c00 - 1] != null)
                        {
                            long s = DSMatrix.GetSize<T>(roj_array2[c00 - 1], 0);
                            if (rows_2_new[i] == null)
                                rows_2_new[i] = new T[DataChunkSize][];

                            // Only rows that were allocated are copied. SetArrayValue skips values
                            // equal to InvalidValue while their row is unallocated, so these stay
                            // unallocated in the new chunk.
                            for (int k = 0; k < s; k++)
                                for (int l = 0; l < size1; l++)
                                    if(roj_array2?[c00 - 1]?[k]!=null)
                                        this.SetArrayValue(rows_2_new[i], k, l, roj_array2[c00 - 1][k][l]);
                        }
                    }
                    if (!EnableEmptyChunks)
                        rows_2_new[c0 - 1] = new T[es0][];
                    // For the new last chunk, rows at or past es0 are not copied, and a null old
                    // row stays null in the new chunk because its elements are passed over.
                    if (c0 <= c00 && roj_array2[c0 - 1] != null)
                    {
                        long s = DSMatrix.GetSize<T>(roj_array2[c0 - 1], 0);
                        if (rows_2_new[c0 - 1] == null)
                            rows_2_new[c0 - 1] = new T[es0][];

                        for (int k = 0; k < s; k++)
                        {
                            if (k >= es0)
                                break;
                            for (int l = 0; l < size1; l++)
                                if (roj_array2?[c0 - 1]?[k] != null)
                                    this.SetArrayValue(rows_2_new[c0 - 1], k, l, roj_array2[c0 - 1][k][l]);
                        }
                    }
                    roj_array2 = rows_2_new;
                    if (c0 > 0)
                        roj0_array2 = roj_array2[0];
                    else
                        roj0_array2 = null;
                }
            }
            else if (dimensions == 3)
            {
                if (ArrayType == 1)
                {
                    // Three-dimensional rectangular chunks follow the same plan, copying each
                    // [row, l, m] element of the rows kept.
                    long c00 = DSMatrix.GetSize<T[,,]>(row_array3, 0);
                    T[][,,] rows_3_new = new T[c0][,,];
                    for (int i = 0; i < c0 - 1; i++)
                    {
                        if (i < c00 - 1)
                            rows_3_new[i] = row_array3[i];
                        else if (!EnableEmptyChunks)
                            rows_3_new[i] = new T[DataChunkSize, size1, size2];
                        if (i == (c00 - 1) && row_array3[c00 - 1] != null)
                        {
                            long s = DSMatrix.GetSize<T>(row_array3[c00 - 1], 0);
                            if (rows_3_new[i] == null)
                                rows_3_new[i] = new T[DataChunkSize, size1, size2];
                            for (int k = 0; k < s; k++)
                                for (int l = 0; l < size1; l++)
                                    for (int m = 0; m < size2; m++)
                                        rows_3_new[i][k, l, m] = row_array3[c00 - 1][k, l, m];
                        }
                    }
                    if (!EnableEmptyChunks)
                        rows_3_new[c0 - 1] = new T[es0, size1, size2];
                    if (c0 <= c00 && row_array3[c0 - 1] != null)
                    {
                        long s = DSMatrix.GetSize<T>(row_array3[c0 - 1], 0);
                        if (rows_3_new[c0 - 1] == null)
                            rows_3_new[c0 - 1] = new T[es0, size1, size2];
                        for (int k = 0; k < s; k++)
                        {
                            if (k >= es0)
                                break;
                            for (int l = 0; l < size1; l++)
                                for (int m = 0; m < size2; m++)
                                    rows_3_new[c0 - 1][k, l, m] = row_array3[c0 - 1][k, l, m];
                        }
                    }
                    row_array3 = rows_3_new;
                    if (c0 > 0)
                        row0_array3 = row_array3[0];
                    else
                        row0_array3 = null;
                }
                else if (ArrayType == 2)
                {
                    // The jagged three-dimensional copy checks each [k][l] array before reading
                    // it, so only arrays that exist are copied, one element at a time through
                    // SetArrayValue, which creates the matching arrays in the new chunk.
                    long c00 = DSMatrix.GetSize<T>(roj_array3, 0);
                    T[][][][] rows_3_new = new T[c0][][][];
                    for (int i = 0; i < c0 - 1; i++)
                    {
                        if (i < c00 - 1)
                            rows_3_new[i] = roj_array3[i];
                        else if (!EnableEmptyChunks)
                            rows_3_new[i] = new T[DataChunkSize][][];
                        if (i == (c00 - 1) && roj_array3[c00 - 1] != null)
                        {
                            long s = DSMatrix.GetSize<T>(roj_array3[c00 - 1], 0);
                            if (rows_3_new[i] == null)
                                rows_3_new[i] = new T[DataChunkSize][][];
                            for (int k = 0; k < s; k++)
                                for (int l = 0; l < size1; l++)
                                    for (int m = 0; m < size2; m++)
                                        if (roj_array3?[c00 - 1]?[k]?[l] != null)
                                            this.SetArrayValue(rows_3_new[i], k, l, m, roj_array3[c00 - 1][k][l][m]);
                        }
                    }
                    if (!EnableEmptyChunks)
                        rows_3_new[c0 - 1] = new T[es0][][];
                    if (c0 <= c00 && roj_array3[c0 - 1] != null)
                    {
                        long s = DSMatrix.GetSize<T>(roj_array3[c0 - 1], 0);
                        if (rows_3_new[c0 - 1] == null)
                            rows_3_new[c0 - 1] = new T[es0][][];
                        for (int k = 0; k < s; k++)
                        {
                            if (k >= es0)
                                break;
                            for (int l = 0; l < size1; l++)
                                for (int m = 0; m < size2; m++)
                                    if (roj_array3?[c0 - 1]?[k]?[l] != null)
                                        this.SetArrayValue(rows_3_new[c0 - 1], k, l, m, roj_array3[c0 - 1][k][l][m]);
                        }
                    }
                    roj_array3 = rows_3_new;
                    if (c0 > 0)
                        roj0_array3 = roj_array3[0];
                    else
                        roj0_array3 = null;
                }
            }
            else if (dimensions == 4)
            {
                if (ArrayType == 2)
                {
                    // Four-dimensional jagged chunks are copied the same way, element by element
                    // wherever the old [k][l][m] array exists.
                    long c00 = DSMatrix.GetSize<T[]>(roj_array4, 0);
                    T[][][][][] rows_4_new = new T[c0][][][][];
                    for (int i = 0; i < c0 - 1; i++)
                    {
                        if (i < c00 - 1)
                            rows_4_new[i] = roj_array4[i];
                        else if (!EnableEmptyChunks)
                            rows_4_new[i] = new T[DataChunkSize][][][];
                        if (i == (c00 - 1) && roj_array4[c00 - 1] != null)
                        {
                            long s = DSMatrix.GetSize<T>(roj_array4[c00 - 1], 0);
                            if (rows_4_new[i] == null)
                                rows_4_new[i] = new T[DataChunkSize][][][];
                            for (int k = 0; k < s; k++)
                                for (int l = 0; l < size1; l++)
                                    for (int m = 0; m < size2; m++)
                                        for (int n = 0; n < size3; n++)
                                            if (roj_array4?[c00 - 1]?[k]?[l]?[m] != null)
                                                this.SetArrayValue(rows_4_new[i], k, l, m, n, roj_array4[c00 - 1][k][l][m][n]);
                        }
                    }
                    if (!EnableEmptyChunks)
                        rows_4_new[c0 - 1] = new T[es0][][][];
                    if (c0 <= c00 && roj_array4[c0 - 1] != null)
                    {
                        long s = DSMatrix.GetSize<T>(roj_array4[c0 - 1], 0);
                        if (rows_4_new[c0 - 1] == null)
                            rows_4_new[c0 - 1] = new T[es0][][][];
                        for (int k = 0; k < s; k++)
                        {
                            if (k >= es0)
                                break;
                            for (int l = 0; l < size1; l++)
                                for (int m = 0; m < size2; m++)
                                    for (int n = 0; n < size3; n++)
                                        if (roj_array4?[c0 - 1]?[k]?[l]?[m] != null)
                                            this.SetArrayValue(rows_4_new[c0 - 1], k, l, m, n, roj_array4[c0 - 1][k][l][m][n]);
                        }
                    }
                    roj_array4 = rows_4_new;
                    if (c0 > 0)
                        roj0_array4 = roj_array4[0];
                    else
                        roj0_array4 = null;
                }
            }
            // DataSize0 is set last; the setters compute the length of a newly allocated last
            // chunk from it in EnableEmptyChunks mode, so it has to match the chunk list built
            // above.
            DataSize0 = (int)size0;
        }
        /// <summary>
        /// Wraps an existing one-dimensional array as the single chunk by reference, so writes
        /// through this DSArray change d and the reverse. DataChunkSize becomes int.MaxValue, so
        /// every index up to the int range lies in chunk 0 and, with EnableEmptyChunks off, goes
        /// through the cached first chunk.
        /// </summary>
        public void Init(T[] d)
        {
            DataChunkSize = int.MaxValue;
            // The length comes from DSMatrix.GetSize for dimension 0; a negative result is clamped
            // to 0.
            long size0 = DSMatrix.GetSize<T>(d, 0);
            if (size0 < 0)
                size0 = 0;
            dimensions = 1;
            this.ArrayType = 1;
            long c0 = size0 / DataChunkSize;
            if ((double)size0 / (double)DataChunkSize != size0 / DataChunkSize)
                ++c0;
            if (c0 <= 0)
                c0 = 1;
            long es0 = size0 % DataChunkSize;
            if (es0 == 0 && size0 > 0)
                es0 = DataChunkSize;
            row_array1 = new T[1][];
            row_array1[0] = d;
            row0_array1 = row_array1[0];
            DataSize0 = (int)size0;
        }
        /// <summary>
        /// Wraps a rectangular two-dimensional array by reference as the single chunk of the
        /// rectangular layout, and takes DataSize0 and DataSize1 from its two dimensions.
        /// </summary>
        public void Init(T[,] d)
        {
            DataChunkSize = int.MaxValue;
            long size0 = DSMatrix.GetSize<T>(d, 0);
            if (size0 < 0)
                size0 = 0;
            dimensions = 2;
            this.ArrayType = 1;
            long c0 = size0 / DataChunkSize;
            if ((double)size0 / (double)DataChunkSize != size0 / DataChunkSize)
                ++c0;
            if (c0 <= 0)
                c0 = 1;
            long es0 = size0 % DataChunkSize;
            if (es0 == 0 && size0 > 0)
                es0 = DataChunkSize;
            if (ArrayType == 1)
            {
                row_array2 = new T[1][,];
                row_array2[0] = d;
                row0_array2 = row_array2[0];
            }
            else if (ArrayType == 2)
            {
                roj_array2 = new T[1][][];
                roj_array2[0] = d != null ? Accord.Math.Matrix.ToJagged<T>(d, false) : null;
                roj0_array2 = roj_array2[0];
            }
            DataSize0 = (int)size0;
            DataSize1 = DSMatrix.GetSize<T>(d, 1);
        }
        /// <summary>
        /// Wraps a rectangular three-dimensional array by reference in the same way; DataSize1 and
        /// DataSize2 come from its second and third dimensions.
        /// </summary>
        public void Init(T[,,] d)
        {
            DataChunkSize = int.MaxValue;
            long size0 = DSMatrix.GetSize<T>(d, 0);
            if (size0 < 0)
                size0 = 0;
            dimensions = 3;
            this.ArrayType = 1;
            long c0 = size0 / DataChunkSize;
            if ((double)size0 / (double)DataChunkSize != size0 / DataChunkSize)
                ++c0;
            if (c0 <= 0)
                c0 = 1;
            long es0 = size0 % DataChunkSize;
            if (es0 == 0 && size0 > 0)
                es0 = DataChunkSize;
            if (ArrayType == 1)
            {
                row_array3 = new T[1][,,];
                row_array3[0] = d;
                row0_array3 = row_array3[0];
            }
            else if (ArrayType == 2)
            {
                roj_array3 = new T[1][][][];
                roj0_array3 = roj_array3[0];
            }
            DataSize0 = (int)size0;
            DataSize1 = DSMatrix.GetSize<T>(d, 1);
            DataSize2 = DSMatrix.GetSize<T>(d, 2);
        }
        /// <summary>
        /// Wraps a four-level jagged array by reference as the single chunk of the four-dimensional
        /// layout. Its sizes are read through DSMatrix.GetSize for each level, and the inner arrays
        /// are used as they are, so a null inner array reads back as InvalidValue.
        /// </summary>
        public void Init(T[][][][] d)
        {
            DataChunkSize = int.MaxValue;
            long size0 = DSMatrix.GetSize<T>(d, 0);
            if (size0 < 0)
                size0 = 0;
            dimensions = 4;
            this.ArrayType = 2;
            long c0 = size0 / DataChunkSize;
            if ((double)size0 / (double)DataChunkSize != size0 / DataChunkSize)
                ++c0;
            if (c0 <= 0)
                c0 = 1;
            long es0 = size0 % DataChunkSize;
            if (es0 == 0 && size0 > 0)
                es0 = DataChunkSize;
            if (ArrayType == 2)
            {
                roj_array4 = new T[1][][][][];
                roj_array4[0] = d;
                roj0_array4 = roj_array4[0];
            }
            DataSize0 = (int)size0;
            DataSize1 = DSMatrix.GetSize<T>(d, 1);
            DataSize2 = DSMatrix.GetSize<T>(d, 2);
            DataSize3 = DSMatrix.GetSize<T>(d, 3);
        }
        /// <summary>
        /// Splits a first index into chunk number and offset; indexes below DataChunkSize skip the
        /// division. With chunk size 5, index 12 gives chunk 2 and offset 2.
        /// </summary>
        public void GetChunkIndex(long index, out long chunk, out long index0)
        {
            if (index < DataChunkSize)
            {
                chunk = 0;
                index0 = index;
                return;
            }
            chunk = index / DataChunkSize;
            index0 = index % DataChunkSize;
        }
        /// <summary>
        /// Reads the element at this first index with every trailing index 0: column 0 of a
        /// two-dimensional array, element [index, 0, 0] of a three-dimensional one. The setter
        /// forwards to the four-index setter with zeros.
        /// </summary>
        public T this[int index]
        {
            get
            {
                long chunk = 0, index0 = 0;
                // In EnableEmptyChunks mode any chunk may be null, so the chunk list and the chunk
                // are checked first; a chunk number past the list or a null chunk reads as
                // InvalidValue, and the cached chunk 0 is not used.
                if (EnableEmptyChunks)
                {
                    chunk = index / DataChunkSize;
                    index0 = index % DataChunkSize;
                    if (this.ArrayType == 1)
                    {
                        if (dimensions == 1)
                        {
                            if (row_array1 == null || row_array1.Length <= chunk )
                                return this.InvalidValue;
                            if (row_array1[chunk] == null)
                                return this.InvalidValue;
                            return row_array1[chunk][index0];
                        }
                        else if(dimensions == 2)
                        {
                            if (row_array2 == null || row_array2.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array2[chunk] == null)
                                return this.InvalidValue;
                            return row_array2[chunk][index0, 0];
                        }
                        else if (dimensions == 3)
                        {
                            if (row_array3 == null || row_array3.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array3[chunk] == null)
                                return this.InvalidValue;
                            return row_array3[chunk][index0, 0, 0];
                        }
                    }
                    else if(this.ArrayType == 2)
                    {
                        // One-dimensional arrays use row_array1 in both layouts.
                        if (dimensions == 1)
                        {
                            if (row_array1 == null || row_array1.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array1[chunk] == null)
                                return this.InvalidValue;
                            return row_array1[chunk][index0];
                        }
                        else if (dimensions == 2)
                        {
                            if (roj_array2 == null || roj_array2.Length <= chunk)
                                return this.InvalidValue;
                            // Jagged arrays are checked down to the array that holds the element,
                            // so a row never written reads as InvalidValue instead of throwing.
                            if (roj_array2[chunk]?[index0] == null)
                                return this.InvalidValue;
                            return roj_array2[chunk][index0][0];
                        }
                        else if (dimensions == 3)
                        {
                            if (roj_array3 == null || roj_array3.Length <= chunk)
                                return this.InvalidValue;
                            if (roj_array3[chunk]?[index0]?[0] == null)
                                return this.InvalidValue;
                            return roj_array3[chunk][index0][0][0];
                        }
                        else if (dimensions == 4)
                        {
                            if (roj_array4 == null || roj_array4.Length <= chunk)
                                return this.InvalidValue;
                            if (roj_array4[chunk]?[index0]?[0]?[0] == null)
                                return this.InvalidValue;
                            return roj_array4[chunk][index0][0][0][0];
                        }
                    }
                    // Reached when dimensions and ArrayType match none of the layouts above.
                    throw new ArgumentException();
                }
                // Without empty chunks, chunk 0 was allocated by Init or Resize, so indexes below
                // DataChunkSize read from the cached first chunk without any division.
                if (index < DataChunkSize)
                {
                    if (this.ArrayType == 1)
                    {
                        if (dimensions == 1)
                            return row0_array1[index];
                        else if (dimensions == 2)
                            return row0_array2[index, 0];
                        else if (dimensions == 3)
                            return row0_array3[index, 0, 0];
                    }
                    else if (this.ArrayType == 2)
                    {
                        if (dimensions == 1)
                            return row0_array1[index];
                        else if (dimensions == 2)
                        {
                            // Even with every chunk allocated, jagged rows start null, so a
                            // missing row returns InvalidValue.
                            if (roj0_array2[index] == null)
                                return this.InvalidValue;
                            return roj0_array2[index][0];
                        }
                        else if (dimensions == 3)
                        {
                            if(roj0_array3[index]?[0] == null)
                                return this.InvalidValue;
                            return roj0_array3[index][0][0];
                        }
                        else if (dimensions == 4)
                        {
                            if (roj0_array4[index]?[0]?[0] == null)
                                return this.InvalidValue;
                            return roj0_array4[index][0][0][0];
                        }
                    }
                    throw new ArgumentException();
                }

                // Indexes at or past DataChunkSize are split into chunk and offset; with chunk
                // size 5, index 7 reads chunk 1 at offset 2.
                chunk = index / DataChunkSize;
                index0 = index % DataChunkSize;
                if(this.ArrayType == 1)
                {
                    if (dimensions == 1)
                    {
                        return row_array1[chunk][index0];
                    }
                    else if (dimensions == 2)
                        return row_array2[chunk][index0, 0];
                    else if (dimensions == 3)
                        return row_array3[chunk][index0, 0, 0];
                }
                else if(this.ArrayType == 2)
                {
                    if (dimensions == 1)
                    {
                        return row_array1[chunk][index0];
                    }
                    else if (dimensions == 2)
                    {
                        if (roj_array2[chunk]?[index0] == null)
                            return this.InvalidValue;
                        return roj_array2[chunk][index0][0];
                    }
                    else if (dimensions == 3)
                    {
                        if (roj_array3[chunk]?[index0]?[0] == null)
                            return this.InvalidValue;
                        return roj_array3[chunk][index0][0][0];
                    }
                    else if (dimensions == 4)
                    {
                        if (roj_array4[chunk]?[index0]?[0]?[0] == null)
                            return this.InvalidValue;
                        return roj_array4[chunk][index0][0][0][0];
                    }
                }
                throw new ArgumentException();
            }
            set
            {
                this[index, 0, 0, 0] = value;
            }
        }
        /// <summary>
        /// Same lookup as the int indexer but with a long first index; the trailing indexes are
        /// again 0, and the setter forwards to the four-index setter.
        /// </summary>
        public T this[long index]
        {
            get
            {
                long chunk = 0, index0 = 0;
                if (EnableEmptyChunks)
                {
                    chunk = index / DataChunkSize;
                    index0 = index % DataChunkSize;
                    if (this.ArrayType == 1)
                    {
                        if (dimensions == 1)
                        {
                            if (row_array1 == null || row_array1.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array1[chunk] == null)
                                return this.InvalidValue;
                            return row_array1[chunk][index0];
                        }
                        else if (dimensions == 2)
                        {
                            if (row_array2 == null || row_array2.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array2[chunk] == null)
                                return this.InvalidValue;
                            return row_array2[chunk][index0, 0];
                        }
                        else if (dimensions == 3)
                        {
                            if (row_array3 == null || row_array3.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array3[chunk] == null)
                                return this.InvalidValue;
                            return row_array3[chunk][index0, 0, 0];
                        }
                    }
                    else if (this.ArrayType == 2)
                    {
                        if (dimensions == 1)
                        {
                            if (row_array1 == null || row_array1.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array1[chunk] == null)
                                return this.InvalidValue;
                            return row_array1[chunk][index0];
                        }
                        else if (dimensions == 2)
                        {
                            if (roj_array2 == null || roj_array2.Length <= chunk)
                                return this.InvalidValue;
                            if (roj_array2[chunk]?[index0] == null)
                                return this.InvalidValue;
                            return roj_array2[chunk][index0][0];
                        }
                        else if (dimensions == 3)
                        {
                            if (roj_array3 == null || roj_array3.Length <= chunk)
                                return this.InvalidValue;
                            if (roj_array3[chunk]?[index0]?[0] == null)
                                return this.InvalidValue;
                            return roj_array3[chunk][index0][0][0];
                        }
                        else if (dimensions == 4)
                        {
                            if (roj_array4 == null || roj_array4.Length <= chunk)
                                return this.InvalidValue;
                            if (roj_array4[chunk]?[index0]?[0]?[0] == null)
                                return this.InvalidValue;
                            return roj_array4[chunk][index0][0][0][0];
                        }
                    }
                    throw new ArgumentException();
                }
                if (index < DataChunkSize)
                {
                    if (this.ArrayType == 1)
                    {
                        if (dimensions == 1)
                            return row0_array1[index];
                        else if (dimensions == 2)
                            return row0_array2[index, 0];
                        else if (dimensions == 3)
                            return row0_array3[index, 0, 0];
                    }
                    else if (this.ArrayType == 2)
                    {
                        if (dimensions == 1)
                            return row0_array1[index];
                        else if (dimensions == 2)
                        {
                            if (roj0_array2[index] == null)
                                return this.InvalidValue;
                            return roj0_array2[index][0];
                        }
                        else if (dimensions == 3)
                        {
                            if (roj0_array3[index]?[0] == null)
                                return this.InvalidValue;
                            return roj0_array3[index][0][0];
                        }
                        else if (dimensions == 4)
                        {
                            if (roj0_array4[index]?[0]?[0] == null)
                                return this.InvalidValue;
                            return roj0_array4[index][0][0][0];
                        }
                    }
                    throw new ArgumentException();
                }

                chunk = index / DataChunkSize;
                index0 = index % DataChunkSize;
                if (this.ArrayType == 1)
                {
                    if (dimensions == 1)
                    {
                        return row_array1[chunk][index0];
                    }
                    else if (dimensions == 2)
                        return row_array2[chunk][index0, 0];
                    else if (dimensions == 3)
                        return row_array3[chunk][index0, 0, 0];
                }
                else if (this.ArrayType == 2)
                {
                    if (dimensions == 1)
                    {
                        return row_array1[chunk][index0];
                    }
                    else if (dimensions == 2)
                    {
                        if (roj_array2[chunk]?[index0] == null)
                            return this.InvalidValue;
                        return roj_array2[chunk][index0][0];
                    }
                    else if (dimensions == 3)
                    {
                        if (roj_array3[chunk]?[index0]?[0] == null)
                            return this.InvalidValue;
                        return roj_array3[chunk][index0][0][0];
                    }
                    else if (dimensions == 4)
                    {
                        if (roj_array4[chunk]?[index0]?[0]?[0] == null)
                            return this.InvalidValue;
                        return roj_array4[chunk][index0][0][0][0];
                    }
                }
                throw new ArgumentException();
            }
            set
            {
                this[index, 0, 0, 0] = value;
            }
        }
        /// <summary>
        /// Two-index access forwards to the four-index indexer with the unused indexes set to 0.
        /// </summary>
        public T this[long index0, long index1]
        {
            get
            {
                return this[index0, index1, 0, 0];
            }
            set
            {
                this[index0, index1, 0, 0] = value;
            }
        }
        public T this[long index0, long index1, long index2]
        {
            get
            {
                return this[index0, index1, index2, 0];
            }
            set
            {
                this[index0, index1, index2, 0] = value;
            }
        }

        /// <summary>
        /// Central element access. The first index is split into chunk and offset, the remaining
        /// indexes address the element inside the chunk, and the path is chosen by ArrayType, then
        /// by EnableEmptyChunks, then by whether the first index lies in chunk 0. Indexes beyond
        /// the dimension count are ignored, so for a two-dimensional array index2 and index3 have
        /// no effect.
        /// </summary>
        public T this[long index, long index1, long index2, long index3]
        {
            get
            {
                if (this.ArrayType == 1)
                {
                    long chunk = 0, index0 = 0;
                    // Empty-chunk reads: a chunk number past the list or a null chunk gives
                    // InvalidValue; otherwise the rectangular chunk is indexed with the offset and
                    // the trailing indexes.
                    if (EnableEmptyChunks)
                    {
                        chunk = index / DataChunkSize;
                        index0 = index % DataChunkSize;
                        if (dimensions == 1)
                        {
                            if (row_array1 == null || row_array1.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array1[chunk] == null)
                                return this.InvalidValue;
                            return row_array1[chunk][index0];
                        }
                        else if (dimensions == 2)
                        {
                            if (row_array2 == null || row_array2.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array2[chunk] == null)
                                return this.InvalidValue;
                            return row_array2[chunk][index0, index1];
                        }
                        else if (dimensions == 3)
                        {
                            if (row_array3 == null || row_array3.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array3[chunk] == null)
                                return this.InvalidValue;
                            return row_array3[chunk][index0, index1, index2];
                        }
                        throw new ArgumentException();
                    }
                    // Chunk 0 is read through the cached row0 arrays with the first index used
                    // directly as the offset.
                    if (index < DataChunkSize)
                    {
                        if (dimensions == 1)
                            return row0_array1[index];
                        else if (dimensions == 2)
                            return row0_array2[index, index1];
                        else if (dimensions == 3)
                            return row0_array3[index, index1, index2];
                        throw new ArgumentException();
                    }
                    chunk = index / DataChunkSize;
                    index0 = index % DataChunkSize;
                    if (dimensions == 1)
                    {
                        return row_array1[chunk][index0];
                    }
                    else if (dimensions == 2)
                        return row_array2[chunk][index0, index1];
                    else if (dimensions == 3)
                        return row_array3[chunk][index0, index1, index2];
                    throw new ArgumentException();
                }
                else if (this.ArrayType == 2)
                {
                    long chunk = 0, index0 = 0;
                    // For jagged chunks every intermediate array is checked before the element is
                    // read, so any level not yet created reads as InvalidValue; for four
                    // dimensions the check reaches [chunk][index0][index1][index2].
                    if (EnableEmptyChunks)
                    {
                        chunk = index / DataChunkSize;
                        index0 = index % DataChunkSize;
                        if (dimensions == 1)
                        {
                            if (row_array1 == null || row_array1.Length <= chunk)
                                return this.InvalidValue;
                            if (row_array1[chunk] == null)
                                return this.InvalidValue;
                            return row_array1[chunk][index0];
                        }
                        else if (dimensions == 2)
                        {
                            if (roj_array2 == null || roj_array2.Length <= chunk)
                                return this.InvalidValue;
                            if (roj_array2[chunk]?[index0] == null)
                                return this.InvalidValue;
                            return roj_array2[chunk][index0][index1];
                        }
                        else if (dimensions == 3)
                        {
                            if (roj_array3 == null || roj_array3.Length <= chunk)
                                return this.InvalidValue;
                            if (roj_array3[chunk]?[index0]?[index1] == null)
                                return this.InvalidValue;
                            return roj_array3[chunk][index0][index1][index2];
                        }
                        else if (dimensions == 4)
                        {
                            if (roj_array4 == null || roj_array4.Length <= chunk)
                                return this.InvalidValue;
                            if (roj_array4?[chunk]?[index0]?[index1]?[index2] == null)
                                return this.InvalidValue;
                            return roj_array4[chunk][index0][index1][index2][index3];
                        }
                        throw new ArgumentException();
                    }
                    // Without empty chunks the chunks exist but jagged rows may not, so the same
                    // null checks run on the cached chunk 0.
                    if (index < DataChunkSize)
                    {
                        if (dimensions == 1)
                            return row0_array1[index];
                        else if (dimensions == 2)
                        {
                            if (roj0_array2[index] == null)
                                return this.InvalidValue;
                            return roj0_array2[index][index1];
                        }
                        else if (dimensions == 3)
                        {
                            if (roj0_array3[index]?[index1] == null)
                                return this.InvalidValue;
                            return roj0_array3[index][index1][index2];
                        }
                        else if (dimensions == 4)
                        {
                            if (roj0_array4[index]?[index1]?[index2] == null)
                                return this.InvalidValue;
                            return roj0_array4[index][index1][index2][index3];
                        }
                        throw new ArgumentException();
                    }
                    chunk = index / DataChunkSize;
                    index0 = index % DataChunkSize;
                    if (dimensions == 1)
                    {
                        return row_array1[chunk][index0];
                    }
                    else if (dimensions == 2)
                    {
                        if (roj_array2[chunk]?[index0] == null)
                            return this.InvalidValue;
                        return roj_array2[chunk][index0][index1];
                    }
                    else if (dimensions == 3)
                    {
                        if (roj_array3[chunk]?[index0]?[index1] == null)
                            return this.InvalidValue;
                        return roj_array3[chunk][index0][index1][index2];
                    }
                    else if (dimensions == 4)
                    {
                        if (roj_array4?[chunk]?[index0]?[index1]?[index2] == null)
                            return this.InvalidValue;
                        return roj_array4[chunk][index0][index1][index2][index3];
                    }
                    throw new ArgumentException();
                }
                throw new ArgumentException();
            }
            set
            {
                // Writes follow the same dispatch as the getter: layout first, then
                // EnableEmptyChunks, then whether the first index lies in chunk 0.
                if (this.ArrayType == 1)
                {
                    long chunk = 0, index0 = 0;
                    // In EnableEmptyChunks mode a null chunk is created on the first write of a
                    // value that is neither null nor InvalidValue, before the value is stored in
                    // it.
                    if (EnableEmptyChunks)
                    {
                        chunk = index / DataChunkSize;
                        index0 = index % DataChunkSize;
                        if (dimensions == 1)
                        {
                            if (row_array1.Length <= chunk)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == row_array1.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    this.row_array1[chunk] = new T[es0];
                                }
                                else
                                    row_array1[chunk] = new T[DataChunkSize];
                            }
                            else if (row_array1[chunk] == null)
                            {
                                // Writing null or InvalidValue to a missing chunk returns early,
                                // so nothing is allocated and reading the element back still gives
                                // InvalidValue.
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                // The last chunk is allocated at the length implied by DataSize0,
                                // every other chunk at full length. With chunk size 5 and
                                // DataSize0 12, a write to index 11 creates chunk 2 with 2 entries
                                // and stores the value at offset 1.
                                if (chunk == row_array1.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    row_array1[chunk] = new T[es0];
                                }
                                else
                                    row_array1[chunk] = new T[DataChunkSize];
                            }
                            row_array1[chunk][index0] = value;
                            return;
                        }
                        else if (dimensions == 2)
                        {
                            if (row_array2.Length <= chunk)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == row_array2.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    this.row_array2[chunk] = new T[es0, DataSize1];
                                }
                                else
                                    row_array2[chunk] = new T[DataChunkSize, DataSize1];
                            }
                            else if (row_array2[chunk] == null)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                // A rectangular chunk is allocated whole, with DataSize1 columns
                                // for every row, so one valid write into a two-dimensional chunk
                                // reserves the full block.
                                if (chunk == row_array2.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    row_array2[chunk] = new T[es0, DataSize1];
                                }
                                else
                                    row_array2[chunk] = new T[DataChunkSize, DataSize1];
                            }
                            row_array2[chunk][index0, index1] = value;
                            return;
                        }
                        else if (dimensions == 3)
                        {
                            if (row_array3.Length <= chunk)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == row_array3.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    this.row_array3[chunk] = new T[es0, DataSize1, DataSize2];
                                }
                                else
                                    row_array3[chunk] = new T[DataChunkSize, DataSize1, DataSize2];
                            }
                            else if (row_array3[chunk] == null)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == row_array3.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    row_array3[chunk] = new T[es0, DataSize1, DataSize2];
                                }
                                else
                                    row_array3[chunk] = new T[DataChunkSize, DataSize1, DataSize2];
                            }
                            row_array3[chunk][index0, index1, index2] = value;
                            return;
                        }
                    }
                    // Without empty chunks the value goes straight into the allocated chunk, into
                    // chunk 0 through its cache.
                    if (index < DataChunkSize)
                    {
                        if (dimensions == 1)
                            row0_array1[index] = value;
                        else if (dimensions == 2)
                            row0_array2[index, index1] = value;
                        else if (dimensions == 3)
                            row0_array3[index, index1, index2] = value;
                        return;
                    }
                    chunk = index / DataChunkSize;
                    index0 = index % DataChunkSize;
                    if (dimensions == 1)
                    {
                        row_array1[chunk][index0] = value;
                        return;
                    }
                    else if (dimensions == 2)
                    {
                        row_array2[chunk][index0, index1] = value;
                        return;
                    }
                    else if (dimensions == 3)
                    {
                        row_array3[chunk][index0, index1, index2] = value;
                        return;
                    }
                    return;
                }
                else if (this.ArrayType == 2)
                {
                    long chunk = 0, index0 = 0;
                    if (EnableEmptyChunks)
                    {
                        chunk = index / DataChunkSize;
                        index0 = index % DataChunkSize;
                        if (dimensions == 1)
                        {
                            if (row_array1.Length <= chunk)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == row_array1.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    this.row_array1[chunk] = new T[es0];
                                }
                                else
                                    row_array1[chunk] = new T[DataChunkSize];
                            }
                            else if (row_array1[chunk] == null)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == row_array1.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    row_array1[chunk] = new T[es0];
                                }
                                else
                                    row_array1[chunk] = new T[DataChunkSize];
                            }
                            row_array1[chunk][index0] = value;
                            return;
                        }
                        else if (dimensions == 2)
                        {
                            if (roj_array2.Length <= chunk)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == roj_array2.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    this.roj_array2[chunk] = new T[es0][];
                                }
                                else
                                    roj_array2[chunk] = new T[DataChunkSize][];
                            }
                            else if (roj_array2[chunk] == null)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                // For jagged chunks only the array of row references is created
                                // here; SetArrayValue then adds the rows below it.
                                if (chunk == roj_array2.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    roj_array2[chunk] = new T[es0][];
                                }
                                else
                                    roj_array2[chunk] = new T[DataChunkSize][];
                            }
                            // Jagged writes go through SetArrayValue, which allocates missing
                            // inner rows and ignores InvalidValue for a row not yet allocated.
                            SetArrayValue(roj_array2[chunk], index0, index1, value);
                            return;
                        }
                        else if (dimensions == 3)
                        {
                            if (roj_array3.Length <= chunk)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == roj_array3.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    this.roj_array3[chunk] = new T[es0][][];
                                }
                                else
                                    roj_array3[chunk] = new T[DataChunkSize][][];
                            }
                            else if (roj_array3[chunk] == null)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == roj_array3.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    roj_array3[chunk] = new T[es0][][];
                                }
                                else
                                    roj_array3[chunk] = new T[DataChunkSize][][];
                            }
                            SetArrayValue(roj_array3[chunk], index0, index1, index2, value);
                            return;
                        }
                        else if (dimensions == 4)
                        {
                            if (roj_array4.Length <= chunk)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == roj_array4.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    this.roj_array4[chunk] = new T[es0][][][];
                                }
                                else
                                    roj_array4[chunk] = new T[DataChunkSize][][][];
                            }
                            else if (roj_array4[chunk] == null)
                            {
                                if (value == null || value.Equals(this.InvalidValue))
                                    return;
                                if (chunk == roj_array4.Length - 1)
                                {
                                    int es0 = this.DataSize0 % DataChunkSize;
                                    if (es0 == 0 && DataSize0 > 0)
                                        es0 = DataChunkSize;
                                    roj_array4[chunk] = new T[es0][][][];
                                }
                                else
                                    roj_array4[chunk] = new T[DataChunkSize][][][];
                            }
                            SetArrayValue(roj_array4[chunk], index0, index1, index2, index3, value);
                            return;
                        }
                    }
                    // Outside empty-chunk mode the chunk arrays exist, and SetArrayValue still
                    // creates any missing inner row before storing, or skips an invalid value for
                    // a row not yet created.
                    if (index < DataChunkSize)
                    {
                        if (dimensions == 1)
                            row0_array1[index] = value;
                        else if (dimensions == 2)
                            SetArrayValue(roj0_array2, index, index1, value);
                        else if (dimensions == 3)
                            SetArrayValue(roj0_array3, index, index1, index2, value);
                        else if (dimensions == 4)
                            SetArrayValue(roj0_array4, index, index1, index2, index3, value);
                        return;
                    }
                    chunk = index / DataChunkSize;
                    index0 = index % DataChunkSize;
                    if (dimensions == 1)
                    {
                        row_array1[chunk][index0] = value;
                        return;
                    }
                    else if (dimensions == 2)
                    {
                        SetArrayValue(roj_array2[chunk], index0, index1, value);
                        return;
                    }
                    else if (dimensions == 3)
                    {
                        SetArrayValue(roj_array3[chunk], index0, index1, index2, value);
                        return;
                    }
                    else if (dimensions == 4)
                    {
                        SetArrayValue(roj_array4[chunk], index0, index1, index2, index3, value);
                        return;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// A value counts as invalid when it is null or Equals InvalidValue. For a non-nullable
        /// value type only the Equals test can match, so with InvalidValue left at default(T),
        /// writing default(T) into a missing chunk or row is skipped.
        /// </summary>
        public bool IsInvalid(T v)
        {
            if (v == null || v.Equals(this.InvalidValue))
                return true;
            return false;
        }
        /// <summary>
        /// Writing InvalidValue or null into a row that does not exist yet is skipped, so the row
        /// stays unallocated. An existing element is overwritten with it, which clears the element.
        /// </summary>
        private void SetArrayValue(T[][] a, long i0, long i1, T v)
        {
            if (a[i0] == null && IsInvalid(v))
                return;
            if (a[i0] == null)
                a[i0] = new T[DataSize1];
            a[i0][i1] = v;
        }
        /// <summary>
        /// Three-level version: the skip test looks at a[i0][i1], the array that would hold v, so
        /// an invalid value is skipped even when a[i0] already exists; missing levels are created
        /// with DataSize1 and DataSize2 entries before the store.
        /// </summary>
        private void SetArrayValue(T[][][] a, long i0, long i1, long i2, T v)
        {
            if (a[i0]?[i1] == null && IsInvalid(v))
                return;
            if (a[i0] == null)
                a[i0] = new T[DataSize1][];
            if (a[i0][i1] == null)
                a[i0][i1] = new T[DataSize2];
            a[i0][i1][i2] = v;
        }
        /// <summary>
        /// Four-level version used for four-dimensional chunks; the levels get DataSize1, DataSize2
        /// and DataSize3 entries, and an invalid value is skipped while a[i0][i1][i2] is missing.
        /// </summary>
        private void SetArrayValue(T[][][][] a, long i0, long i1, long i2, long i3, T v)
        {
            if (a[i0]?[i1]?[i2] == null && IsInvalid(v))
                return;
            if (a[i0] == null)
                a[i0] = new T[DataSize1][][];
            if (a[i0][i1] == null)
                a[i0][i1] = new T[DataSize2][];
            if (a[i0][i1][i2] == null)
                a[i0][i1][i2] = new T[DataSize3];
            a[i0][i1][i2][i3] = v;
        }
        private void SetArrayValue(T[][][][][] a, long i0, long i1, long i2, long i3, long i4, T v)
        {
            if (a[i0]?[i1]?[i2]?[i3] == null && IsInvalid(v))
                return;
            if (a[i0] == null)
                a[i0] = new T[DataSize1][][][];
            if (a[i0][i1] == null)
                a[i0][i1] = new T[DataSize2][][];
            if (a[i0][i1][i2] == null)
                a[i0][i1][i2] = new T[DataSize3][];
            if (a[i0][i1][i2][i3] == null)
                a[i0][i1][i2][i3] = new T[1];
            a[i0][i1][i2][i3][i4] = v;
        }

        /// <summary>
        /// Returns the chunk list for the current layout and dimension count, falling back to
        /// row_array1 for an unmatched count; callers receive chunks, not elements.
        /// </summary>
        private Array GetRowArray()
        {
            if (this.ArrayType == 1)
            {
                if (dimensions == 1)
                    return row_array1;
                else if (dimensions == 2)
                    return row_array2;
                else if (dimensions == 3)
                    return row_array3;
                return row_array1;
            }
            else if(this.ArrayType == 2)
            {
                if (dimensions == 1)
                    return row_array1;
                else if (dimensions == 2)
                    return roj_array2;
                else if (dimensions == 3)
                    return roj_array3;
                else if (dimensions == 4)
                    return roj_array4;
                return row_array1;
            }
            throw new NotImplementedException();
        }
        public int Dimensions
        {
            get
            {
                return dimensions;
            }
        }

        /// <summary>
        /// Count, Length and Size all report only the first-dimension size DataSize0, not the
        /// number of stored elements: an array of 3 by 4 reports 3.
        /// </summary>
        public int Count
        {
            get
            {
                return this.DataSize0;
            }
        }
        public int Length
        {
            get
            {
                return this.DataSize0;
            }
        }
        public int Size
        {
            get
            {
                return this.DataSize0;
            }
        }

        /// <summary>
        /// Replacing InvalidValue after data exists changes which values later writes skip and what
        /// reads of missing chunks or rows return; elements that already hold the old invalid value
        /// keep it.
        /// </summary>
        public virtual void SetInvalidValue(T b)
        {
            InvalidValue = b;
        }
        public long GetSize(int dimension = 0)
        {
            return this.GetLength(dimension);
        }

        /// <summary>
        /// Dimension 0 returns DataSize0, dimensions 1 to 3 return the trailing sizes narrowed to
        /// int, and any other dimension returns 0.
        /// </summary>
        public long GetLength(int dimension)
        {
            if (dimension == 0)
                return this.DataSize0;
            if (dimension == 1)
                return (int)this.DataSize1;
            if (dimension == 2)
                return (int)this.DataSize2;
            if (dimension == 3)
                return (int)this.DataSize3;
            return 0;
        }

        #region ICollection
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds storage with first size 0; the default arguments of Init also reset DataSize1
        /// to DataSize3 to 1, so a later Resize of a multi-dimensional array builds rows of length
        /// 1.
        /// </summary>
        public void Clear()
        {
            Init(dimensions, 0);
        }
        /// <summary>
        /// Copies the chunk list, so the target receives one whole chunk array per element rather
        /// than the stored values.
        /// </summary>
        public void CopyTo(Array array, int arrayIndex)
        {
            GetRowArray().CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// Copies the elements through the indexer, one per first-dimension index, as Contains
        /// reads them.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
                array[arrayIndex + i] = this[i];
        }
        #endregion


        #region Enumerator
        System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
        {
            return GetEnumeratorT();
        }
        /// <summary>
        /// Only one-dimensional arrays can be enumerated, and the enumerator walks row0_array1, the
        /// cached first chunk; other dimension counts throw NotImplementedException.
        /// </summary>
        public System.Collections.Generic.IEnumerator<T> GetEnumeratorT()
        {
            if(this.ArrayType == 1)
            {
                if (dimensions == 1)
                    return ((IEnumerable<T>)row0_array1).GetEnumerator();
            }
            else if(this.ArrayType == 2)
            {
                if (dimensions == 1)
                    return ((IEnumerable<T>)row0_array1).GetEnumerator();
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// The non-generic enumerator walks the chunk list from GetRowArray and yields one chunk
        /// array per step.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return GetRowArray().GetEnumerator();
        }
        #endregion


        /// <summary> Is item contained in DSArray </summary>
        /// <param name="item">Item</param>
        /// <returns>true - if array contains item, otherwise - false</returns>
        public bool Contains(T item)
        {
            // Linear scan over the first indexes through the int indexer, so a multi-dimensional
            // array compares only the element with trailing indexes 0, and elements in unallocated
            // chunks compare as InvalidValue.
            for (int i = 0; i < Count; i++)
                if (EqualityComparer<T>.Default.Equals(this[i], item))
                    return true;
            return false;
        }
        /// <summary> Item index(index0)</summary>
        /// <returns>Item index(index0) or -1, if item isnt present in list</returns>
        public int IndexOf(T value)
        {
            // Returns the first matching first index, compared with EqualityComparer<T>.Default on
            // the same elements Contains reads.
            for (int i = 0; i < Count; i++)
                if (EqualityComparer<T>.Default.Equals(this[i], value))
                    return i;
            return -1;
        }
        /// <summary> Not implemented </summary>
        public void Add(T item)
        {
            throw new NotImplementedException();
        }
        /// <summary> Not implemented </summary>
        public bool Remove(T item)
        {
            throw new NotImplementedException();
        }
        /// <summary> Not implemented </summary>
        public void Insert(int index, T value)
        {
            throw new NotImplementedException();
        }
        /// <summary> Not implemented </summary>
        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }
    }
}
