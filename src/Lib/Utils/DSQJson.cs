/*
 * Reads and writes a length-prefixed record format in which each item is
 * key:type[,encoding[,info]]:length[:meta]={payload}, with '&' between items. Parsing runs
 * GetQJsonData, which finds one item's delimiters with the bounded byte search IndexOf, then
 * GetQJsonObj. GetQJsonObj undoes the encoding with DecodeData and converts the payload into a
 * typed value, recursing through GetQJsonHashtable and GetQJsonArray for nested types 6 and 10.
 * Writing runs the other way: the CreateQJson* helpers fill a DSQJsonData with payload bytes from
 * CreateQJsonObj or EncodeData. The CreateQJsonHashtable and CreateQJsonArray serializers then
 * size a buffer exactly in one pass and fill it in a second. Because the declared length tells the
 * reader where a payload ends, payloads are copied without being scanned for delimiters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALRALIX.Lib.Adjunct;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// DSQJson provides tools for encoding and decoding information in QJson format.
    /// </summary>
    public class DSQJson
    {
        /// <summary>
        /// Parses one item at offset and returns it with data decoded, offset placed after any
        /// leading '&amp;', and offset_next just past its closing '}'. Returns null for null or
        /// exhausted input, a malformed item, an empty key, type 0 or any exception. Example:
        /// "ab:2:3={xyz}" at offset 0 gives key ab, type 2, length 3, payload xyz read from bytes 8
        /// to 10, and offset_next 12.
        /// </summary>
        public static DSQJsonData GetQJsonData(byte[] data, long offset)
        {
            if (data == null) return null;
            if (data.Length <= offset) return null;
            try
            {
                if (data[offset] == '&') offset++; //skip to key

                // The key's ':' must lie within 64 bytes of offset, or the item cannot be read.
                long key_end = IndexOf(data, ':', offset, 64);       //find end of key
                if (key_end <= 0) return null;

                // The type field has no length limit.
                long type_end = IndexOf(data, ':', key_end + 1);     //find end of data type
                if (type_end <= 0) return null;

                // Both searches stop 16 bytes after the type field's ':', so the length digits
                // must end inside that window. A ':' found before '=' starts a metadata section
                // that runs up to '='.
                long data_start = IndexOf(data, ':', type_end + 1, 16); //find end of encoding
                long data_opener_start = IndexOf(data, '=', type_end + 1, 16);

                // No ':' in range, or an '=' that comes first, means there is no metadata. The
                // length field then runs straight to '=', and data_start is moved onto it, so it
                // later equals data_opener_start.
                if (data_start < 0 || (data_opener_start > 0 && data_opener_start < data_start)) //no encoding
                {
                    data_start = data_opener_start;
                }
                else if (data_opener_start < 0)
                {
                    // Metadata too long for the 16-byte window: '=' is searched again from the
                    // metadata ':' with a 64-byte limit, which allows at most 63 metadata bytes.
                    data_opener_start = IndexOf(data, '=', data_start + 1, 64);
                }

                if (data_opener_start <= 0) return null; //can't find start of data

                string key = DSConvert.GetUTF8String(data, offset, key_end - offset)?.Trim();
                string type_info = DSConvert.GetUTF8String(data, key_end + 1, type_end - (key_end + 1));

                int data_type = 0, data_encoding = 0;
                string data_info = null;
                // With a comma the type field reads type,encoding[,info]. Only the third piece is
                // kept as info, so text after a further comma is dropped. Without a comma the
                // encoding stays 0.
                if (type_info?.IndexOf(',') > 0)
                {
                    string[] sp_type_info = type_info.Split(',');
                    data_type = DSConvert.ToInt(sp_type_info[0]?.Trim(), 0);
                    data_encoding = DSConvert.ToInt(sp_type_info[1]?.Trim(), 0);
                    if (sp_type_info.Length > 2) data_info = sp_type_info[2];
                }
                else
                {
                    data_type = DSConvert.ToInt(type_info?.Trim(), 0);
                }

                // 0 is also what ToInt returns when parsing fails, so a non-numeric type rejects
                // the item as well.
                if (data_type == 0) return null; //missing data type

                // The length field runs from after the type field's ':' up to data_start, which is
                // either the metadata ':' or '='.
                long data_end = DSConvert.ToInt64(DSConvert.GetUTF8String(data, type_end + 1, data_start - (type_end + 1))?.Trim(), 0);
                // ToInt64 gives 0 both for "0" and for unparsable text, and checking for a leading
                // '0' tells the two apart. An empty payload written as length 0 is therefore kept.
                if (data_end == 0 && data[type_end + 1] != '0') return null;  //no end length for data

                DSHashtable metadata = null;
                if (data_start != data_opener_start)                                  //read metadata
                {
                    string meta = DSConvert.GetUTF8String(data, data_start + 1, data_opener_start - (data_start + 1));
                    if (meta != null && meta != "") metadata = DSHashtable.FromString(meta, "^", "|");
                }

                if (data[data_opener_start + 1] != '{') return null;           //missing data start character

                // A non-negative length must land exactly on the closing '}': with '=' at 6 and
                // length 3, '}' must be at 6+2+3 = 11. A length that runs past the buffer throws
                // and ends in the catch, returning null.
                if (data_end >= 0 && data[data_opener_start + 2 + data_end] != '}') return null;      //missing end data character
                if (data_end < -1) return null;           //invalid data length

                // Length -1 takes every byte after '{' up to the end of the buffer, so such an
                // item can only be the last one.
                if (data_end == -1) data_end = data.Length - (data_opener_start + 2);     //last data item
                if (data_end < 0) return null;

                byte[] ba = new byte[data_end];
                for (long i = 0; i < data_end; i++)
                {
                    ba[i] = data[data_opener_start + 2 + i];               //read data
                }
                // The 3 covers '=', '{' and '}': 6 + 3 + 3 = 12 in the example above.
                long offset_new = data_opener_start + 3 + data_end;                  //calculate new offset

                // A key made only of spaces trims to empty and is rejected here.
                if (key == null || key == "") return null;
                // data_bytes stays null on parsed items; the decoded value is held only in data.
                return new DSQJsonData() { key = key, data_type = data_type, data_encoding = data_encoding, data_info = data_info, meta_data = metadata, data_bytes = null, data = GetQJsonObj(ba, data_type, data_encoding), offset = offset, offset_next = offset_new };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Undoes the payload encoding, then converts by type code. 1 and 14 give raw bytes, 2
        /// UTF-8 text, 15 ASCII text, 3 and 4 parsed numbers (0 when unparsable), 5 a DSDateTime, 6
        /// a nested keyed table and 7 JSON. 8 and 9 give packed int and double arrays, 10 a nested
        /// list, 11 Base64 text turned back into bytes, and 12 a '^'/'|' hashtable string. Any
        /// other code gives null.
        /// </summary>
        public static object GetQJsonObj(byte[] data, int data_type, int data_encoding)
        {
            if (data == null) return null;

            // A failed decode leaves data null, and every branch below receives that null; types 1
            // and 14 return it directly.
            data = DecodeData(data, data_encoding);
            if (data_type == 1)
            {
                return data;
            }
            else if (data_type == 2)
            {
                return DSConvert.GetUTF8String(data);
            }
            else if (data_type == 3)
            {
                return DSConvert.ToDouble(DSConvert.GetUTF8String(data)?.Trim(), 0);
            }
            else if (data_type == 4)
            {
                return DSConvert.ToInt64(DSConvert.GetUTF8String(data)?.Trim(), 0);
            }
            else if (data_type == 5)
            {
                return DSDateTime.FromString(DSConvert.GetUTF8String(data)?.Trim());
            }
            else if (data_type == 6)
            {
                // Nested tables and lists are parsed from position 0 of the decoded payload, so
                // inner offsets are relative to the payload, not the outer buffer.
                return GetQJsonHashtable(data, 0);
            }
            else if (data_type == 7)
            {
                return DSJson.FromJsonString(DSConvert.GetUTF8String(data)?.Trim());
            }
            else if (data_type == 8)
            {
                return DSConvert.DecodeArrayInt(data, DSDataType.Int32, 1, -1);
            }
            else if (data_type == 9)
            {
                return DSConvert.DecodeArrayDouble(data, DSDataType.Double64, 1, -1);
            }
            else if (data_type == 10)
            {
                return GetQJsonArray(data, 0);
            }
            else if (data_type == 12)
            {
                return DSHashtable.FromString(DSConvert.GetUTF8String(data), "^", "|");
            }
            else if (data_type == 14)
            {
                return data;
            }
            else if (data_type == 15)
            {
                return DSConvert.GetASCIIString(data, true);
            }
            else if (data_type == 11)
            {
                byte[] ba = null;
                try
                {
                    // Invalid Base64 gives null instead of an exception.
                    ba = Convert.FromBase64String(DSConvert.GetASCIIString(data, false));
                }
                catch
                {
                }

                return ba;
            }
            return null;
        }

        /// <summary>
        /// Undoes one payload encoding. 1 is Base64 text, 2 is DeCompress, 3 is Base64 then
        /// DeCompress, 4 is DecryptStringAES on UTF-8 text, and 5 is DecryptStringAES followed by
        /// Base64. Code 0 and unknown codes return the input unchanged, and a step that throws
        /// leaves null as its result.
        /// </summary>
        public static byte[] DecodeData(byte[] data, int data_encoding)
        {
            if (data_encoding == 1)      //Base64 encoding
            {
                byte[] ba = null;
                try
                {
                    ba = Convert.FromBase64String(DSConvert.GetASCIIString(data, false));
                }
                catch
                {
                }
                data = ba;
            }
            else if (data_encoding == 2)    //GZip
            {
                byte[] ba = null;
                try
                {
                    ba = DSConvert.DeCompress(data);
                }
                catch
                {
                }
                data = ba;
            }
            else if (data_encoding == 3)        //BASE 64 and GZip
            {
                byte[] ba = null;
                try
                {
                    ba = Convert.FromBase64String(DSConvert.GetASCIIString(data, false));
                }
                catch
                {
                }
                data = ba;
                ba = null;
                try
                {
                    ba = DSConvert.DeCompress(data);
                }
                catch
                {
                }
                data = ba;
            }
            else if (data_encoding == 4)    //Encrypted (app level)
            {
                byte[] ba = null;
                try
                {
                    // The payload passes through a string, so only bytes that form valid UTF-8
                    // text come back unchanged.
                    ba = DSConvert.StringToUTF8ByteArray(DSConvert.DecryptStringAES(DSConvert.GetUTF8String(data), null));
                }
                catch
                {
                }
                data = ba;
            }
            else if (data_encoding == 5) //BASE 64 and Encrypted 
            {
                byte[] ba = null;
                try
                {
                    ba = Convert.FromBase64String(DSConvert.DecryptStringAES(DSConvert.GetASCIIString(data, false), null));
                }
                catch
                {
                }
                data = ba;
            }
            return data;
        }

        /// <summary>
        /// Linear search for a byte equal to value, starting at startIndex and examining at most
        /// count positions; count -1 means search to the end. Returns the index, or -1, including
        /// for null data or a start past the end. Example: count 16 from 5 looks at indexes 5
        /// through 20. A byte is compared as a number, so characters above 255 never match.
        /// </summary>
        public static long IndexOf(byte[] data, char value, long startIndex, int count = -1)
        {
            if (data == null) return -1;
            if (data.Length <= startIndex) return -1;
            for (long i = startIndex; i < data.Length; i++)
            {
                // Negative positions are skipped but still count toward count, so a negative start
                // shortens the window.
                if (i < 0) continue;
                if (count >= 0 && i - startIndex >= count) break;
                if (data[i] == value) return i;
            }
            return -1;
        }

        /// <summary>
        /// Parses consecutive items into a keyed table until the buffer ends or an item fails.
        /// Items before a failure are kept, and null is returned if even the first item fails,
        /// including for empty input. For each key it records data_type, data_info when non-empty,
        /// and each metadata entry whose key is non-empty and whose value is non-null.
        /// </summary>
        public static DSHashtableWithMetadata GetQJsonHashtable(byte[] data, long offset)
        {
            if (data == null) return null;
            DSHashtableWithMetadata qjson_data = null;
            while (offset < data.Length)
            {
                DSQJsonData qd = GetQJsonData(data, offset);
                if (qd == null) break;
                if (qjson_data == null) qjson_data = new DSHashtableWithMetadata();
                qjson_data[qd.key] = qd.data;
                qjson_data.SetMetadata(qd.key, "data_type", qd.data_type);
                if (qd.data_info != null && qd.data_info != "") qjson_data.SetMetadata(qd.key, "data_info", qd.data_info);
                if (qd.meta_data != null)
                {
                    var keys = qd.meta_data.GetKeyList();
                    for (int i = 0; i < keys?.Count; i++)
                    {
                        if (keys[i] == null) continue;
                        if ((keys[i]?.ToString() ?? "") == "") continue;
                        if (qd.meta_data[keys[i]] == null) continue;
                        qjson_data.SetMetadata(qd.key, keys[i]?.ToString() ?? "", qd.meta_data[keys[i]]);
                    }
                }
                // offset_next already points past '}', so the next call starts on the '&' that
                // GetQJsonData skips.
                offset = qd.offset_next;
            }
            return qjson_data;
        }

        /// <summary>
        /// Same loop as GetQJsonHashtable, but values are appended in order. A list has no key
        /// slot, so each item's key is stored as metadata "key" at the index Add returns.
        /// </summary>
        public static DSArrayListWithMetadata GetQJsonArray(byte[] data, long offset)
        {
            if (data == null) return null;
            DSArrayListWithMetadata qjson_data = null;
            while (offset < data.Length)
            {
                DSQJsonData qd = GetQJsonData(data, offset);
                if (qd == null) break;
                if (qjson_data == null) qjson_data = new DSArrayListWithMetadata();
                int index = qjson_data.Add(qd.data);
                qjson_data.SetMetadata(index, "key", qd.key);
                qjson_data.SetMetadata(index, "data_type", qd.data_type);
                if (qd.data_info != null && qd.data_info != "") qjson_data.SetMetadata(index, "data_info", qd.data_info);
                if (qd.meta_data != null)
                {
                    var keys = qd.meta_data.GetKeyList();
                    for (int i = 0; i < keys?.Count; i++)
                    {
                        if (keys[i] == null) continue;
                        if ((keys[i]?.ToString() ?? "") == "") continue;
                        if (qd.meta_data[keys[i]] == null) continue;
                        qjson_data.SetMetadata(index, keys[i]?.ToString() ?? "", qd.meta_data[keys[i]]);
                    }
                }
                offset = qd.offset_next;
            }
            return qjson_data;
        }

        /// <summary>
        /// Creates QJsonObj
        /// </summary>
        /// <param name="data"></param>
        /// <param name="data_type"></param>
        public static byte[] CreateQJsonObj(object data, int data_type, int data_encoding)
        {
            // Inverse of GetQJsonObj: it turns a value into payload bytes for its type code, then
            // applies EncodeData. Types 1, 6, 8, 9, 10, 11 and 14 cast the value, so an object of
            // another type throws InvalidCastException. Unknown codes and null input give null.
            if (data == null) return null;

            byte[] ba = null;
            if (data_type == 1)
            {
                ba = (byte[])data;
            }
            else if (data_type == 2)
            {
                ba = DSConvert.StringToUTF8ByteArray(DSConvert.GetString(data));
            }
            else if (data_type == 3)
            {
                ba = DSConvert.StringToUTF8ByteArray(DSConvert.GetString(DSConvert.ToDouble(data, 0)));
            }
            else if (data_type == 4)
            {
                ba = DSConvert.StringToUTF8ByteArray(DSConvert.GetString(DSConvert.ToInt64(data, 0)));
            }
            else if (data_type == 5)
            {
                ba = DSConvert.StringToUTF8ByteArray((string)DSDateTime.FromObject(data));
            }
            else if (data_type == 6)
            {
                // The inner items must already carry data_bytes. They are written without a key
                // header; the outer item's own key, type and length are written later by whichever
                // serializer receives this DSQJsonData.
                ba = CreateQJsonHashtable((DSHashtable<DSQJsonData>)data);
            }
            else if (data_type == 7)
            {
                ba = DSConvert.StringToUTF8ByteArray(DSJson.ToJsonString(data));
            }
            else if (data_type == 8)
            {
                ba = DSConvert.EncodeArrayInt((IList<int>)data, DSDataType.Int32);
            }
            else if (data_type == 9)
            {
                ba = DSConvert.EncodeArrayDouble((IList<double>)data, DSDataType.Double64);
            }
            else if (data_type == 10)
            {
                ba = CreateQJsonArray((IList<DSQJsonData>)data);
            }
            else if (data_type == 12)
            {
                ba = DSConvert.StringToUTF8ByteArray(((IDSHashtable)data).ToString("^", "|"));
            }
            else if (data_type == 14)
            {
                ba = (byte[])data;
            }
            else if (data_type == 15)
            {
                ba = DSConvert.StringToASCIIByteArray(DSConvert.GetString(data));
            }
            else if (data_type == 11)
            {
                string s = null;
                try
                {
                    s = Convert.ToBase64String((byte[])data);
                }
                catch
                {
                }

                ba = DSConvert.StringToUTF8ByteArray(s);
            }
            else
            {
                ba = null;
            }
            if (ba == null) return null;

            ba = EncodeData(ba, data_encoding);

            return ba;
        }

        /// <summary>
        /// Applies one payload encoding, mirroring DecodeData's codes. For codes 2, 4 and 5 a step
        /// that throws leaves data as it was. For 1 and 3 a failed Base64 step passes a null string
        /// to StringToUTF8ByteArray. Code 0 and unknown codes return the input.
        /// </summary>
        public static byte[] EncodeData(byte[] data, int data_encoding)
        {
            if (data_encoding == 1)      //Base64 encoding
            {
                string s = null;
                try
                {
                    s = Convert.ToBase64String(data);
                }
                catch
                {
                }
                data = DSConvert.StringToUTF8ByteArray(s);
            }
            else if (data_encoding == 2)    //GZip
            {
                try
                {
                    data = DSConvert.Compress(data);
                }
                catch
                {
                }
            }
            else if (data_encoding == 3)        //BASE 64 and GZip
            {
                // Compression runs before Base64 so the compressed bytes travel as text;
                // DecodeData code 3 reverses the order.
                try
                {
                    data = DSConvert.Compress(data);
                }
                catch
                {
                }
                string s = null;
                try
                {
                    s = Convert.ToBase64String(data);
                }
                catch
                {
                }
                data = DSConvert.StringToUTF8ByteArray(s);
            }
            else if (data_encoding == 4)    //Encrypted (app level)
            {
                try
                {
                    data = DSConvert.StringToUTF8ByteArray(DSConvert.EncryptStringAES(DSConvert.GetUTF8String(data), null));
                }
                catch
                {
                }
            }
            else if (data_encoding == 5) //BASE 64 and Encrypted 
            {
                try
                {
                    // Base64 comes first so any binary payload is text before EncryptStringAES.
                    // DecodeData code 5 decrypts and then decodes the Base64.
                    data = DSConvert.StringToASCIIByteArray(DSConvert.EncryptStringAES(Convert.ToBase64String(data), null));
                }
                catch
                {
                }
            }
            return data;
        }

        /// <summary>
        /// Creates a QJsonHashtable
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="add_key_header"></param>
        public static byte[] CreateQJsonHashtable(DSHashtable<DSQJsonData> data, string key = null, bool add_key_header = false)
        {
            // Null input gives null. Null entries in the table are skipped in both passes.
            if (data == null) return null;

            var keys = data.GetKeyList();

            // First pass computes the exact byte count, so the second pass can write into one
            // array without resizing. Each item counts its key's UTF-8 bytes and 5 fixed bytes
            // (':' after the key, ':' after the type field, '=', '{', '}'). It adds the type
            // digits, ',' plus encoding digits when encoding is above 0, ',' plus info bytes when
            // info is non-empty, and ':' plus metadata bytes when present. It ends with the length
            // digits plus the payload, or a single '0' when there is no payload. Example: key ab,
            // type 2, payload xyz gives 2+5+1+1+3 = 12 bytes, "ab:2:3={xyz}".
            int total = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                var item = data[keys[i]];
                if (item == null) continue;

                // One '&' goes before each item after the first. This count must match what the
                // write loop emits, or writes run past the array or leave zero bytes at its end.
                if (total > 0 && i > 0) total++;
                total += DSConvert.StringToUTF8ByteArray(item.key).Length;
                total += 5;

                total += (item.data_type.ToString() ?? "").Length;

                if (item.data_encoding > 0)
                {
                    total += 1;
                    total += (item.data_encoding.ToString() ?? "").Length;
                }

                if ((item.data_info ?? "") != "")
                {
                    total += 1;
                    total += DSConvert.StringToUTF8ByteArray(item.data_info ?? "").Length;
                }

                if (item.meta_data != null && item.meta_data.Count > 0)
                {
                    total += 1;
                    byte[] ba_meta = DSConvert.StringToUTF8ByteArray(item.meta_data.ToString("^", "|"));
                    total += ba_meta.Length;
                }
                if (item.data_bytes == null)
                {
                    total += 1;
                }
                else
                {
                    total += (item.data_bytes.Length.ToString() ?? "").Length;
                    total += item.data_bytes.Length;
                }
            }

            int total_c = total;
            // With a header, the whole table is wrapped as one item: key, ':6:', the body length,
            // '={', the body and '}', which is 5 fixed bytes plus the key, the type and the length
            // digits. Example: header key h over the 12-byte body above needs 12+1+5+1+2 = 21
            // bytes.
            if (add_key_header)
            {
                total_c += key.Length;
                total_c += 5;
                total_c += "6".Length;
                total_c += (total.ToString() ?? "").Length; //total non-compressed OutFileLength
            }

            byte[] ba_c = new byte[total_c];

            int mp = 0;
            if (add_key_header)
            {
                AddToByteArray(ba_c, key, ref mp);
                ba_c[mp++] = (byte)':'; //:
                ba_c[mp++] = (byte)'6'; //6
                ba_c[mp++] = (byte)':'; //:
                // The header length is the body size, excluding the wrapping braces, so
                // GetQJsonData finds the closing '}' right after the body.
                AddToByteArray(ba_c, total.ToString() ?? "", ref mp);
                ba_c[mp++] = (byte)'='; //=
                ba_c[mp++] = (byte)'{'; //{
            }

            for (int i = 0; i < keys.Count; i++)
            {
                var item = data[keys[i]];
                if (item == null) continue;

                if (mp > 0 && i > 0) ba_c[mp++] = (byte)'&';

                AddToByteArray(ba_c, item.key, ref mp);
                ba_c[mp++] = (byte)':'; //:

                AddToByteArray(ba_c, item.data_type.ToString() ?? "", ref mp);

                if (item.data_encoding > 0)
                {
                    ba_c[mp++] = (byte)','; //,
                    AddToByteArray(ba_c, item.data_encoding.ToString() ?? "", ref mp);
                }

                if ((item.data_info ?? "") != "")
                {
                    ba_c[mp++] = (byte)','; //,
                    AddToByteArray(ba_c, item.data_info ?? "", ref mp);
                }

                ba_c[mp++] = (byte)':'; //:

                if (item.data_bytes != null)
                {
                    AddToByteArray(ba_c, item.data_bytes.Length.ToString() ?? "", ref mp);
                }
                else
                {
                    // A missing payload is written as length 0 with empty braces; GetQJsonData
                    // accepts it through its check for a leading '0'.
                    ba_c[mp++] = (byte)'0'; //0
                }

                // Metadata sits between the length and '=', which GetQJsonData reads as the case
                // where ':' comes before '='.
                if (item.meta_data != null && item.meta_data.Count > 0)
                {
                    ba_c[mp++] = (byte)':'; //:
                    byte[] ba_meta = DSConvert.StringToUTF8ByteArray(item.meta_data.ToString("^", "|"));
                    for (int j = 0; j < ba_meta.Length; j++)
                    {
                        ba_c[mp++] = ba_meta[j];
                    }
                }

                ba_c[mp++] = (byte)'='; //=
                ba_c[mp++] = (byte)'{'; //{
                if (item.data_bytes != null)
                {
                    for (int j = 0; j < item.data_bytes.Length; j++)            //infos
                    {
                        ba_c[mp++] = item.data_bytes[j];
                    }
                }
                ba_c[mp++] = (byte)'}'; //}
            }
            if (add_key_header)
            {
                ba_c[mp++] = (byte)'}';
            }

            return ba_c;
        }

        /// <summary>
        /// Creates a QJsonHashtable
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="add_key_header"></param>
        public static byte[] CreateQJsonHashtable(IList<DSQJsonData> data, string key = null, bool add_key_header = false)
        {
            // Same layout and two-pass sizing as the keyed-table overload, taking the items from a
            // list in order and writing each item's own key field.
            if (data == null) return null;

            int total = 0;
            for (int i = 0; i < data.Count; i++)
            {
                var item = data[i];
                if (item == null) continue;

                if (total > 0 && i > 0) total++;
                total += DSConvert.StringToUTF8ByteArray(item.key).Length;
                total += 5;

                total += (item.data_type.ToString() ?? "").Length;

                if (item.data_encoding > 0)
                {
                    total += 1;
                    total += (item.data_encoding.ToString() ?? "").Length;
                }

                if ((item.data_info ?? "") != "")
                {
                    total += 1;
                    total += DSConvert.StringToUTF8ByteArray(item.data_info ?? "").Length;
                }

                if (item.meta_data != null && item.meta_data.Count > 0)
                {
                    total += 1;
                    byte[] ba_meta = DSConvert.StringToUTF8ByteArray(item.meta_data.ToString("^", "|"));
                    total += ba_meta.Length;
                }
                if (item.data_bytes == null)
                {
                    total += 1;
                }
                else
                {
                    total += (item.data_bytes.Length.ToString() ?? "").Length;
                    total += item.data_bytes.Length;
                }
            }

            int total_c = total;
            if (add_key_header)
            {
                total_c += key.Length;
                total_c += 5;
                total_c += "6".Length;
                total_c += (total.ToString() ?? "").Length; //total non-compressed OutFileLength
            }

            byte[] ba_c = new byte[total_c];

            int mp = 0;
            if (add_key_header)
            {
                AddToByteArray(ba_c, key, ref mp);
                ba_c[mp++] = (byte)':'; //:
                ba_c[mp++] = (byte)'6'; //6
                ba_c[mp++] = (byte)':'; //:
                AddToByteArray(ba_c, total.ToString() ?? "", ref mp);
                ba_c[mp++] = (byte)'='; //=
                ba_c[mp++] = (byte)'{'; //{
            }

            for (int i = 0; i < data.Count; i++)
            {
                var item = data[i];
                if (item == null) continue;

                if (mp > 0 && i > 0) ba_c[mp++] = (byte)'&';

                AddToByteArray(ba_c, item.key, ref mp);
                ba_c[mp++] = (byte)':'; //:

                AddToByteArray(ba_c, item.data_type.ToString() ?? "", ref mp);

                if (item.data_encoding > 0)
                {
                    ba_c[mp++] = (byte)','; //,
                    AddToByteArray(ba_c, item.data_encoding.ToString() ?? "", ref mp);
                }

                if ((item.data_info ?? "") != "")
                {
                    ba_c[mp++] = (byte)','; //,
                    AddToByteArray(ba_c, item.data_info ?? "", ref mp);
                }

                ba_c[mp++] = (byte)':'; //:

                if (item.data_bytes != null)
                {
                    AddToByteArray(ba_c, item.data_bytes.Length.ToString() ?? "", ref mp);
                }
                else
                {
                    ba_c[mp++] = (byte)'0'; //0
                }

                if (item.meta_data != null && item.meta_data.Count > 0)
                {
                    ba_c[mp++] = (byte)':'; //:
                    byte[] ba_meta = DSConvert.StringToUTF8ByteArray(item.meta_data.ToString("^", "|"));
                    for (int j = 0; j < ba_meta.Length; j++)
                    {
                        ba_c[mp++] = ba_meta[j];
                    }
                }

                ba_c[mp++] = (byte)'='; //=
                ba_c[mp++] = (byte)'{'; //{
                if (item.data_bytes != null)
                {
                    for (int j = 0; j < item.data_bytes.Length; j++)            //infos
                    {
                        ba_c[mp++] = item.data_bytes[j];
                    }
                }
                ba_c[mp++] = (byte)'}'; //}
            }
            if (add_key_header)
            {
                ba_c[mp++] = (byte)'}';
            }

            return ba_c;
        }

        /// <summary>
        /// Creates a QJsonArray
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="add_key_header"></param>
        public static byte[] CreateQJsonArray(IList<DSQJsonData> data, string key = null, bool add_key_header = false)
        {
            // Same layout as CreateQJsonHashtable, but each item's key is its list index in
            // decimal digits, and the header uses type 10. Indexes follow list positions, so
            // skipped null entries leave gaps: items at 0 and 2 are written with keys 0 and 2.
            if (data == null) return null;

            int total = 0;
            for (int i = 0; i < data.Count; i++)
            {
                var item = data[i];
                if (item == null) continue;

                if (total > 0 && i > 0) total++;

                // Index digits take the place of key bytes in the count; index 10 adds 2.
                total += (i.ToString() ?? "").Length;
                total += 5;

                total += (item.data_type.ToString() ?? "").Length;

                if (item.data_encoding > 0)
                {
                    total += 1;
                    total += (item.data_encoding.ToString() ?? "").Length;
                }

                if ((item.data_info ?? "") != "")
                {
                    total += 1;
                    total += DSConvert.StringToUTF8ByteArray(item.data_info ?? "").Length;
                }

                if (item.meta_data != null && item.meta_data.Count > 0)
                {
                    total += 1;
                    byte[] ba_meta = DSConvert.StringToUTF8ByteArray(item.meta_data.ToString("^", "|"));
                    total += ba_meta.Length;
                }
                if (item.data_bytes == null)
                {
                    total += 1;
                }
                else
                {
                    total += (item.data_bytes.Length.ToString() ?? "").Length;
                    total += item.data_bytes.Length;
                }
            }

            int total_c = total;
            if (add_key_header)
            {
                total_c += key.Length;
                total_c += 5;
                total_c += "10".Length;
                total_c += (total.ToString() ?? "").Length; //total non-compressed OutFileLength
            }

            byte[] ba_c = new byte[total_c];

            int mp = 0;
            if (add_key_header)
            {
                AddToByteArray(ba_c, key, ref mp);
                ba_c[mp++] = (byte)':'; //:
                AddToByteArray(ba_c, "10", ref mp);
                ba_c[mp++] = (byte)':'; //:
                AddToByteArray(ba_c, total.ToString() ?? "", ref mp);
                ba_c[mp++] = (byte)'='; //=
                ba_c[mp++] = (byte)'{'; //{
            }

            for (int i = 0; i < data.Count; i++)
            {
                var item = data[i];
                if (item == null) continue;

                if (mp > 0 && i > 0) ba_c[mp++] = (byte)'&';

                AddToByteArray(ba_c, i.ToString() ?? "", ref mp);
                ba_c[mp++] = (byte)':'; //:

                AddToByteArray(ba_c, item.data_type.ToString() ?? "", ref mp);

                if (item.data_encoding > 0)
                {
                    ba_c[mp++] = (byte)','; //,
                    AddToByteArray(ba_c, item.data_encoding.ToString() ?? "", ref mp);
                }

                if ((item.data_info ?? "") != "")
                {
                    ba_c[mp++] = (byte)','; //,
                    AddToByteArray(ba_c, item.data_info ?? "", ref mp);
                }

                ba_c[mp++] = (byte)':'; //:

                if (item.data_bytes != null)
                {
                    AddToByteArray(ba_c, item.data_bytes.Length.ToString() ?? "", ref mp);
                }
                else
                {
                    ba_c[mp++] = (byte)'0'; //0
                }

                if (item.meta_data != null && item.meta_data.Count > 0)
                {
                    ba_c[mp++] = (byte)':'; //:
                    byte[] ba_meta = DSConvert.StringToUTF8ByteArray(item.meta_data.ToString("^", "|"));
                    for (int j = 0; j < ba_meta.Length; j++)
                    {
                        ba_c[mp++] = ba_meta[j];
                    }
                }

                ba_c[mp++] = (byte)'='; //=
                ba_c[mp++] = (byte)'{'; //{
                if (item.data_bytes != null)
                {
                    for (int j = 0; j < item.data_bytes.Length; j++)            //infos
                    {
                        ba_c[mp++] = item.data_bytes[j];
                    }
                }
                ba_c[mp++] = (byte)'}'; //}
            }
            if (add_key_header)
            {
                ba_c[mp++] = (byte)'}';
            }

            return ba_c;
        }

        /// <summary>
        /// Copies the UTF-8 bytes of s into ba starting at k and moves k past them; null or empty s
        /// writes nothing. The array must already have room, which the serializers' sizing pass
        /// provides, or indexing throws.
        /// </summary>
        public static byte[] AddToByteArray(byte[] ba, string s, ref int k)
        {
            if (s == null || s.Length <= 0) return ba;
            byte[] ba_s = DSConvert.StringToUTF8ByteArray(s);
            for (int i = 0; i < ba_s.Length; i++)
                ba[k++] = ba_s[i];
            return ba;
        }

        /// <summary>
        /// Builds a type 1 item whose data_bytes hold the encoded payload, ready for the
        /// serializers. Every CreateQJson* helper here leaves data null.
        /// </summary>
        public static DSQJsonData CreateQJsonByteArray(string key, byte[] data, int data_encoding = 0, string data_info = null, DSHashtable meta_data = null)
        {
            if (data == null) return null;
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 1;
            qarr.data_encoding = data_encoding;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = CreateQJsonObj(data, qarr.data_type, qarr.data_encoding);
            return qarr;
        }

        public static DSQJsonData CreateQJsonString(string key, string data, int data_encoding = 0, string data_info = null, DSHashtable meta_data = null)
        {
            if (data == null) return null;
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 2;
            qarr.data_encoding = data_encoding;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = CreateQJsonObj(data, qarr.data_type, qarr.data_encoding);
            return qarr;
        }

        /// <summary>
        /// Numbers and dates are always written with encoding 0, so there is no encoding parameter,
        /// and value types need no null check.
        /// </summary>
        public static DSQJsonData CreateQJsonDouble(string key, double data, string data_info = null, DSHashtable meta_data = null)
        {
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 3;
            qarr.data_encoding = 0;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = CreateQJsonObj(data, qarr.data_type, qarr.data_encoding);
            return qarr;
        }

        public static DSQJsonData CreateQJsonInt64(string key, long data, string data_info = null, DSHashtable meta_data = null)
        {
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 4;
            qarr.data_encoding = 0;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = CreateQJsonObj(data, qarr.data_type, qarr.data_encoding);
            return qarr;
        }

        public static DSQJsonData CreateQJsonDateTime(string key, DSDateTime data, string data_info = null, DSHashtable meta_data = null)
        {
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 5;
            qarr.data_encoding = 0;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = CreateQJsonObj(data, qarr.data_type, qarr.data_encoding);
            return qarr;
        }

        /// <summary>
        /// The hashtable is stored as a '^'/'|' delimited string, which GetQJsonObj type 12 parses
        /// back with the same separators.
        /// </summary>
        public static DSQJsonData CreateQJsonHashtableString(string key, DSHashtable data, int data_encoding = 0, string data_info = null, DSHashtable meta_data = null)
        {
            if (data == null) return null;
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 12;
            qarr.data_encoding = data_encoding;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = CreateQJsonObj(data, qarr.data_type, qarr.data_encoding);
            return qarr;
        }

        /// <summary>
        /// The list items are serialized through CreateQJsonObj type 10 under index keys; their own
        /// key fields are not written.
        /// </summary>
        public static DSQJsonData CreateQJsonArray(string key, IList<DSQJsonData> data, int data_encoding = 0, string data_info = null, DSHashtable meta_data = null)
        {
            if (data == null) return null;
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 10;
            qarr.data_encoding = data_encoding;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = CreateQJsonObj(data, qarr.data_type, qarr.data_encoding);
            return qarr;
        }

        /// <summary>
        /// Type 6 writes each table entry under the key field of its DSQJsonData.
        /// </summary>
        public static DSQJsonData CreateQJsonHashtable(string key, DSHashtable<DSQJsonData> data, int data_encoding = 0, string data_info = null, DSHashtable meta_data = null)
        {
            if (data == null) return null;
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 6;
            qarr.data_encoding = data_encoding;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = CreateQJsonObj(data, qarr.data_type, qarr.data_encoding);
            return qarr;
        }

        /// <summary>
        /// Uses type 12, with data taken as already serialized hashtable bytes that are only
        /// encoded.
        /// </summary>
        public static DSQJsonData CreateQJsonQHWByteArray(string key, byte[] data, int data_encoding = 0, string data_info = null, DSHashtable meta_data = null)
        {
            // The bytes bypass CreateQJsonObj, so they are encoded exactly as given without any
            // string conversion.
            if (data == null) return null;
            DSQJsonData qarr = new DSQJsonData();
            qarr.key = key;
            qarr.data_type = 12;
            qarr.data_encoding = data_encoding;
            qarr.data_info = data_info;
            qarr.meta_data = meta_data;
            qarr.data_bytes = EncodeData(data, qarr.data_encoding);
            return qarr;
        }
    }

    /// <summary>
    /// QJsonObj.
    /// </summary>
    public class DSQJsonData
    {
        /// <summary>
        /// Item name. The reader trims it and rejects an empty one, and the array serializer writes
        /// the index in its place.
        /// </summary>
        public string key;
        /// <summary>
        /// Type code read by GetQJsonObj and written by CreateQJsonObj; the parser rejects 0.
        /// </summary>
        public int data_type;
        public int data_encoding;   //0=no encoding, 1=BASE 64, 2=GZip, 3=BASE 64 and GZip, 4=Encrypted (app level), 5=BASE 64 and Encrypted
        public string data_info;    //extra information about data (i.e. file name, extension, width and height of image etc.)
        public DSHashtable meta_data;           //extra information about data (i.e. file name, extension, width and height of image etc.)
        /// <summary>
        /// Serializers write these bytes as given and take the length field from them; null is
        /// written as an empty payload. Parsed items leave this null.
        /// </summary>
        public byte[] data_bytes;   //Already encoded raw data
        /// <summary>
        /// Set only by parsing; the CreateQJson* helpers leave it null.
        /// </summary>
        public Object data;         //unencrytped and decompressed data
        /// <summary>
        /// offset is the item's start after any leading '&amp;'. offset_next is one past its
        /// closing '}', where the next item's '&amp;' or the end of the buffer is.
        /// </summary>
        public long offset = 0, offset_next = 0;      //offset of item and next item
    }
}
