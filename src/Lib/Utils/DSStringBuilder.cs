/*
 * Collects text by plain string concatenation, so each Append builds a new string from the old
 * text plus the new piece. ToString returns the collected text, and implicit conversions let a
 * string start a builder or a builder stand in for a string.
 */
using System;

namespace GALRALIX.Lib.Utils
{
    public class DSStringBuilder
    {
        private String _LogString;

        public int Length
        {
            get;
            set;
        }

        public DSStringBuilder()
        {
            _LogString = "";
        }

        public void Append(string log)
        {
            _LogString = _LogString + log;
        }

        public void Append(object o)
        {
            // A null object passes null, which concatenates as nothing and leaves the text
            // unchanged.
            Append(o?.ToString());
        }

        /// <summary>
        /// A builder that starts with the text s.
        /// </summary>
        public static implicit operator DSStringBuilder(string s)
        {
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append(s);
            return sb;
        }

        public static implicit operator string(DSStringBuilder sb)
        {
            // A null builder converts to a null string instead of throwing.
            return sb?.ToString();
        }

        public override string ToString()
        {
            return _LogString;
        }

    }
}
