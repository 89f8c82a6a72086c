// Stand-in for the host's TDCOLib COM classes: a setup DCO is an XML file whose root S holds
// the field nodes (node type 3), the top-level F elements named by their type attribute, and
// each node's variables are its <V n="name">value</V> children. ReadLock locks the file for
// this process through a lock file beside it, so that another process's ReadLock is refused.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace TDCOLib
{
    public interface ICustomTMDco
    {
    }

    [Guid("F24A4DFB-F3E8-41E8-A7B9-F4CFC9487EDB")]
    public class DCO : IDCO
    {
        private readonly DCOSetup setup = new DCOSetup();

        public DCOSetup SetupObject()
        {
            return setup;
        }
    }

    public class DCOSetup
    {
        private const int FieldNodeType = 3;

        // Locks held by this process, by full path of the setup file.
        private static readonly Dictionary<string, FileStream> heldLocks = new Dictionary<string, FileStream>();

        private XmlDocument document = new XmlDocument();
        private string lockedPath = null;

        public string XML
        {
            get { return document.OuterXml; }
        }

        public bool ReadLock(string path)
        {
            string fullPath = Path.GetFullPath(path);
            lock (heldLocks)
            {
                if (!heldLocks.ContainsKey(fullPath))
                {
                    FileStream lockStream = null;
                    try
                    {
                        lockStream = new FileStream(fullPath + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                        lockStream.Lock(0, 1);
                    }
                    catch (IOException)
                    {
                        if (lockStream != null) lockStream.Dispose();
                        return false;
                    }
                    heldLocks[fullPath] = lockStream;
                }
            }
            XmlDocument loaded = new XmlDocument();
            loaded.Load(fullPath);
            document = loaded;
            lockedPath = fullPath;
            return true;
        }

        public bool WriteSetup(string path)
        {
            try
            {
                document.Save(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool UnlockIt()
        {
            lock (heldLocks)
            {
                FileStream lockStream;
                if (lockedPath == null || !heldLocks.TryGetValue(lockedPath, out lockStream))
                    return false;
                heldLocks.Remove(lockedPath);
                lockStream.Dispose();
                File.Delete(lockedPath + ".lock");
                lockedPath = null;
                return true;
            }
        }

        private List<XmlElement> Nodes(int type)
        {
            List<XmlElement> nodes = new List<XmlElement>();
            if (type == FieldNodeType && document.DocumentElement != null)
            {
                foreach (XmlNode child in document.DocumentElement.ChildNodes)
                {
                    if (child.Name == "F") nodes.Add((XmlElement)child);
                }
            }
            return nodes;
        }

        public int NumOfNodes(int type)
        {
            return Nodes(type).Count;
        }

        public DCOSetupNode GetNode(int type, int index)
        {
            return new DCOSetupNode(Nodes(type)[index]);
        }

        public DCOSetupNode GetNodeByName(int type, string name)
        {
            foreach (XmlElement node in Nodes(type))
            {
                if (node.GetAttribute("type") == name) return new DCOSetupNode(node);
            }
            return null;
        }
    }

    public class DCOSetupNode
    {
        private readonly XmlElement element;

        public DCOSetupNode(XmlElement element)
        {
            this.element = element;
        }

        public string Name
        {
            get { return element.GetAttribute("type"); }
        }

        private XmlElement Variable(string name)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.Name == "V" && ((XmlElement)child).GetAttribute("n") == name) return (XmlElement)child;
            }
            return null;
        }

        public string this[string name]
        {
            get
            {
                XmlElement variable = Variable(name);
                return variable == null ? "" : variable.InnerText;
            }
        }

        public void AddVariable(string name, string value)
        {
            XmlElement variable = element.OwnerDocument.CreateElement("V");
            variable.SetAttribute("n", name);
            variable.InnerText = value;
            element.AppendChild(variable);
        }

        public bool DeleteVariableByName(string name)
        {
            XmlElement variable = Variable(name);
            if (variable == null) return false;
            element.RemoveChild(variable);
            return true;
        }
    }
}
