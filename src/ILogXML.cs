/*
 * Keeps the migration log as one in-memory XML document under a MigrationLog root, and rewrites
 * the whole file after each entry or section start so the file can be loaded at any point. Entries
 * go under a cursor element. Starting a section appends a Section element and moves the cursor
 * into it. Ending one moves the cursor back to its parent, so starts and ends must pair.
 */
using System.IO;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public enum LogOperation { Info, Error, Modify, Add }

    public enum LogCategory { XML, UserID, DefaultApp, CustomFile }

    public enum LogSection { Ribbon }

    /// <summary>
    /// The migration's XML log.
    /// </summary>
    public interface ILogXML
    {
        void LogXMLElement(LogOperation operation, LogCategory category, string text);
        void LogXMLStartSection(LogSection section);
        void LogXMLEndSection();
    }

    /// <summary>
    /// Writes the XML log to its file after every call, so the file is always valid XML:
    /// &lt;Info Category="XML"&gt;text&lt;/Info&gt;, sections as &lt;Section Name="Ribbon"&gt;.
    /// </summary>
    public class LogXML : ILogXML
    {
        private readonly XDocument m_document = new XDocument(new XElement("MigrationLog"));
        private XElement m_current;

        public string FileName { get; private set; }

        public LogXML(string fileName)
        {
            this.FileName = fileName;
            this.m_current = m_document.Root;
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            Save();
        }

        public void LogXMLElement(LogOperation operation, LogCategory category, string text)
        {
            // For example, Add with CustomFile and "x" appends <Add Category="CustomFile">x</Add>
            // under the cursor.
            m_current.Add(new XElement(operation.ToString(), new XAttribute("Category", category), text));
            Save();
        }

        public void LogXMLStartSection(LogSection section)
        {
            XElement element = new XElement("Section", new XAttribute("Name", section));
            m_current.Add(element);
            m_current = element;
            Save();
        }

        public void LogXMLEndSection()
        {
            // Only the cursor moves here, so nothing is saved. At the root, Parent is null and the
            // cursor stays on the root, so an extra end does no harm.
            m_current = m_current.Parent ?? m_document.Root;
        }

        private void Save()
        {
            m_document.Save(FileName);
        }
    }
}
