// Stand-in for the utilities library's XML wrapper: a cursor over one element of a
// System.Xml document. Wrappers made from one another share the same XmlDocument.
using System;
using System.Xml;

namespace VAIOCare.Utilities.KeyUtilities
{
    /// <summary>
    /// A cursor over an element of an XmlDocument. Lookups of a missing child or attribute
    /// give "" (never null); no member throws on ordinary input.
    /// </summary>
    public class XMLWrapper
    {
        private XmlDocument _doc;
        private XmlElement _node;

        // Set by ClearCurrentChild: the cursor's node was removed, and NextSibling2 goes on from here.
        private bool _removed;
        private XmlElement _nextAfterRemoved;

        /// <summary>An empty document with no current node yet.</summary>
        public XMLWrapper()
        {
            _doc = new XmlDocument { XmlResolver = null };
            Encoding = string.Empty;
        }

        private XMLWrapper(XMLWrapper owner, XmlElement node)
        {
            _doc = owner._doc;
            _node = node;
            Encoding = owner.Encoding;
            Standalone = owner.Standalone;
        }

        /// <summary>Encoding written in the XML declaration on save ("" for none).</summary>
        public string Encoding { get; set; }

        /// <summary>Whether the XML declaration on save says standalone="yes".</summary>
        public bool Standalone { get; set; }

        /// <summary>
        /// The current element's name ("" if none). Setting it on an empty wrapper creates the
        /// document element; on an existing element it renames it, keeping attributes and children.
        /// </summary>
        public string Tag
        {
            get { return _node != null ? _node.Name : string.Empty; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                XmlElement element = _doc.CreateElement(value);
                if (_node == null)
                {
                    if (_doc.DocumentElement != null)
                    {
                        _doc.RemoveChild(_doc.DocumentElement);
                    }
                    _doc.AppendChild(element);
                }
                else
                {
                    foreach (XmlAttribute attribute in _node.Attributes)
                    {
                        element.SetAttribute(attribute.Name, attribute.Value);
                    }
                    while (_node.FirstChild != null)
                    {
                        element.AppendChild(_node.FirstChild);
                    }
                    if (_node.ParentNode != null)
                    {
                        _node.ParentNode.ReplaceChild(element, _node);
                    }
                }
                MoveTo(element);
            }
        }

