// Stand-in for the cost estimator's project API ICAPI: ICObject, a handle on an object of an open project
// (an area, a component, an installation bulk or bulk set, or an entry of a set), and ICObjects, a list of them.
// Values are kept on the object at once; Commit() marks the object and its values to be kept when the
// project is closed. Objects never committed (and all under them) never reach the project store.
using System;
using System.Collections;
using System.Collections.Generic;

namespace BelneLia.Interop.AspenIcarus.ICAPICOM
{
    /// <summary>
    /// One object of the project tree.
    /// </summary>
    internal class CNode
    {
        public Project m_Project;
        public CNode m_Parent;
        public string m_strName;
        public icObjectClassType m_nClass;
        public string m_strModel;
        public List<CNode> m_Children = new List<CNode>();
        public Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public Dictionary<string, object> m_Saved;      // the values as last committed; null if never committed
        public bool m_bDeleted;

        public CNode(Project project, CNode parent, string name, icObjectClassType nClass, string model)
        {
            m_Project = project;
            m_Parent = parent;
            m_strName = name;
            m_nClass = nClass;
            m_strModel = model;
            if (parent != null)
                parent.m_Children.Add(this);
        }

        // the knowledge base definition of the object: the component's model, else its class
        public string Definition
        {
            get { return m_nClass == icObjectClassType.icClassProjectComponent ? m_strModel : m_nClass.ToString(); }
        }

        public string Value(string name)
        {
            object value;
            m_Values.TryGetValue(name, out value);
            return value is string[] ? ((string[])value)[0] : (string)value;
        }

        public void Remove()
        {
            if (m_Saved != null)
                m_Project.m_bDirty = true;
            m_Parent.m_Children.Remove(this);
            MarkDeleted();
        }

        private void MarkDeleted()
        {
            m_bDeleted = true;
            foreach (CNode child in m_Children)
                child.MarkDeleted();
        }

        public static bool IsBulk(icObjectClassType nClass)
        {
            return nClass >= icObjectClassType.icClassInstallBulkAdjustment && nClass <= icObjectClassType.icClassInstallBulkSetInstrumentation;
        }
    }

    public class ICObject
    {
        private const string REFERENCE_NUMBER = "__ic__REFERENCE_NUMBER";
        private CNode m_Node;

        public ICObject()
        {
        }

        internal ICObject(CNode node)
        {
            m_Node = node;
        }

        /// <summary>
        /// Creates an object named pvtName of class pvtClass under pvtParent: an area under the Project, a component
        /// of model pvtData under an area, an installation bulk (set) under a component.
        /// Nonzero on success; 0 where there is no parent, the model is unknown or the object is there already.
        /// </summary>
        public int Create(ref object pvtName, ref object pvtClass, ref object pvtParent, ref object pvtData)
        {
            m_Node = null;
            CNode parent = Container(pvtParent);
            string strName = pvtName as string;
            if (parent == null || strName == null)
                return 0;
            icObjectClassType nClass = (icObjectClassType)pvtClass;
            string strModel = null;
            if (nClass == icObjectClassType.icClassProjectComponent)
            {
                strModel = pvtData as string;
                if (strModel == null || !CKnowledgeBase.Exists(strModel))
                    return 0;
            }
            // a component's name is one of the whole project
            if (Find(strModel != null ? parent.m_Project.Root : parent, strName, nClass) != null)
                return 0;
            m_Node = new CNode(parent.m_Project, parent, strName, nClass, strModel);
            return 1;
        }

        /// <summary>
        /// Opens the object named pvtName of class pvtClass under pvtParent (a component under the Project: in any area;
        /// a bulk under a component: the one of that class). With no parent, opens again the object held. Nonzero on success.
        /// </summary>
        public int Open(ref object pvtName, ref object pvtClass, ref object pvtParent, ref object pvtData)
        {
            if (pvtParent == null)
                return IsValid ? 1 : 0;
            m_Node = null;
            CNode parent = Container(pvtParent);
            string strName = pvtName as string;
            if (parent == null || strName == null)
                return 0;
            m_Node = Find(parent, strName, (icObjectClassType)pvtClass);
            return m_Node != null ? 1 : 0;
        }

