// Stand-in for the CAD host's tool palette library: catalog items, read from and saved to catalog
// files (.atc) in a plain XML format of its own. Element name = type (Catalog, Category, Package,
// Palette; any other name is a plain CatalogItem), attributes ID, Revision ("23.0.12"),
// UserModified, Link (the item is read from that file, relative to the linking one) and any
// other attribute, kept as it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Windows.ToolPalette
{
    [Flags]
    public enum SaveFlags { None = 0, UpdateVersion = 1, AvoidOverwrite = 2, RemoveUnusedEmbeddedFile = 4 }

    public enum CatalogItemType { Palette }

    public class CatalogItem
    {
        private readonly List<CatalogItem> children = new List<CatalogItem>();
        private Dictionary<string, string> attributes = new Dictionary<string, string>();
        private string elementName;
        private string revision;
        private bool userModified;
        internal string Link;

        public Guid ID { get; private set; }

        /// <summary>
        /// The file the item was read from or saved to, else null.
        /// </summary>
        public Uri Url { get; private set; }

        public CatalogItem Parent { get; private set; }

        public bool HasChildren { get { return children.Count > 0; } }

        public int ChildCount { get { return children.Count; } }

        public CatalogItem GetChild(int index)
        {
            return children[index];
        }

        public void AddChild(CatalogItem child)
        {
            InsertChild(children.Count, child);
        }

        /// <summary>
        /// An index past the end appends.
        /// </summary>
        public void InsertChild(int index, CatalogItem child)
        {
            child.Parent = this;
            children.Insert(Math.Min(index, children.Count), child);
        }

        public void DetachChild(CatalogItem child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public void DeleteChild(CatalogItem child)
        {
            DetachChild(child);
        }

        public bool IsUserModified()
        {
            return userModified;
        }

        public void GetRevision(out int major, out int minor, out int build)
        {
            int[] parts = (revision ?? string.Empty).Split('.').Select(each => int.TryParse(each, out int value) ? value : 0).Concat(new int[3]).ToArray();
            major = parts[0];
            minor = parts[1];
            build = parts[2];
        }

        /// <summary>
        /// A copy with no parent and no file; with deep, its descendants are copied too; without
        /// keepId, the copy gets a new ID.
        /// </summary>
        public CatalogItem Clone(bool deep, bool keepId)
        {
            CatalogItem copy = (CatalogItem)Activator.CreateInstance(GetType(), true);
            copy.elementName = elementName;
            copy.Link = Link;
            copy.ID = keepId ? ID : Guid.NewGuid();
            copy.CopyFrom(this, true);
            if (deep)
            {
                foreach (CatalogItem child in children)
                    copy.AddChild(child.Clone(true, keepId));
            }
            return copy;
        }

        /// <summary>
        /// Takes the source's attributes, not its ID or children; its revision and user flag only
        /// when both are the same item.
        /// </summary>
        public void CopyFrom(CatalogItem source, bool sameItem)
        {
            attributes = new Dictionary<string, string>(source.attributes);
            if (sameItem)
            {
                revision = source.revision;
                userModified = source.userModified;
            }
        }

        /// <summary>
        /// Writes the item to uri.LocalPath, and each linked descendant to its own file. Mono reads
        /// "file:////dir/x.atc" as \\dir\x.atc: its separators are made the system's.
        /// </summary>
        public void Save(Uri uri, SaveFlags flags)
        {
            string path = Path.GetFullPath(uri.LocalPath.Replace('\\', Path.DirectorySeparatorChar));
            if ((flags & SaveFlags.AvoidOverwrite) != 0)
            {
                string stem = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
                for (int number = 2; File.Exists(path) && ReadID(path) != ID; number++)
                    path = string.Format("{0} ({1}){2}", stem, number, Path.GetExtension(path));
            }
            if ((flags & SaveFlags.UpdateVersion) != 0)
                revision = string.Format("{0}.{1}.0", Util.MajorVersion, Util.MinorVersion);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(ToXml(path, flags)).Save(path);
            Url = new Uri(path);
        }

        private XElement ToXml(string path, SaveFlags flags)
        {
            XElement xml = new XElement(elementName ?? GetType().Name, new XAttribute("ID", ID));
            if (revision != null)
                xml.SetAttributeValue("Revision", revision);
            if (userModified)
                xml.SetAttributeValue("UserModified", "true");
            foreach (KeyValuePair<string, string> attribute in attributes)
                xml.SetAttributeValue(attribute.Key, attribute.Value);
            foreach (CatalogItem child in children)
            {
                if (child.Link == null)
                {
                    xml.Add(child.ToXml(path, flags));
                    continue;
                }
                child.Save(new Uri(Path.Combine(Path.GetDirectoryName(path), child.Link)), flags & ~SaveFlags.AvoidOverwrite);
                xml.Add(new XElement(child.GetType().Name, new XAttribute("Link", child.Link)));
            }
            return xml;
        }

        private static Guid ReadID(string path)
        {
            Guid id;
            Guid.TryParse((string)XDocument.Load(path).Root.Attribute("ID"), out id);
            return id;
        }

        internal static CatalogItem Load(string path)
        {
            CatalogItem item = FromXml(XDocument.Load(path).Root, path);
            item.Url = new Uri(path);
            return item;
        }

        private static CatalogItem FromXml(XElement xml, string path)
        {
            string link = (string)xml.Attribute("Link");
            if (link != null)
            {
                string linkedPath = Path.Combine(Path.GetDirectoryName(path), link);
                if (File.Exists(linkedPath))
                {
                    CatalogItem linked = Load(linkedPath);
                    linked.Link = link;
                    return linked;
                }
            }
            string name = xml.Name.LocalName;
            Type type = typeof(CatalogItem).Assembly.GetType(typeof(CatalogItem).Namespace + "." + name);
            CatalogItem item = type != null && typeof(CatalogItem).IsAssignableFrom(type) ? (CatalogItem)Activator.CreateInstance(type, true) : new CatalogItem { elementName = name };
            foreach (XAttribute attribute in xml.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case "ID": item.ID = Guid.Parse(attribute.Value); break;
                    case "Revision": item.revision = attribute.Value; break;
                    case "UserModified": item.userModified = bool.Parse(attribute.Value); break;
                    case "Link": item.Link = attribute.Value; break;
                    default: item.attributes[attribute.Name.LocalName] = attribute.Value; break;
                }
            }
            foreach (XElement child in xml.Elements())
                item.AddChild(FromXml(child, path));
            return item;
        }
    }

    public class Catalog : CatalogItem
    {
    }

    public class Category : CatalogItem
    {
    }

    public class Package : CatalogItem
    {
    }

    public class Palette : CatalogItem
    {
    }
}