        /// <summary>Loads a file and puts the cursor on its document element; false on a missing or bad file.</summary>
        public bool LoadXmlFile(string path)
        {
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(path);
                if (doc.DocumentElement == null)
                {
                    return false;
                }
                _doc = doc;
                MoveTo(doc.DocumentElement);
                XmlDeclaration declaration = doc.FirstChild as XmlDeclaration;
                if (declaration != null)
                {
                    Encoding = declaration.Encoding ?? string.Empty;
                    Standalone = string.Equals(declaration.Standalone, "yes", StringComparison.OrdinalIgnoreCase);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Saves the whole document with an XML declaration; false on error.</summary>
        public bool SaveXml(string path)
        {
            try
            {
                XmlDeclaration declaration = _doc.CreateXmlDeclaration("1.0",
                    string.IsNullOrEmpty(Encoding) ? null : Encoding, Standalone ? "yes" : null);
                if (_doc.FirstChild is XmlDeclaration)
                {
                    _doc.ReplaceChild(declaration, _doc.FirstChild);
                }
                else
                {
                    _doc.InsertBefore(declaration, _doc.FirstChild);
                }
                _doc.Save(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Sets an attribute on the current element (e.g. "xmlns:xsi").</summary>
        public void AddAttribute(string name, string value)
        {
            if (_node != null && !string.IsNullOrEmpty(name))
            {
                _node.SetAttribute(name, value ?? string.Empty);
            }
        }

        /// <summary>
        /// Appends a child element (with the text, if any) to the current element, or makes it the
        /// document element of an empty wrapper; returns a new wrapper on it, or null on error.
        /// </summary>
        public XMLWrapper NewChild(string tag, string text)
        {
            try
            {
                XmlElement child = _doc.CreateElement(tag);
                if (!string.IsNullOrEmpty(text))
                {
                    child.InnerText = text;
                }
                if (_node != null)
                {
                    _node.AppendChild(child);
                }
                else
                {
                    _doc.AppendChild(child);
                }
                return new XMLWrapper(this, child);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The first element with the tag below the current one: a direct child first, else the first descendant.</summary>
        public XMLWrapper FindChild(string tag)
        {
            XmlElement found = Child(tag);
            if (found == null && _node != null && !string.IsNullOrEmpty(tag))
            {
                found = _node.GetElementsByTagName(tag)[0] as XmlElement;
            }
            return Wrap(found);
        }

        /// <summary>The direct child element with the tag, or null.</summary>
        public XMLWrapper GetChildWithTag(string tag) => Wrap(Child(tag));

        /// <summary>The first child element, or null.</summary>
        public XMLWrapper FirstChild() => Wrap(ChildAt(0));

        /// <summary>Moves this cursor to its first child element; false (cursor unchanged) if none.</summary>
        public bool FirstChild2() => MoveTo(ChildAt(0));

        /// <summary>
        /// Moves this cursor to the next sibling element; false if none. After ClearCurrentChild
        /// it moves to the element that followed the removed one.
        /// </summary>
        public bool NextSibling2() => _removed ? MoveTo(_nextAfterRemoved) : _node != null && MoveTo(NextElement(_node));

        /// <summary>Removes the current node from the document; NextSibling2 still goes on to the node that followed it.</summary>
        public void ClearCurrentChild()
        {
            if (_node == null || _removed || _node.ParentNode == null)
            {
                return;
            }
            _nextAfterRemoved = NextElement(_node);
            _node.ParentNode.RemoveChild(_node);
            _removed = true;
        }

        /// <summary>Inner text of the first direct child element with the tag; "" if none.</summary>
        public string GetChildContent(string tag)
        {
            bool found = false;
            return GetChildContent(tag, ref found);
        }

        /// <summary>Inner text of the first direct child element with the tag; "" and found=false if none.</summary>
        public string GetChildContent(string tag, ref bool found)
        {
            XmlElement child = Child(tag);
            found = child != null;
            return found ? child.InnerText : string.Empty;
        }

        /// <summary>Inner text of the index-th (0-based) child element; "" if none.</summary>
        public string GetChildContentByIndex(int index) => ChildAt(index)?.InnerText ?? string.Empty;

        /// <summary>Inner text of the child element with the tag whose attribute equals the value; "" if none.</summary>
        public string GetChildContentsByAttribute(string tag, string attr, string value)
        {
            bool found = false;
            return GetChildContentsByAttribute(tag, attr, value, ref found);
        }

        /// <summary>Inner text of the child element with the tag whose attribute equals the value; "" and found=false if none.</summary>
        public string GetChildContentsByAttribute(string tag, string attr, string value, ref bool found)
        {
            XmlElement child = ChildWithAttribute(tag, attr, value);
            found = child != null;
            return found ? child.InnerText : string.Empty;
        }

        /// <summary>Value of the attribute on the first child element with the tag; "" if none.</summary>
        public string GetChildAttriValueByAttributesOne(string tag, string attr) => AttributeOf(Child(tag), attr);

        /// <summary>On the child element with the tag whose attribute equals the value: the value of wantedAttr; "" if none.</summary>
        public string GetChildAttriValueByDeffAttributes(string tag, string attr, string value, string wantedAttr) =>
            AttributeOf(ChildWithAttribute(tag, attr, value), wantedAttr);

        /// <summary>The current element's attribute; "" if missing.</summary>
        public string GetAttrValue(string name) => AttributeOf(_node, name);

        private bool MoveTo(XmlElement element)
        {
            if (element == null)
            {
                return false;
            }
            _node = element;
            _removed = false;
            _nextAfterRemoved = null;
            return true;
        }

        private static string AttributeOf(XmlElement element, string name) =>
            element != null && !string.IsNullOrEmpty(name) ? element.GetAttribute(name) : string.Empty;

        private XMLWrapper Wrap(XmlElement element) => element != null ? new XMLWrapper(this, element) : null;

        private static XmlElement NextElement(XmlNode node)
        {
            XmlNode next = node.NextSibling;
            while (next != null && !(next is XmlElement))
            {
                next = next.NextSibling;
            }
            return (XmlElement)next;
        }

        private XmlElement ChildAt(int index)
        {
            if (_node == null || index < 0)
            {
                return null;
            }
            foreach (XmlNode child in _node.ChildNodes)
            {
                if (child is XmlElement && index-- == 0)
                {
                    return (XmlElement)child;
                }
            }
            return null;
        }

        private XmlElement Child(string tag) => ChildWithAttribute(tag, null, null);

        // The first direct child element with the tag and, if attr is given, with attr equal to value.
        private XmlElement ChildWithAttribute(string tag, string attr, string value)
        {
            if (_node == null || string.IsNullOrEmpty(tag))
            {
                return null;
            }
            foreach (XmlNode child in _node.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null && element.Name == tag
                    && (attr == null || (element.HasAttribute(attr) && element.GetAttribute(attr) == (value ?? string.Empty))))
                {
                    return element;
                }
            }
            return null;
        }
    }
}