        private static CNode Container(object parent)
        {
            Project project = parent as Project;
            if (project != null)
                return project.Root;
            ICObject obj = parent as ICObject;
            return obj != null && obj.IsValid ? obj.m_Node : null;
        }

        private static CNode Find(CNode parent, string name, icObjectClassType nClass)
        {
            bool bAnyArea = parent.m_Parent == null && nClass == icObjectClassType.icClassProjectComponent;
            foreach (CNode child in parent.m_Children)
            {
                if (bAnyArea)
                {
                    CNode found = Find(child, name, nClass);
                    if (found != null)
                        return found;
                }
                else if (child.m_nClass == nClass && (CNode.IsBulk(nClass) || child.m_strName == name))
                    return child;
            }
            return null;
        }

        public string ObjectName
        {
            get { return m_Node != null ? m_Node.m_strName : null; }
        }

        /// <summary>
        /// The title: an area's ArAreaSubAreaTitle, a component's CpItemDescription, an entry's key; else ObjectName.
        /// </summary>
        public string Name
        {
            get
            {
                if (m_Node == null)
                    return null;
                string strTitle = null;
                if (m_Node.m_nClass == icObjectClassType.icClassProjectArea)
                    strTitle = m_Node.Value("ArAreaSubAreaTitle");
                else if (m_Node.m_nClass == icObjectClassType.icClassProjectComponent)
                    strTitle = m_Node.Value("CpItemDescription");
                return strTitle ?? m_Node.m_strName;
            }
        }

        public object ClassId
        {
            get { return m_Node != null ? (object)m_Node.m_nClass : null; }
        }

        public string Model
        {
            get { return m_Node != null ? m_Node.m_strModel : null; }
        }

        public bool IsValid
        {
            get { return m_Node != null && !m_Node.m_bDeleted; }
        }

        /// <summary>
        /// The value of an attribute (IsValid 0 where it has none); setting stores the slot's value.
        /// </summary>
        public Slot this[string name]
        {
            get
            {
                object value = null;
                if (IsValid && name != null)
                    m_Node.m_Values.TryGetValue(name, out value);
                return new Slot(value);
            }
            set
            {
                Store(name, value);
            }
        }

        public void set_ValueWithConversion(string name, string units, object value)
        {
            Store(name, value);
        }

        // stores a value of an attribute the class or model defines; others are ignored
        private void Store(string name, object value)
        {
            if (!IsValid || !CKnowledgeBase.Defines(m_Node.Definition, name))
                return;
            Slot slot = new Slot();
            slot.Value = value;
            if (slot.Stored == null)
                m_Node.m_Values.Remove(name);
            else
                m_Node.m_Values[name] = slot.Stored;
        }

        public void DeleteAttribute(string name)
        {
            if (IsValid && name != null)
                m_Node.m_Values.Remove(name);
        }

        /// <summary>
        /// Keeps the object and its values when the project is closed. A new area gets its report group and
        /// reference numbers, a new component its reference number.
        /// </summary>
        public int Commit()
        {
            if (!IsValid)
                return 0;
            if (m_Node.m_nClass == icObjectClassType.icClassProjectArea)
            {
                if (m_Node.Value("ArAreaReferenceNumber") == null)
                    m_Node.m_Values["ArAreaReferenceNumber"] = NextNumber(m_Node.m_Project.AreaNodes(), "ArAreaReferenceNumber");
                if (m_Node.Value("ArReportGroupNumber") == null)
                {
                    string strGroup = NextNumber(m_Node.m_Project.AreaNodes(), "ArReportGroupNumber");
                    string strTitle = m_Node.Value("ArReportGroupTitle");
                    foreach (CNode area in m_Node.m_Project.AreaNodes())
                    {
                        if (strTitle != null && area.Value("ArReportGroupTitle") == strTitle && area.Value("ArReportGroupNumber") != null)
                            strGroup = area.Value("ArReportGroupNumber");
                    }
                    m_Node.m_Values["ArReportGroupNumber"] = strGroup;
                }
            }
            else if (m_Node.m_nClass == icObjectClassType.icClassProjectComponent && m_Node.Value(REFERENCE_NUMBER) == null)
            {
                List<CNode> comps = new List<CNode>();
                foreach (CNode area in m_Node.m_Project.AreaNodes())
                    comps.AddRange(area.m_Children);
                m_Node.m_Values[REFERENCE_NUMBER] = NextNumber(comps, REFERENCE_NUMBER);
            }
            m_Node.m_Saved = new Dictionary<string, object>(m_Node.m_Values);
            m_Node.m_Project.m_bDirty = true;
            return 1;
        }

