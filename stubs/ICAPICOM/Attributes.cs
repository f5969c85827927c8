// Stand-in for the cost estimator's project API ICAPI: the object classes, the attribute definitions
// (A, As, SO, SOs) and the knowledge base they are read from (KnowledgeBase.xml beside this assembly).
// Only the members the spreadsheet program calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BelneLia.Interop.AspenIcarus.ICAPICOM
{
    public enum icObjectClassType
    {
        icClassProjectArea = 1,
        icClassProjectComponent,
        icClassInstallBulkAdjustment,
        icClassInstallBulkPipeGeneral,
        icClassInstallBulkCivil,
        icClassInstallBulkSteel,
        icClassInstallBulkElectrical,
        icClassInstallBulkInsulation,
        icClassInstallBulkPaint,
        icClassInstallBulkSetAddition,
        icClassInstallBulkSetPipeItem,
        icClassInstallBulkSetDuct,
        icClassInstallBulkSetInstrumentation,
        icClassInstallBulkAddition,
        icClassInstallBulkPipeItem,
        icClassInstallBulkDuct,
        icClassInstallBulkInstrumentation
    }

    public interface IAttribute
    {
        string Name { get; }
        string DefText { get; }
        object SOs { get; }
    }

    /// <summary>
    /// The definition of one attribute.
    /// </summary>
    public class A : IAttribute
    {
        private XmlElement m_Def;
        private SOs m_SOs;

        internal A(XmlElement def, SOs sos)
        {
            m_Def = def;
            m_SOs = sos;
        }

        private string Get(string name)
        {
            return m_Def.HasAttribute(name) ? m_Def.GetAttribute(name) : null;
        }

        public string Name { get { return Get("Name"); } }
        public string DisplayName { get { return Get("Display") ?? Name; } }
        public string Units { get { return Get("Units"); } }
        public string Mi { get { return Get("Min"); } }
        public string Ma { get { return Get("Max"); } }
        public string Def { get { return Get("Def"); } }
        public string Description { get { return Get("Desc"); } }
        public int EditSize { get { return Get("Edit") == null ? 10 : int.Parse(Get("Edit")); } }
        public int Required { get { return Get("Req") == null ? 0 : int.Parse(Get("Req")); } }
        public string DefText { get { return Get("DefText"); } }
        public int HasScrollOptions { get { return m_SOs.Count > 0 ? 1 : 0; } }
        public int ScrollNumber { get { return Get("Scroll") == null ? 0 : int.Parse(Get("Scroll")); } }
        public object SOs { get { return m_SOs; } }
    }

    /// <summary>
    /// The attribute definitions of a class or model.
    /// </summary>
    public class As : IEnumerable
    {
        private List<A> m_List;

        internal As(List<A> list)
        {
            m_List = list;
        }

        public IEnumerator GetEnumerator()
        {
            return m_List.GetEnumerator();
        }
    }

    /// <summary>
    /// One scroll option; it may open a list of its own.
    /// </summary>
    public class SO
    {
        private string m_strEntry;
        private SOs m_SubScroll;

        internal SO(string entry, SOs subScroll)
        {
            m_strEntry = entry;
            m_SubScroll = subScroll;
        }

        public string Entry { get { return m_strEntry; } }
        public int HasSubScroll { get { return m_SubScroll.Count > 0 ? 1 : 0; } }
        public object SubScroll { get { return m_SubScroll; } }
    }

    public class SOs : IEnumerable
    {
        private List<SO> m_List = new List<SO>();

        internal SOs(XmlElement parent)
        {
            if (parent == null)
                return;
            foreach (XmlElement so in parent.SelectNodes("SO"))
                m_List.Add(new SO(so.GetAttribute("Entry"), new SOs(so)));
        }

        public int Count { get { return m_List.Count; } }

        public IEnumerator GetEnumerator()
        {
            return m_List.GetEnumerator();
        }
    }

    /// <summary>
    /// The definitions of the area class, the component models and the installation bulk classes.
    /// </summary>
    internal static class CKnowledgeBase
    {
        private class CDefinition
        {
            public List<A> m_List = new List<A>();
            public Dictionary<string, A> m_ByName = new Dictionary<string, A>();
            public string m_strEntryClass;
        }

        private static Dictionary<string, CDefinition> s_Defs;

        // the folder of this assembly (its first place, also when a test runner shadow-copies it)
        public static string Folder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(CKnowledgeBase).Assembly.CodeBase).LocalPath); }
        }

        public static bool Load()
        {
            if (s_Defs != null)
                return true;
            string strFile = Path.Combine(Folder, "KnowledgeBase.xml");
            if (!File.Exists(strFile))
                return false;

            XmlDocument doc = new XmlDocument();
            doc.Load(strFile);
            Dictionary<string, SOs> scrolls = new Dictionary<string, SOs>();
            foreach (XmlElement scroll in doc.DocumentElement.SelectNodes("Scroll"))
                scrolls[scroll.GetAttribute("Number")] = new SOs(scroll);

            Dictionary<string, CDefinition> defs = new Dictionary<string, CDefinition>();
            foreach (XmlElement def in doc.DocumentElement.SelectNodes("Def"))
            {
                CDefinition d = new CDefinition();
                if (def.HasAttribute("Entry"))
                    d.m_strEntryClass = def.GetAttribute("Entry");
                foreach (XmlElement a in def.SelectNodes("A|Use"))
                {
                    // <Use Group="..."/> puts the attributes of a shared group here
                    if (a.Name == "Use")
                    {
                        foreach (XmlElement g in doc.DocumentElement.SelectNodes("Group[@Name='" + a.GetAttribute("Group") + "']/A"))
                            Add(d, g, scrolls);
                    }
                    else
                        Add(d, a, scrolls);
                }
                defs[def.GetAttribute("Name")] = d;
            }
            s_Defs = defs;
            return true;
        }

        private static void Add(CDefinition d, XmlElement attr, Dictionary<string, SOs> scrolls)
        {
            SOs sos;
            if (!scrolls.TryGetValue(attr.GetAttribute("Scroll"), out sos))
                sos = new SOs(null);
            A item = new A(attr, sos);
            d.m_List.Add(item);
            d.m_ByName[item.Name] = item;
        }

        private static CDefinition Get(string name)
        {
            CDefinition d = null;
            if (name != null && Load())
                s_Defs.TryGetValue(name, out d);
            // a bulk set is described by the class of its entries
            if (d != null && d.m_strEntryClass != null)
                s_Defs.TryGetValue(d.m_strEntryClass, out d);
            return d;
        }

        public static bool Exists(string name)
        {
            return Get(name) != null;
        }

        public static List<A> Attributes(string name)
        {
            CDefinition d = Get(name);
            return d != null ? d.m_List : new List<A>();
        }

        public static bool Defines(string name, string attribute)
        {
            CDefinition d = Get(name);
            return d != null && attribute != null && d.m_ByName.ContainsKey(attribute);
        }

        // the entry class of a bulk set class, else null
        public static string EntryClass(string name)
        {
            CDefinition d = null;
            if (name != null && Load())
                s_Defs.TryGetValue(name, out d);
            return d != null ? d.m_strEntryClass : null;
        }
    }
}
