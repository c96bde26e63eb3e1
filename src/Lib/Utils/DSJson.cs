/*
 * Converts between .NET values and JSON-like text by hand. ToJsonString walks a value by its type
 * and recurses into lists and tables. FromJsonString goes the other way: it looks at whether a
 * double quote, an apostrophe, '[' or '{' comes first and recurses on each element. Both
 * directions share JsonEncode and JsonDecode for escaping. Reading rests on GetStringPositions,
 * which finds the extent of one quoted string or bracketed block; GetString trims its delimiters,
 * and SplitString cuts a list at its top-level separators.
 */
using System;
using System.Collections;


namespace GALRALIX.Lib.Utils {

    public class DSJson
    {
        /// <summary>
        /// Type tests run in the order written, so a value matching several branches is written by
        /// the first; the library containers come before the generic interfaces and plain ArrayList
        /// and Hashtable. Numbers go out unquoted and booleans as lowercase true or false. Any
        /// unlisted type, such as decimal, char or DateTime, falls to the last branch as a quoted,
        /// escaped ToString.
        /// </summary>
        public static String ToJsonString(Object v)
        {
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append("");

            if (v == null)
                sb.Append("null");
            else
                if (v is Double)
                sb.Append(v);
            else
                    if (v is float)
                sb.Append(v);
            else
                        if (v is Byte)
                sb.Append(v);
            else
                            if (v is Int16)
                sb.Append(v);
            else
                                if (v is Int32)
                sb.Append(v);
            else
                                    if (v is Int64)
                sb.Append(v);
            else
                                        if (v is SByte)
                sb.Append(v);
            else
                                            if (v is UInt16)
                sb.Append(v);
            else
                                                if (v is UInt32)
                sb.Append(v);
            else
                                                    if (v is UInt64)
                sb.Append(v);
            else
                                                        if (v is Boolean)
            {
                if ((bool)v)
                    sb.Append("true");
                else
                    sb.Append("false");
            }
            else
                                                            if (v is DSHashtable)
                sb.Append(((DSHashtable)v).ToJson());
            else
                                                                if (v is DSArrayList)
                sb.Append(((DSArrayList)v).ToJson());
            else
                                                                    if (v is DSDataTable)
                sb.Append(((DSDataTable)v).ToJson());
            else
                                                                        if (v is DSTable)
                sb.Append(((DSTable)v).ToJson());
            else
                                                                            if (v is IDSJson)
                sb.Append(((IDSJson)v).ToJson());
            else
                                                                                if (v is Byte[])
            {
                // Each array branch puts a comma before every element but the first, so an empty
                // array gives [] and new int[] { 1, 2 } gives [1,2].
                sb.Append("[");
                for (int i = 0; i < ((Byte[])v).Length; i++)
                {
                    String o_str = ((Byte[])v)[i].ToString();
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                    if (v is Int32[])
            {
                sb.Append("[");
                for (int i = 0; i < ((Int32[])v).Length; i++)
                {
                    String o_str = ((Int32[])v)[i].ToString();
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                        if (v is UInt16[])
            {
                sb.Append("[");
                for (int i = 0; i < ((UInt16[])v).Length; i++)
                {
                    String o_str = ((UInt16[])v)[i].ToString();
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                            if (v is Int16[])
            {
                sb.Append("[");
                for (int i = 0; i < ((Int16[])v).Length; i++)
                {
                    String o_str = ((Int16[])v)[i].ToString();
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                                if (v is UInt32[])
            {
                sb.Append("[");
                for (int i = 0; i < ((UInt32[])v).Length; i++)
                {
                    String o_str = ((UInt32[])v)[i].ToString();
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                                    if (v is Int64[])
            {
                sb.Append("[");
                for (int i = 0; i < ((Int64[])v).Length; i++)
                {
                    String o_str = ((Int64[])v)[i].ToString();
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                                        if (v is float[])
            {
                sb.Append("[");
                for (int i = 0; i < ((float[])v).Length; i++)
                {
                    String o_str = ((float[])v)[i].ToString();
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                                            if (v is Double[])
            {
                sb.Append("[");
                for (int i = 0; i < ((Double[])v).Length; i++)
                {
                    String o_str = ((Double[])v)[i].ToString();
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                                                if (v is String[])
            {
                sb.Append("[");
                for (int i = 0; i < ((String[])v).Length; i++)
                {
                    // Strings are escaped and quoted one by one, so a and b"c give ["a","b\"c"].
                    String o_str = "\"" + JsonEncode(((String[])v)[i]) + "\"";
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                                                    if (v is ArrayList)
            {
                sb.Append("[");
                ArrayList ar = (ArrayList)v;
                for (int i = 0; i < ar.Count; i++)
                {
                    // Items go through a recursive call, so nested lists and tables come out
                    // nested.
                    String o_str = ToJsonString(ar[i]);
                    if (i != 0)
                        sb.Append(",");
                    sb.Append(o_str);
                }
                sb.Append("]");
            }
            else
                                                                                                                        if (v is Hashtable)
            {
                sb.Append("{");
                Hashtable hs = (Hashtable)v;
                DSArrayList keys = new DSArrayList(hs.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    if (i != 0)
                        sb.Append(",");
                    // Keys are written through ToString and escaped, so a key 5 becomes the name
                    // "5"; values are looked up by key and written recursively.
                    sb.Append("\"" + JsonEncode(keys[i]?.ToString() ?? "") + "\":");
                    sb.Append(ToJsonString(hs[keys[i]]));
                }
                sb.Append("}");
            }
            else
                                                                                                                            if (v is IDSHashtableSerializable)
            {
                // A value that can turn itself into a DSHashtable is written as an object of its
                // entries, or as null when it returns none.
                DSHashtable hs = ((IDSHashtableSerializable)v)?.ToHashtable();

                if (hs == null)
                    sb.Append("null");
                else
                {
                    sb.Append("{");
                    DSArrayList keys = new DSArrayList(hs.Keys);
                    for (int i = 0; i < keys.Count; i++)
                    {
                        if (i != 0)
                            sb.Append(",");
                        sb.Append("\"" + JsonEncode(keys[i]?.ToString() ?? "") + "\":");
                        // Here the value is taken by position with GetByIndex and paired with the
                        // key at the same index of the key list.
                        sb.Append(ToJsonString(hs.GetByIndex(i)));
                    }
                    sb.Append("}");
                }
            }
            else
                if (v is String)
                sb.Append("\"" + JsonEncode(v?.ToString() ?? "") + "\"");
            else
                    sb.Append("\"" + JsonEncode(v?.ToString() ?? "") + "\"");

            return sb.ToString();
        }

        /// <summary>
        /// Backslashes are doubled first so the ones added for quotes and newlines are not doubled
        /// again. CRLF is replaced before a lone LF so it becomes one \n, not two; a"b becomes
        /// a\"b.
        /// </summary>
        public static String JsonEncode(String s)
        {
            return (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// Undoes only the newline and backslash escapes; escaped quotes are undone by GetString
        /// when a quoted value is read. A CRLF that went through JsonEncode comes back as a single
        /// LF.
        /// </summary>
        public static String JsonDecode(String s)
        {
            return (s ?? "").Replace("\\n", "\n").Replace("\\\\", "\\");
        }


        // GetBasicObj(s) but as arrays and hash
        public static Object FromJsonString(String s)
        {
            if (s == null)
                return null;

            if (s == "")
                return null;

            // The earlier quote of either kind decides how a string is delimited; minpos is -1
            // when the text has neither.
            int pos1 = s.IndexOf('"');
            int pos2 = s.IndexOf('\'');
            int minpos = pos1;

            if (pos1 < 0 || (pos2 >= 0 && pos2 < pos1))
                minpos = pos2;

            int pos3 = s.IndexOf('[');
            int pos4 = s.IndexOf('{');

            // Basic value
            if (minpos < 0 && pos3 < 0 && pos4 < 0)
                return GetBasicObj(s);

            // String
            if (minpos >= 0 && (pos3 < 0 || (pos3 >= 0 && minpos < pos3)) && (pos4 < 0 || (pos4 >= 0 && minpos < pos4)))
            {
                // A quote before any bracket makes the whole value a string. It is the text
                // between the first quote and its unescaped closing quote, with escaped quotes,
                // then \n and \\ decoded. Anything before the opening quote is ignored.
                if (pos1 < 0 || (pos2 >= 0 && pos2 < pos1))
                    return JsonDecode(GetString(s, '\'', '\'', '\\', 0, -1, false, true));
                else
                    return JsonDecode(GetString(s, '"', '"', '\\', 0, -1, false, true));
            }

            // Array
            if (pos3 >= 0 && (pos4 < 0 || (pos4 >= 0 && pos3 < pos4)))
            {
                DSArrayList array = new DSArrayList();

                // Strips the outer brackets, passing over any ']' inside quoted strings, then
                // splits at commas outside nested blocks and strings. Each piece is read
                // recursively, so [1,[2,3]] gives a list holding 1 and a list of 2 and 3.
                s = GetString(s, '[', ']', '\0', 0, -1, true, false);

                DSArrayList elements = SplitString(s, ',', '\0', 0, -1, true);

                if (elements != null)
                {
                    for (int i = 0; i < elements.Count; i++)
                    {
                        String elem_s = (String)elements[i];
                        array.Add(FromJsonString(elem_s));
                    }
                }
                return array;
            }

            // Hash
            if (pos4 >= 0 && (pos3 < 0 || (pos3 >= 0 && pos4 < pos3)))
            {
                DSHashtable hash = new DSHashtable();

                s = GetString(s, '{', '}', '\0', 0, -1, true, false);

                DSArrayList elements = SplitString(s, ',', '\0', 0, -1, true);

                if (elements != null)
                {
                    for (int i = 0; i < elements.Count; i++)
                    {
                        String elem_s = (String)elements[i];

                        // Entries without a colon are skipped. When a quote comes before the first
                        // colon, the quoted key's span is found and the colon is searched for from
                        // its closing quote, so "a:b" is not cut at its inner colon. For "ab":1
                        // the span is index 0, length 3, so the search starts at 3 and finds the
                        // colon at 4.
                        int p1 = elem_s.IndexOf(':');
                        int p2 = elem_s.IndexOf('"');
                        int p3 = elem_s.IndexOf('\'');

                        int p4 = p2;
                        if (p2 < 0 || (p3 >= 0 && p3 < p2))
                            p4 = p3;

                        if (p1 >= 0)
                        {
                            String name = "";

                            if (p4 >= 0 && p4 < p1)
                            {
                                int name_s = 0;
                                int name_e = 0;

                                if (p2 < 0 || (p3 >= 0 && p3 < p2))
                                    GetStringPositions(elem_s, '\'', '\'', '\\', 0, -1, out name_s, out name_e, false);
                                else
                                    GetStringPositions(elem_s, '"', '"', '\\', 0, -1, out name_s, out name_e, false);

                                p1 = elem_s.IndexOf(':', name_s + name_e);

                                if (p1 < 0)
                                    continue;
                            }

                            // The key is the text before the colon, trimmed of whitespace, with
                            // every double quote and apostrophe removed, including any inside the
                            // name; the text after the colon is read recursively as the value.
                            name = elem_s.Substring(0, p1).Trim(new char[] { '\n', '\r', ' ', '\t' }).Trim().Replace("\"", "").Replace("'", "");

                            hash[name] = FromJsonString(elem_s.Substring(p1 + 1, elem_s.Length - (p1 + 1)));
                        }
                    }
                }
                return hash;
            }

            return GetBasicObj(s);
        }

        /// <summary>
        /// Returns the inside of the first block delimited by c and c1. The span from
        /// GetStringPositions loses the opening delimiter and, if one is still there, a trailing
        /// c1. With doDecode, an escaped delimiter such as \" becomes the plain character. For "ab"
        /// the span index 0, length 3 becomes index 1, length 2, giving ab; "" gives an empty
        /// string. Text with no opening delimiter yields the whole range, less a trailing c1.
        /// </summary>
        public static String GetString(String s, char c, char c1, char e, int start, int length, bool doCheckForStrings, bool doDecode)
        {
            if (s == null)
                return null;

            if (s == "")
                return "";

            int ix_start = 0;
            int ix_end = 0;

            GetStringPositions(s, c, c1, e, start, length, out ix_start, out ix_end, doCheckForStrings);

            if (ix_end <= 0)
                return "";

            if (s[ix_start] == c)
            {
                ix_start++;
                ix_end--;
            }

            if (ix_end <= 0)
                return "";

            if (s[ix_start + ix_end - 1] == c1)
                ix_end--;

            if (ix_end <= 0)
                return "";

            // When nothing was trimmed, s itself is returned without decoding.
            if (ix_start == 0 && ix_end == s.Length)
                return s;

            String ss = s.Substring(ix_start, ix_end);

            if (doDecode)
            {
                ss = ss.Replace(e.ToString() + c.ToString(), c.ToString());
                if (c != c1)
                    ss = ss.Replace(e.ToString() + c1.ToString(), c1.ToString());
            }

            return ss;
        }

        // ret : 1=null str, 2=empty str, 3=start not found, 4=start escaped, 5=end not found, 6=ok
        public static int GetStringPositions(String s, char c, char c1, char e, int start, int length, out int ix_start, out int ix_length, bool doCheckForStrings)
        {
            // Finds the block that starts at the first c in the range and ends at its matching c1,
            // counting nesting when c and c1 differ. ix_start is the opener's index, and ix_length
            // runs from the opener up to, but not including, the closer. Quote delimiters switch
            // the string check off, so scanning a quoted string never looks for nested strings.
            if (c == '\'' || c1 == '"')
                doCheckForStrings = false;

            if (s == null)
            {
                ix_start = start;
                ix_length = 0;
                return 1;
            }

            // Start and length are clamped into the string; a negative length means to the end.
            if (start < 0)
                start = 0;
            if (start > s.Length)
                start = s.Length;
            if (length < 0)
                length = s.Length - start;
            if (length > s.Length - start)
                length = s.Length - start;

            if (s == "")
            {
                ix_start = start;
                ix_length = (start + length) - start;

                return 2;
            }

            int pos_start = s.IndexOf(c, start);

            if (pos_start > (start + length))
                pos_start = -1;

            if (pos_start < 0)
            {
                ix_start = start;
                ix_length = (start + length) - start;

                return 3;
            }

            // An opener preceded by the escape character starts no block; '\0' as e turns escaping
            // off.
            if (pos_start > 0 && s[pos_start - 1] == e && e > '\0')
            {
                ix_start = start;
                ix_length = (start + length) - start;

                return 4;
            }

            int ss = pos_start + 1;
            int depth = 1;

            // Each pass finds the next closer and, only when c differs from c1, the next opener
            // after ss. Whichever comes first moves depth up or down, unless it is preceded by e.
            // For [1,[2]] depth is 2 at index 3, 1 at 5 and 0 at 6, leaving ss at 7 and a length
            // of 6.
            while (depth > 0)
            {
                int new_ss1 = -1; // start of another

                if (c != c1 && ss < (start + length))
                    new_ss1 = s.IndexOf(c, ss);

                if (new_ss1 > (start + length))
                    new_ss1 = -1;


                int new_se11 = -1; // end of another

                if (ss < (start + length))
                    new_se11 = s.IndexOf(c1, ss);

                if (new_se11 > (start + length))
                    new_se11 = -1;

                // With no closer left, the block runs to the end of the range and the call returns
                // 5.
                if (new_se11 < 0) // not found
                {
                    ss = (start + length) + 1;
                    break;
                }

                // A quote that comes before both the next opener and the next closer starts a
                // string, which a nested call skips whole so brackets inside it are not counted;
                // ss then lands just past its closing quote.
                if (doCheckForStrings && ss < (start + length))
                {
                    int s_p1 = s.IndexOf('"', ss); // end of string with {}[]
                    if (s_p1 > (start + length))
                        s_p1 = -1;

                    int s_p2 = s.IndexOf('\'', ss); // end of string with {}[]
                    if (s_p2 > (start + length))
                        s_p2 = -1;

                    int s_pp = s_p1;
                    if (s_p1 < 0 || (s_p2 >= 0 && s_p2 < s_p1))
                        s_pp = s_p2;

                    if (s_pp >= 0)
                    {
                        if (new_ss1 < 0 || (new_ss1 >= 0 && s_pp < new_ss1))
                        {
                            if (new_se11 >= 0 && s_pp < new_se11)
                            {
                                int s_i = 0;
                                int s_l = 0;

                                if (s_p1 < 0 || (s_p2 >= 0 && s_p2 < s_p1))
                                    GetStringPositions(s, '\'', '\'', '\\', ss, -1, out s_i, out s_l, false);
                                else
                                    GetStringPositions(s, '"', '"', '\\', ss, -1, out s_i, out s_l, false);

                                ss = s_i + s_l + 1;

                                continue;
                            }
                        }
                    }
                }

                if (new_ss1 >= 0 && new_ss1 < new_se11)
                {
                    if (!(e > '\0' && s[new_ss1 - 1] == e))
                        depth++;
                    ss = new_ss1 + 1;
                }
                else
                {
                    if (!(e > '\0' && s[new_se11 - 1] == e))
                        depth--;
                    ss = new_se11 + 1;
                }
            }
            // For "a\"b" the escaped quote at 3 is passed over and the closer at 5 ends the block,
            // giving a length of 5.
            ix_start = pos_start;
            ix_length = ss - pos_start - 1;

            if (depth > 0)
                return 5;
            else
                return 6;
        }

        /// <summary>
        /// Reads a bare scalar with whitespace trimmed and case ignored, so TRUE, Null and nil are
        /// recognised. The listed zero spellings are matched first because the later tests accept
        /// only readings above zero. An int is returned when DSConvert's double and int readings
        /// agree, and a double when only the double reading is above zero. Anything else returns
        /// the untrimmed input run through JsonDecode.
        /// </summary>
        public static Object GetBasicObj(String s)
        {
            if (s == null)
                return null;

            String ss = s.Trim(new char[] { '\n', '\r', ' ', '\t' }).Trim().ToLower();

            if (ss == "" || ss == "null" || ss == "nil")
                return null;

            if (ss == "true")
                return true;

            if (ss == "false")
                return false;

            if (ss == "0" || ss == "0x0" || ss == "0x00" || ss == "nan")
                return (int)0;

            double d = DSConvert.ToDouble(ss, 0);
            int i = DSConvert.ToInt(ss, 0);

            if (d > 0 && i > 0 && d == i)
                return i;
            else
            {
                if (d > 0)
                    return d;

                if (i > 0)
                    return i;
            }
            return JsonDecode(s); // string
        }

        /// <summary>
        /// Cuts s at each c outside quoted strings and bracketed blocks and keeps the pieces
        /// untrimmed. Adjacent or trailing separators give empty pieces, and an empty range gives
        /// one empty piece. With no escape character and no string check, all of s is split with
        /// string.Split instead.
        /// </summary>
        public static DSArrayList SplitString(String s, char c, char e, int start, int length, bool doCheckForStrings)
        {
            if (s == null)
                return null;

            if (start < 0)
                start = 0;
            if (start > s.Length)
                start = s.Length;
            if (length < 0)
                length = s.Length - start;
            if (length > s.Length - start)
                length = s.Length - start;

            DSArrayList ret = new DSArrayList();

            if (e == 0 && !doCheckForStrings)
            {
                String[] rett = s.Split(c);

                foreach (String t in rett)
                    ret.Add(t);
                return ret;
            }

            int ps = start;

            for (int p = start; p < (start + length); p++)
            {
                // A quote or opening bracket is jumped to its closing character, found by
                // GetStringPositions, so separators inside it stay; 1,[2,3],"a,b" gives 1, [2,3]
                // and "a,b".
                if (s[p] == '"' || s[p] == '\'' || s[p] == '[' || s[p] == '{')
                {
                    int ss = 0; int le = 0;

                    if (s[p] == '"')
                        GetStringPositions(s, '"', '"', '\\', p, (start + length) - p, out ss, out le, false);

                    if (s[p] == '\'')
                        GetStringPositions(s, '\'', '\'', '\\', p, (start + length) - p, out ss, out le, false);

                    if (s[p] == '[')
                        GetStringPositions(s, '[', ']', '\0', p, (start + length) - p, out ss, out le, true);

                    if (s[p] == '{')
                        GetStringPositions(s, '{', '}', '\0', p, (start + length) - p, out ss, out le, true);

                    // The jump lands on the closing character and the loop step moves past it; the
                    // test keeps p from moving backwards.
                    if (ss + le > p)
                        p = ss + le;

                    continue;
                }

                if (s[p] == c)
                {
                    if (ps >= p)
                        ret.Add("");
                    else
                        ret.Add(s.Substring(ps, p - ps));
                    ps = p + 1;
                }
            }

            // The text after the last separator is always added, as an empty piece when nothing
            // follows it.
            if (ps >= (start + length))
                ret.Add("");
            else
                ret.Add(s.Substring(ps, (start + length) - ps));

            return ret;
        }
	}
}
