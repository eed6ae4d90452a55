// Stand-in for Chilkat.Xml: an XML node addressed by tag paths "a|b[1]|c" (zero-based sibling indexes, tags
// matched literally, prefix included), on System.Xml.
using System;
using System.Linq;
using System.Xml;

namespace Chilkat
{
    public class Xml
    {
        private XmlDocument doc = new XmlDocument();
        internal XmlElement Node;

        public Xml()
        {
            Node = (XmlElement)doc.AppendChild(doc.CreateElement("root"));
        }

        public string Tag
        {
            get => Node.Name;
            set
            {
                // Only the children move to the new element, so the old element's attributes are
                // dropped, while Chilkat's Tag setter just renames the node and keeps them.
                var e = doc.CreateElement(value);
                while (Node.HasChildNodes) e.AppendChild(Node.FirstChild);
                Node.ParentNode.ReplaceChild(e, Node);
                Node = e;
            }
        }

        public bool LoadXmlFile(string path)
        {
            var d = new XmlDocument { PreserveWhitespace = true };
            try { d.Load(path); }
            catch (Exception e) when (e is XmlException || e is System.IO.IOException || e is UnauthorizedAccessException) { return false; }
            return SetDocument(d);
        }

        public bool LoadXml(string xmlText)
        {
            var d = new XmlDocument { PreserveWhitespace = true };
            try { d.LoadXml(xmlText.TrimStart('\uFEFF')); }
            catch (XmlException) { return false; }
            return SetDocument(d);
        }

        /// <summary>Text of the node at the path; "" when there is no such node.</summary>
        public string GetChildContent(string tagPath) => Find(tagPath, false)?.InnerText ?? "";

        public void UpdateChildContent(string tagPath, string content) => Find(tagPath, true).InnerText = content;

        public bool UpdateAttrAt(string tagPath, bool autoCreate, string attrName, string attrValue)
        {
            var e = Find(tagPath, autoCreate);
            if (e == null) return false;
            e.SetAttribute(attrName, attrValue);
            return true;
        }

        internal bool SetDocument(XmlDocument d)
        {
            doc = d;
            Node = d.DocumentElement;
            return Node != null;
        }

        private XmlElement Find(string tagPath, bool create)
        {
            var cur = Node;
            foreach (var part in tagPath.Split('|'))
            {
                string name = part;
                int index = 0, b = part.IndexOf('[');
                if (b > 0)
                {
                    name = part.Substring(0, b);
                    index = int.Parse(part.Substring(b + 1, part.Length - b - 2));
                }
                var same = cur.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name).ToList();
                if (index >= same.Count && !create) return null;
                while (same.Count <= index) same.Add((XmlElement)cur.AppendChild(doc.CreateElement(name)));
                cur = same[index];
            }
            return cur;
        }
    }
}
