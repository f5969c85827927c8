// Stand-in for the cost estimator's project API ICAPI: System (the session) and Project (one project scenario).
// Projects come from a project store: one XML file per scenario, <store>\<project>\<scenario>.xml, where <store> is
// the folder the ICAPI_PROJECTS environment variable names, else "Projects" beside this assembly.
// The cost engine is not here: Evaluate answers success with no messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace BelneLia.Interop.AspenIcarus.ICAPICOM
{
    public class System
    {
        private bool m_bInitialized;
        private string m_strKeyCode;

        /// <summary>
        /// Loads the knowledge base; nonzero on success.
        /// </summary>
        public int Initialize()
        {
            m_bInitialized = CKnowledgeBase.Load();
            return m_bInitialized ? 1 : 0;
        }

        public int Login(string bstrUser, out int pnStatus)
        {
            pnStatus = m_bInitialized ? 1 : 0;
            return pnStatus;
        }

        // kept as given; nothing is made of it
        public string KeyCode
        {
            get { return m_strKeyCode; }
            set { m_strKeyCode = value; }
        }

        public int Terminate()
        {
            m_bInitialized = false;
            return 1;
        }

        internal bool IsInitialized
        {
            get { return m_bInitialized; }
        }
    }

    public class Project : IProject
    {
        private CNode m_Root;           // the project: its children are the areas
        private string m_strFile;
        internal bool m_bDirty;

        internal CNode Root
        {
            get { return m_Root; }
        }

        internal List<CNode> AreaNodes()
        {
            return m_Root != null ? new List<CNode>(m_Root.m_Children) : new List<CNode>();
        }

        /// <summary>
        /// Opens scenario pvtScenarioName of project pvtProjectName from the store; nonzero when it is there.
        /// </summary>
        public int Open(ref object pvtSystem, ref object pvtProjectName, ref object pvtScenarioName, ref object pvtUpdateFromArchive)
        {
            m_Root = null;
            System sys = pvtSystem as System;
            string strProject = pvtProjectName as string;
            string strScenario = pvtScenarioName as string;
            if (sys == null || !sys.IsInitialized || string.IsNullOrEmpty(strProject) || string.IsNullOrEmpty(strScenario))
                return 0;
            string strStore = Environment.GetEnvironmentVariable("ICAPI_PROJECTS");
            if (string.IsNullOrEmpty(strStore))
                strStore = Path.Combine(CKnowledgeBase.Folder, "Projects");
            m_strFile = Path.Combine(Path.Combine(strStore, strProject), strScenario + ".xml");
            if (!File.Exists(m_strFile))
                return 0;

            XmlDocument doc = new XmlDocument();
            doc.Load(m_strFile);
            m_Root = new CNode(this, null, strProject, 0, null);
            Load(doc.DocumentElement, m_Root);
            m_bDirty = false;
            return 1;
        }

        private void Load(XmlElement element, CNode node)
        {
            foreach (XmlElement v in element.SelectNodes("V"))
            {
                XmlNodeList items = v.SelectNodes("I");
                if (items.Count == 0)
                {
                    node.m_Values[v.GetAttribute("N")] = v.InnerText;
                    continue;
                }
                string[] list = new string[items.Count];
                for (int n = 0; n < items.Count; n++)
                    list[n] = items[n].InnerText;
                node.m_Values[v.GetAttribute("N")] = list;
            }
            node.m_Saved = new Dictionary<string, object>(node.m_Values);
            foreach (XmlElement o in element.SelectNodes("O"))
            {
                icObjectClassType nClass = (icObjectClassType)Enum.Parse(typeof(icObjectClassType), "icClass" + o.GetAttribute("C"));
                string strModel = o.HasAttribute("M") ? o.GetAttribute("M") : null;
                Load(o, new CNode(this, node, o.GetAttribute("N"), nClass, strModel));
            }
        }

        public object Areas
        {
            get
            {
                ICObjects list = new ICObjects();
                foreach (CNode area in m_Root.m_Children)
                    list.Add(new ICObject(area));
                return list;
            }
        }

        public int LoadUnits()
        {
            return m_Root != null ? 1 : 0;
        }

        /// <summary>
        /// The cost engine is not rebuilt here: answers success with no fatal errors, errors or warnings.
        /// </summary>
        public int Evaluate(string bstrReportFile, out object pvtFatalCount, out object pvtErrorCount, out object pvtWarningCount)
        {
            pvtFatalCount = 0;
            pvtErrorCount = 0;
            pvtWarningCount = 0;
            return m_Root != null ? 1 : 0;
        }

        /// <summary>
        /// Writes what was committed back to the store and closes the project.
        /// </summary>
        public int Close()
        {
            if (m_Root == null)
                return 0;
            if (m_bDirty)
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = new UTF8Encoding(false);
                using (XmlWriter writer = XmlWriter.Create(m_strFile, settings))
                {
                    writer.WriteStartElement("Project");
                    writer.WriteAttributeString("N", m_Root.m_strName);
                    Save(writer, m_Root);
                    writer.WriteEndElement();
                }
            }
            m_Root = null;
            m_bDirty = false;
            return 1;
        }

        private void Save(XmlWriter writer, CNode node)
        {
            foreach (KeyValuePair<string, object> value in node.m_Saved)
            {
                writer.WriteStartElement("V");
                writer.WriteAttributeString("N", value.Key);
                if (value.Value is string[])
                {
                    foreach (string item in (string[])value.Value)
                        writer.WriteElementString("I", item);
                }
                else
                    writer.WriteString((string)value.Value);
                writer.WriteEndElement();
            }
            foreach (CNode child in node.m_Children)
            {
                if (child.m_Saved == null)
                    continue;
                writer.WriteStartElement("O");
                writer.WriteAttributeString("N", child.m_strName);
                writer.WriteAttributeString("C", child.m_nClass.ToString().Substring("icClass".Length));
                if (child.m_strModel != null)
                    writer.WriteAttributeString("M", child.m_strModel);
                Save(writer, child);
                writer.WriteEndElement();
            }
        }
    }
}
