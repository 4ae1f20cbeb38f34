/*
 * Keeps an in-memory list of recording history entries in step with an XML file that holds one
 * top-level HistoryItem element per entry, with no enclosing root. The constructor loads the file
 * once. After that, AppendItem appends only the new element, while deletes, read-marking and full
 * saves rewrite the whole file from the list, and ClearItems deletes the file. Each entry is
 * written child by child, skipping empty values, and read back by element name, so a missing child
 * falls back to a default. All file access goes through one static lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.Linq;


namespace IxveTor
{
    public class HistoryManager
    {
        /// <summary>
        /// Because the lock is static, it serialises file reads and writes across every
        /// HistoryManager in the process, even ones with different paths. The HistoryItems list
        /// itself is not guarded by it.
        /// </summary>
        private static readonly object thisLock = new object();

        private readonly string filePath;

        public List<HistoryItem> HistoryItems { get; private set; }

        /// <summary>
        /// A null or empty path gives an empty list, and every later save, append or clear then
        /// leaves the disk untouched.
        /// </summary>
        public HistoryManager(string filePath)
        {
            this.filePath = filePath;
            HistoryItems = Load();
        }

        private List<HistoryItem> Load()
        {
            List<HistoryItem> ret = new List<HistoryItem>();
            if (!string.IsNullOrEmpty(this.filePath) && File.Exists(this.filePath))
            {
                lock (thisLock)
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Auto conformance lets the reader accept the file as a fragment of sibling
                    // HistoryItem elements, which is how SaveItems and WriteItem produce it.
                    settings.ConformanceLevel = ConformanceLevel.Auto;
                    settings.IgnoreWhitespace = true;
                    using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.UTF8))
                    using (XmlReader reader = XmlReader.Create(sr, settings))
                    {
                        reader.MoveToContent();
                        while (!reader.EOF)
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "HistoryItem")
                            {
                                // XNode.ReadFrom consumes the whole element and leaves the reader
                                // on the node after it. This branch must therefore not also call
                                // Read, or the next sibling item would be skipped.
                                if (XNode.ReadFrom(reader) is XElement element)
                                {
                                    ret.Add(ParseHistoryItem(element));
                                }
                            }
                            else
                            {
                                reader.Read();
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Only the new element is appended to the end of the file, which stays in step with the
        /// list because the item is also added last.
        /// </summary>
        public void AppendItem(HistoryItem newItem)
        {
            this.HistoryItems.Add(newItem);
            this.WriteItem(newItem);
        }

        /// <summary>
        /// Passing save as false removes the entry only from memory. A caller can remove several
        /// entries and then call SaveItems once; until then the file still holds them.
        /// </summary>
        public void DeleteItem(HistoryItem item, bool save)
        {
            if (item != null)
            {
                this.HistoryItems.Remove(item);
                if (save)
                {
                    SaveItems();
                }
            }
        }

        public void SetItemReaded(HistoryItem item)
        {
            // The rewrite is skipped when the item is already marked, so repeated views cost no
            // disk write.
            if (item != null && !item.Readed)
            {
                item.SetReaded();
                SaveItems();
            }
        }

        public void ClearItems()
        {
            HistoryItems.Clear();
            // Deleting the file rather than emptying it means the next Load finds no file and
            // returns an empty list, and the next append recreates the file.
            ClearHistoryFile();
        }

        private void ClearHistoryFile()
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                lock (thisLock)
                {
                    File.Delete(filePath);
                }
            }
        }

        public void SaveItems()
        {
            if (!string.IsNullOrEmpty(this.filePath))
            {
                lock (thisLock)
                {
                    // FileMode.Create truncates any existing file, so the whole list is rewritten
                    // in order. FileShare.Read still lets other readers open the file meanwhile.
                    using (System.IO.FileStream fs = System.IO.File.Open(this.filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
                    {
                        xmlWriter.Formatting = Formatting.Indented;
                        xmlWriter.Indentation = 4;

                        foreach (var item in HistoryItems)
                        {
                            xmlWriter.WriteStartElement("HistoryItem");
                            WriteElementIfNotEmpty(xmlWriter, "Filename", item.Filename);
                            WriteElementIfNotEmpty(xmlWriter, "Filepath", item.Filepath);
                            WriteElementIfNotEmpty(xmlWriter, "DateTime", item.DateTime);
                            WriteElementIfNotEmpty(xmlWriter, "Size", item.FileSize.ToString());
                            WriteElementIfNotEmpty(xmlWriter, "Duration", item.Duration);
                            WriteElementIfNotEmpty(xmlWriter, "Resolution", item.Resolution);
                            // Size and the viewed flag always produce non-empty text (a decimal
                            // byte count, 1 or 0), so these two elements are always written.
                            WriteElementIfNotEmpty(xmlWriter, "Readed", item.Readed ? "1" : "0");
                            WriteElementIfNotEmpty(xmlWriter, "RecType", item.RecType.ToString());
                            xmlWriter.WriteEndElement();
                            // The newline makes an item appended later start on a fresh line.
                            xmlWriter.WriteWhitespace(Environment.NewLine);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty values produce no element at all. On load, the missing element leaves the parser's
        /// default, for example an empty Duration when the recording's duration was unknown.
        /// </summary>
        private static void WriteElementIfNotEmpty(XmlTextWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
            {
                writer.WriteElementString(name, value);
            }
        }

        /// <summary>
        /// Returns false without touching the disk when there is no path. FileMode.Append creates
        /// the file if needed and writes after the items already in it.
        /// </summary>
        private bool WriteItem(HistoryItem newItem)
        {
            if (!string.IsNullOrEmpty(this.filePath))
            {
                lock (thisLock)
                {
                    using (System.IO.FileStream fs = System.IO.File.Open(this.filePath, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
                    {
                        xmlWriter.Formatting = Formatting.Indented;
                        xmlWriter.Indentation = 4;

                        xmlWriter.WriteStartElement("HistoryItem");
                        WriteElementIfNotEmpty(xmlWriter, "Filename", newItem.Filename);
                        WriteElementIfNotEmpty(xmlWriter, "Filepath", newItem.Filepath);
                        WriteElementIfNotEmpty(xmlWriter, "DateTime", newItem.DateTime);
                        WriteElementIfNotEmpty(xmlWriter, "Size", newItem.FileSize.ToString());
                        WriteElementIfNotEmpty(xmlWriter, "Duration", newItem.Duration);
                        WriteElementIfNotEmpty(xmlWriter, "Resolution", newItem.Resolution);
                        WriteElementIfNotEmpty(xmlWriter, "Readed", newItem.Readed ? "1" : "0");
                        WriteElementIfNotEmpty(xmlWriter, "RecType", newItem.RecType.ToString());

                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteWhitespace(Environment.NewLine);
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Matches child elements by local name in any order and ignores unknown names. Parsing
        /// starts from defaults, so an element omitted on save reads back as empty text, unviewed,
        /// with record type 0.
        /// </summary>
        private HistoryItem ParseHistoryItem(XElement element)
        {
            string filename = "";
            string filepath = "";
            string datetime = "";
            // Size stays a string here; the HistoryItem constructor parses it and falls back to 0
            // for empty or non-numeric text.
            string filesize = "";
            string duration = "";
            string resolution = "";
            string readed = "0";
            int recType = 0;

            foreach (var c in element.Elements())
            {
                switch (c.Name.LocalName)
                {
                    case "Filename":
                        filename = c.Value;
                        break;
                    case "Filepath":
                        filepath = c.Value;
                        break;
                    case "DateTime":
                        datetime = c.Value;
                        break;
                    case "Size":
                        filesize = c.Value;
                        break;
                    case "Duration":
                        duration = c.Value;
                        break;
                    case "Resolution":
                        resolution = c.Value;
                        break;
                    case "Readed":
                        readed = c.Value;
                        break;
                    case "RecType":
                        recType = Convert.ToInt32(c.Value);
                        break;
                    default:
                        break;
                }
            }

            return new HistoryItem(filename, filepath, datetime, filesize, duration, resolution, readed, recType);
        }
    }
}
