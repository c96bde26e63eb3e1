using System.Collections.Generic;
using System.Xml;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// Reads server replies as text: a node is found by its tag name from a start offset, and its
    /// attributes and content are cut out of the string, so text around the nodes is tolerated.
    /// Also a few helpers over parsed XmlNode trees.
    /// </summary>
    public static class DSXML
    {
        #region Text search

        /// <summary>
        /// Offset of the first "&lt;nodeName" tag at or after k whose name ends there (followed by
        /// a space, '>' or '/'), or -1.
        /// </summary>
        private static int FindTag(string nodeName, string content, int k)
        {
            if (content == null || nodeName == null || nodeName == "") return -1;
            if (k < 0) k = 0;
            string tag = "<" + nodeName;
            while (k < content.Length)
            {
                int pos = content.IndexOf(tag, k, System.StringComparison.Ordinal);
                if (pos < 0) return -1;
                int e = pos + tag.Length;
                if (e < content.Length && (content[e] == '>' || content[e] == '/' || char.IsWhiteSpace(content[e])))
                    return pos;
                k = e;
            }
            return -1;
        }

        /// <summary>
        /// End (exclusive) of the opening tag that starts at pos, or -1.
        /// </summary>
        private static int TagEnd(string content, int pos)
        {
            bool inQuote = false;
            for (int i = pos + 1; i < content.Length; i++)
            {
                char c = content[i];
                if (c == '"') inQuote = !inQuote;
                else if (c == '>' && !inQuote) return i + 1;
            }
            return -1;
        }

        /// <summary>
        /// Finds the element nodeName that starts at pos and gives the end of its opening tag, the
        /// start of its closing tag and its end (all -1 when unclosed). Nested elements of the same
        /// name are paired, so the outer element is returned whole.
        /// </summary>
        private static bool NodeBounds(string nodeName, string content, int pos, out int openEnd, out int closeStart, out int end)
        {
            openEnd = TagEnd(content, pos);
            closeStart = -1;
            end = -1;
            if (openEnd < 0) return false;
            if (content[openEnd - 2] == '/')
            {
                // A self-closing tag has no content.
                closeStart = openEnd;
                end = openEnd;
                return true;
            }
            string close = "</" + nodeName + ">";
            int depth = 1;
            int k = openEnd;
            while (depth > 0)
            {
                int nextClose = content.IndexOf(close, k, System.StringComparison.Ordinal);
                if (nextClose < 0) return false;
                int nextOpen = FindTag(nodeName, content, k);
                if (nextOpen >= 0 && nextOpen < nextClose)
                {
                    int oe = TagEnd(content, nextOpen);
                    if (oe < 0) return false;
                    if (content[oe - 2] != '/') depth++;
                    k = oe;
                    continue;
                }
                depth--;
                k = nextClose + close.Length;
                if (depth == 0)
                {
                    closeStart = nextClose;
                    end = k;
                }
            }
            return true;
        }

        /// <summary>
        /// The first element nodeName at or after offset k, tags included, and in position its
        /// offset in content. Not found gives "" and position -1. node_type 0 and 1 (used by list
        /// walks) find the node the same way: a walk goes on from position + the length returned.
        /// </summary>
        public static string GetXMLNode(string nodeName, ref string content, int k, int node_type, out int position)
        {
            position = -1;
            int pos = FindTag(nodeName, content, k);
            if (pos < 0) return "";
            int openEnd, closeStart, end;
            if (!NodeBounds(nodeName, content, pos, out openEnd, out closeStart, out end)) return "";
            position = pos;
            return content.Substring(pos, end - pos);
        }

        /// <summary>
        /// As GetXMLNode, but gives the node's inner text without its own tags; position is still
        /// the offset of the opening tag.
        /// </summary>
        public static string GetXMLNode1(string nodeName, ref string content, int k, int node_type, out int position)
        {
            position = -1;
            int pos = FindTag(nodeName, content, k);
            if (pos < 0) return "";
            int openEnd, closeStart, end;
            if (!NodeBounds(nodeName, content, pos, out openEnd, out closeStart, out end)) return "";
            position = pos;
            return content.Substring(openEnd, closeStart - openEnd);
        }

        /// <summary>
        /// The content of the first element nodeName at or after k, with entities and CDATA decoded;
        /// "" when the node is missing or empty. node_type 2 takes only a direct child of the
        /// element that starts the text (so &lt;name&gt; of a record is not taken from a linked
        /// object inside it); other values take the first match at any depth.
        /// </summary>
        public static string GetXMLNodeContent(string nodeName, ref string content, int k = 0, int node_type = 0)
        {
            if (content == null) return "";
            int pos;
            if (node_type == 2)
                pos = FindChild(nodeName, content, k);
            else
                pos = FindTag(nodeName, content, k);
            if (pos < 0) return "";
            int openEnd, closeStart, end;
            if (!NodeBounds(nodeName, content, pos, out openEnd, out closeStart, out end)) return "";
            return Decode(content.Substring(openEnd, closeStart - openEnd));
        }

        /// <summary>
        /// Offset of a direct child nodeName of the first element at or after k, or -1.
        /// </summary>
        private static int FindChild(string nodeName, string content, int k)
        {
            if (k < 0) k = 0;
            int root = content.IndexOf('<', k);
            while (root >= 0 && root + 1 < content.Length && (content[root + 1] == '?' || content[root + 1] == '!'))
                root = content.IndexOf('<', root + 1);
            if (root < 0) return -1;
            int i = TagEnd(content, root);
            if (i < 0 || content[i - 2] == '/') return -1;
            int depth = 0;
            while (i >= 0 && i < content.Length)
            {
                int lt = content.IndexOf('<', i);
                if (lt < 0 || lt + 1 >= content.Length) return -1;
                if (content.Substring(lt).StartsWith("<![CDATA[", System.StringComparison.Ordinal))
                {
                    int ce = content.IndexOf("]]>", lt, System.StringComparison.Ordinal);
                    if (ce < 0) return -1;
                    i = ce + 3;
                    continue;
                }
                if (content[lt + 1] == '/')
                {
                    // The closing tag of the root ends the search.
                    if (depth == 0) return -1;
                    depth--;
                    i = content.IndexOf('>', lt) + 1;
                    continue;
                }
                int te = TagEnd(content, lt);
                if (te < 0) return -1;
                if (depth == 0 && FindTag(nodeName, content, lt) == lt) return lt;
                if (content[lt + 1] != '!' && content[lt + 1] != '?' && content[te - 2] != '/') depth++;
                i = te;
            }
            return -1;
        }

        /// <summary>
        /// The value of attribute paramName in the first tag at or after k; "" when the tag lacks it.
        /// </summary>
        public static string GetXMLParam(string paramName, ref string content, int k = 0)
        {
            if (content == null || paramName == null) return "";
            if (k < 0) k = 0;
            int pos = content.IndexOf('<', k);
            while (pos >= 0 && pos + 1 < content.Length && (content[pos + 1] == '?' || content[pos + 1] == '!' || content[pos + 1] == '/'))
                pos = content.IndexOf('<', pos + 1);
            if (pos < 0) return "";
            return TagParam(paramName, content, pos);
        }

        /// <summary>
        /// The value of attribute paramName of the first element nodeName at or after k; "" when
        /// either is missing.
        /// </summary>
        public static string GetXMLNodeParam(string nodeName, string paramName, ref string content, int k)
        {
            int pos = FindTag(nodeName, content, k);
            if (pos < 0) return "";
            return TagParam(paramName, content, pos);
        }

        private static string TagParam(string paramName, string content, int pos)
        {
            int end = TagEnd(content, pos);
            if (end < 0) return "";
            string tag = content.Substring(pos, end - pos);
            int i = 0;
            while (i < tag.Length)
            {
                int p = tag.IndexOf(paramName + "=\"", i, System.StringComparison.Ordinal);
                if (p < 0) return "";
                // The name must stand alone: "id" is not read out of "sid".
                if (p > 0 && char.IsWhiteSpace(tag[p - 1]))
                {
                    int vs = p + paramName.Length + 2;
                    int ve = tag.IndexOf('"', vs);
                    if (ve < 0) return "";
                    return Decode(tag.Substring(vs, ve - vs));
                }
                i = p + paramName.Length;
            }
            return "";
        }

        private static string Decode(string s)
        {
            if (s.Length > 12 && s.StartsWith("<![CDATA[", System.StringComparison.Ordinal) && s.EndsWith("]]>", System.StringComparison.Ordinal))
                return s.Substring(9, s.Length - 12);
            if (s.IndexOf('&') < 0) return s;
            return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        #endregion

        #region XmlNode helpers

        /// <summary>
        /// The root element of the XML text, or null when it does not parse.
        /// </summary>
        public static XmlNode GetXMLNode(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc.DocumentElement;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// The child nodes of node, in document order; with a name, only the children of that name.
        /// </summary>
        public static IList<XmlNode> GetXMLNodeList(XmlNode node, string name)
        {
            if (node == null) return null;
            List<XmlNode> list = new List<XmlNode>();
            foreach (XmlNode n in node.ChildNodes)
            {
                if (name == null || n.Name == name) list.Add(n);
            }
            return list;
        }

        public static XmlAttributeCollection GetXMLNodeAttributeList(XmlNode node)
        {
            return node?.Attributes;
        }

        public static XmlAttribute GetXMLNodeAttribute(XmlNode node, string name)
        {
            return node?.Attributes?[name];
        }

        public static string GetXMLNodeText(XmlNode node)
        {
            return node?.InnerText;
        }

        #endregion
    }
}