        private static string NextNumber(List<CNode> nodes, string name)
        {
            int nMax = 0, n;
            foreach (CNode node in nodes)
            {
                if (int.TryParse(node.Value(name), out n) && n > nMax)
                    nMax = n;
            }
            return (nMax + 1).ToString();
        }

        /// <summary>
        /// Removes the object with all under it.
        /// </summary>
        public int Delete()
        {
            if (!IsValid)
                return 0;
            m_Node.Remove();
            return 1;
        }

        public object As
        {
            get { return new As(IsValid ? CKnowledgeBase.Attributes(m_Node.Definition) : new List<A>()); }
        }

        /// <summary>
        /// The components of an area.
        /// </summary>
        public object ProjectComponents
        {
            get { return Children(icObjectClassType.icClassProjectComponent); }
        }

        /// <summary>
        /// The entries of a bulk set.
        /// </summary>
        public object Entries
        {
            get { return Children(0); }
        }

        private ICObjects Children(icObjectClassType nClass)
        {
            ICObjects list = new ICObjects();
            if (IsValid && (nClass != 0 || EntryClass() != null))
            {
                foreach (CNode child in m_Node.m_Children)
                {
                    if (nClass == 0 || child.m_nClass == nClass)
                        list.Add(new ICObject(child));
                }
            }
            return list;
        }

        // the class of the entries of the bulk set held, else null
        private string EntryClass()
        {
            return IsValid ? CKnowledgeBase.EntryClass(m_Node.m_nClass.ToString()) : null;
        }

        private CNode Entry(string key)
        {
            if (EntryClass() == null)
                return null;
            foreach (CNode child in m_Node.m_Children)
            {
                if (child.m_strName == key)
                    return child;
            }
            return null;
        }

        public int get_IsEntry(string key)
        {
            return Entry(key) != null ? 1 : 0;
        }

        public int AddEntry(string key, object entryClass)
        {
            if (key == null || EntryClass() == null || Entry(key) != null)
                return 0;
            new CNode(m_Node.m_Project, m_Node, key, (icObjectClassType)Enum.Parse(typeof(icObjectClassType), EntryClass()), null);
            return 1;
        }

        public object get_Entry(string key)
        {
            CNode entry = Entry(key);
            return entry != null ? new ICObject(entry) : null;
        }

        public int DeleteEntry(string key)
        {
            CNode entry = Entry(key);
            if (entry == null)
                return 0;
            entry.Remove();
            return 1;
        }
    }

    /// <summary>
    /// A list of objects; Item counts from 1.
    /// </summary>
    public class ICObjects : IEnumerable
    {
        private List<ICObject> m_List = new List<ICObject>();

        public int Count
        {
            get { return m_List.Count; }
        }

        public object Item(object index)
        {
            int n = Convert.ToInt32(index);
            return n >= 1 && n <= m_List.Count ? m_List[n - 1] : null;
        }

        public void Add(ICObject obj)
        {
            m_List.Add(obj);
        }

        public IEnumerator GetEnumerator()
        {
            return m_List.GetEnumerator();
        }
    }
}
