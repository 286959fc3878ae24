// Stand-in for the filer SDK's NaElement (NetApp.Manage), which no package registry serves: written from the
// calls LannoNex.NaWrapper makes. One XML element of a request or reply: name, text, attributes, children.
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace NetApp.Manage
{
    public class NaElement
    {
        private readonly string _name;
        private string _content;
        private readonly List<NaElement> _children = new List<NaElement>();
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        public NaElement(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public void AddChildElement(NaElement child)
        {
            _children.Add(child);
        }

        public void AddNewChild(string name, string content)
        {
            var child = new NaElement(name);
            child._content = content;
            _children.Add(child);
        }

        /// <summary>The first child of that name, or null.</summary>
        public NaElement GetChildByName(string name)
        {
            return _children.Find(c => c._name == name);
        }

        /// <summary>The text of the first child of that name, or null when there is none.</summary>
        public string GetChildContent(string name)
        {
            NaElement child = GetChildByName(name);
            return child == null ? null : child._content;
        }

        public string GetContent()
        {
            return _content;
        }

        public List<NaElement> GetChildren()
        {
            return new List<NaElement>(_children);
        }

        /// <summary>The attribute's value, or null when the element does not carry it.</summary>
        public string GetAttr(string name)
        {
            string value;
            return _attributes.TryGetValue(name, out value) ? value : null;
        }

        internal void SetContent(string content)
        {
            _content = content;
        }

        internal void SetAttr(string name, string value)
        {
            _attributes[name] = value;
        }

        /// <summary>
        /// Written by hand rather than with XmlWriter, so that an element without a name (which NaFacade
        /// sends to provoke the authentication check) can still be sent.
        /// </summary>
        internal void WriteTo(StringBuilder xml)
        {
            xml.Append('<').Append(_name);
            foreach (KeyValuePair<string, string> attribute in _attributes)
            {
                xml.Append(' ').Append(attribute.Key).Append("=\"").Append(SecurityElement.Escape(attribute.Value)).Append('"');
            }
            xml.Append('>');
            if (_content != null)
            {
                xml.Append(SecurityElement.Escape(_content));
            }
            foreach (NaElement child in _children)
            {
                child.WriteTo(xml);
            }
            xml.Append("</").Append(_name).Append('>');
        }
    }
}
