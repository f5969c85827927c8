/*
 * Exports project data to an .xlsx spreadsheet and imports it back, for one project and scenario
 * passed in on the command line. The constructor reads the arguments, builds the component tree
 * from a code-menu text file (restoring saved check marks) and sets the thread culture. The area
 * tree is fetched from the project through COM objects only when it is first requested. On Create,
 * the checked tree nodes are gathered into a name-to-text dictionary and handed to CWriterFC; on
 * Import, the chosen file goes to CReader. Their error, warning and exception tables are then
 * shown, and can be printed page by page, on an errors tab that is added only when needed, while
 * each attempt is appended to a log and the saved selections and show-spreadsheet setting are
 * written when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;
using System.Diagnostics;
using System.Drawing.Printing;

namespace SpreadsheetApp
{
    /// <summary>
    /// Single window for both export and import. It is built from an argument array whose first
    /// nine entries carry the project, scenario, folders, help location, version, base currency,
    /// product name and plot-plan flag.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set from args[7]; PopulateTreeViewAreas writes it to the registry value "Current
        /// Product" when that value differs.
        /// </summary>
        public static string m_strProductName;

        private string m_strProjectName;
        private string m_strScenarioName;
        /// <summary>
        /// Folder that holds the selections file, currency.dat, PIPESPEC.DAT and SS_App.log;
        /// ProjectCacheDir exposes it.
        /// </summary>
        private string m_strCacheDirPath;
        private string m_strUserDataDir;
        private string m_strCountryBaseCurrency;
        private string m_strProductVersion;
        private string m_strExportFilePath;
        private string m_strImportFilePath;
        /// <summary>
        /// SS_selections.dat in the cache folder, with one "Text|Name" line per checked
        /// component-tree node.
        /// </summary>
        private string m_strSelectionsFilePath;
        private string m_strCodeMenuFilePath;
        /// <summary>
        /// After the constructor this is the full path of the topic page that btn_Help_Click opens
        /// with a topic id appended.
        /// </summary>
        private string m_strHelpFile;
        /// <summary>
        /// Context-help file passed once to InitHTMLHelp when the help object is first created.
        /// </summary>
        private string m_strHelpFileBase;
        /// <summary>
        /// Starts true to match radiobtn_OptEmptySS, which the designer code checks by default;
        /// passed to the writer as its Option.
        /// </summary>
        private bool m_ExportEmptySS = true;

        /// <summary>
        /// Trimmed args[8]; only the exact text "Y" leaves the plot-plan results option enabled.
        /// </summary>
        private string m_strPlotPlanResults;

        public System.Globalization.CultureInfo  m_OldCultureInfo;
        public System.Globalization.CultureInfo  m_CurCulture;

        private System.Windows.Forms.TabControl maintabcontrol;
        private System.Windows.Forms.TabPage tab_Export;
        private System.Windows.Forms.TabPage tab_Import;
        private System.Windows.Forms.Button btn_Create;
        private System.Windows.Forms.Button btn_Cancel_Export;
        private System.Windows.Forms.Button btn_BrowseExport;
        private System.Windows.Forms.TextBox tb_FileLocation;
        private System.Windows.Forms.Label lbl_FileLocation;
        private System.Windows.Forms.GroupBox groupOptions;
        private System.Windows.Forms.RadioButton radiobtn_OptEmptySS;
        private System.Windows.Forms.RadioButton radiobtn_OptExportData;
        private System.Windows.Forms.TreeView treeSelectModels;
        private System.Windows.Forms.Button btn_BrowseImport;
        private System.Windows.Forms.TextBox tb_FileNameImport;
        private System.Windows.Forms.Label lbl_FileNameImport;
        private System.Windows.Forms.Button btn_Cancel_Import;
        private System.Windows.Forms.Button btn_Import;
        private System.Windows.Forms.CheckBox chk_bx_RemSelections;
        private System.Windows.Forms.Button btn_HelpExp;
        private System.Windows.Forms.Button btn_HelpImp;
        private ToolTip toolTip1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel status_project;
        private ToolStripStatusLabel status_scenario;
        private GroupBox groupSelectionType;
        private RadioButton radioBtn_SelectProjAreas;
        private RadioButton radioBtn_SelectCompType;
        private ProgressBar progressBar1;
        private ToolStripStatusLabel statusProgress;
        private TabPage tab_Error;
        private Button btn_ExitError;
        private Button btn_PrintError;
        private Button btn_HelpError;
        private DataGridView dv_Error;
        private ComboBox cb_Error;
        private PrintDocument printErrorDataGrid;
        private CheckBox checkBox_showSpreadsheet;
        private RadioButton radiobtn_OptExportResultData;

        /// <summary>
        /// false shows m_RootComps and true shows m_RootAreas. The value is also passed to the
        /// writer, so it decides whether the dictionary keys are model names or area object names.
        /// </summary>
        private bool m_SelectionType = false;   // default type = components by type
        /// <summary>
        /// Turned on when a saved selections file is found or the box is ticked. It makes
        /// PopulatedSelectedModels record keys and makes closing rewrite the selections file.
        /// </summary>
        private bool m_RememberSel = false;
        /// <summary>
        /// Holds the value read from the registry, so that FormClosing writes the setting back only
        /// when the user changed the checkbox.
        /// </summary>
        private bool m_bShowSpreadSheet = false;

        /// <summary>
        /// "Text|Name" keys of checked nodes, in the same format as the lines of the selections
        /// file; cleared and rebuilt on each create and at closing.
        /// </summary>
        private List<string> m_CheckedNodes = null;
        /// <summary>
        /// Model or area name mapped to node text for every checked node that has a name; this is
        /// what the writer exports.
        /// </summary>
        private Dictionary<string, string> m_SelModels = null;
        /// <summary>
        /// Name-to-text map of every model read from the code menu, plus "C". Dictionary.Add throws
        /// if the same name appears twice in the file.
        /// </summary>
        public Dictionary<string, string> IcarusModels = null;

        /// <summary>
        /// Set once the component tree is built, so it is never rebuilt during the form's life.
        /// </summary>
        private bool m_bCompsTreeViewLoaded = false;
        /// <summary>
        /// Request flag raised by the area radio button and cleared by PopulateTreeView after the
        /// COM load.
        /// </summary>
        private bool m_bLoadAreaTreeView = false;
        /// <summary>
        /// Prevents a second COM load of the areas once they have been fetched.
        /// </summary>
        private bool m_bAreaTreeViewLoaded = false;

        /// <summary>
        /// Filled by the reader's or writer's error object. Its tables 0, 1 and 2 hold errors,
        /// warnings and exceptions, in the same order as the items of cb_Error.
        /// </summary>
        private DataSet m_ErrDS = null;

        /// <summary>
        /// Both roots are kept here while detached from the TreeView, so check marks survive
        /// switching between the two selection types.
        /// </summary>
        private TreeNode m_RootComps = null;
        private TreeNode m_RootAreas = null;

        /// <summary>
        /// Next grid row to print; it persists between PrintPage calls so each page continues where
        /// the last one stopped.
        /// </summary>
        private int nCurPrintRow = 0;
        /// <summary>
        /// True only while the plot-plan results option is selected; it gates
        /// chk_bx_EvaluateProject_CheckedChanged.
        /// </summary>
        private bool m_bExportPlotPlanResults = false;
        private CheckBox chk_bx_EvaluateProject;
        private bool m_bEvaluateProject = false;
        /// <summary>
        /// Created on the first help request and closed in FormClosing and Dispose.
        /// </summary>
        private EEHTMLHelp.EEHelp _help = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// args must hold at least nine entries; each index has a fixed meaning, and a shorter
        /// array throws before the form is built.
        /// </summary>
        public MainForm(string[] args)
        {
                m_strProjectName = args[0];
                m_strScenarioName = args[1];
                m_strCacheDirPath = args[2];
                m_strUserDataDir = args[3];
                m_strHelpFile = args[4];
                m_strProductVersion = args[5];
                m_strCountryBaseCurrency = args[6];
                m_strProductName = args[7];
                m_strPlotPlanResults = args[8];
                // Trimming lets a padded " Y " still enable the plot-plan option below.
                m_strPlotPlanResults = m_strPlotPlanResults.Trim();

                m_CheckedNodes = new List<string>();
                m_SelModels = new Dictionary<string, string>();
                IcarusModels = new Dictionary<string, string>();

                // Example: a cache path of "C:\cache" becomes "C:\cache\SS_selections.dat"; the
                // separator is added only when it is missing.
                m_strSelectionsFilePath = m_strCacheDirPath;
                if (!m_strSelectionsFilePath.EndsWith(@"\"))
                    m_strSelectionsFilePath += @"\";
                m_strSelectionsFilePath += @"SS_selections.dat";

                m_strCodeMenuFilePath = m_strUserDataDir;
                if (!m_strCodeMenuFilePath.EndsWith(@"\"))
                    m_strCodeMenuFilePath += @"\";
                m_strCodeMenuFilePath += @"codemenu.txt";

                // With a help folder "D:\help" the base file becomes "D:\help\Icarus_CSH.htm" and
                // the topic page "D:\help\Subsystems\ACCE\ACCE.htm".
                if (!m_strHelpFile.EndsWith(@"\"))
                    m_strHelpFile += @"\";
                m_strHelpFileBase = m_strHelpFile + "Icarus_CSH.htm";
                m_strHelpFile += @"Subsystems\ACCE\ACCE.htm";

                // Must run before PopulateTreeView, which fills treeSelectModels and, through
                // GetSavedSelections, ticks chk_bx_RemSelections.
                InitializeComponent();

                // Mono raises no HelpRequested for F1 as Windows does: hand the key on
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // KeyPreview lets the form see F1 before the focused control handles it, so
                    // MainForm_KeyDown can raise help.
                    this.KeyPreview = true;
                    this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
                }

                // treeview
                PopulateTreeView();

                // app title
                string strTitle = "Aspen Economic Evaluation";
                strTitle += " ";
                strTitle += m_strProductVersion;

                this.Text = strTitle;

                this.Text += ": " + "Spreadsheet Import/Export";

                status_project.Text += m_strProjectName;
                status_scenario.Text += m_strScenarioName;
 
                // disable the export of plot plan results if not applicable
                if (string.Compare(m_strPlotPlanResults, "Y") != 0)
                {
                    // string.Compare is case-sensitive here, so "y" or any other value leaves the
                    // option disabled.
                    radiobtn_OptExportResultData.Enabled = false;
                }                

                // disable evaluate project
                chk_bx_EvaluateProject.Enabled = false;

                // set the current culture to use decimal characters when formatting numbers
                m_OldCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                // Setting the culture this early also makes log timestamps in WriteToLogFile and
                // string sorting in GetCustomSpecsList follow en-US rules.
                m_CurCulture = new System.Globalization.CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentCulture = m_CurCulture;

                //turn on show spreadsheet upon creation
                m_bShowSpreadSheet = true;
                // When the key is missing, the whole block is skipped and the checkbox keeps its
                // unchecked designer default.
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\BelneLia\Aspen Icarus Products\40.0\Settings",true);
                if (rkey != null)
                {
                    try
                    {
                        string strShowSS = (string)rkey.GetValue("ShowSpreadsheet");

                        // A missing value is created as "True". Any stored text other than true or
                        // false (in any case) makes Boolean.Parse throw, and the catch below shows
                        // the message and skips setting the checkbox.
                        if ( strShowSS != null )
                            m_bShowSpreadSheet = Boolean.Parse( strShowSS );
                        else
                            rkey.SetValue("ShowSpreadsheet", m_bShowSpreadSheet.ToString());

                        rkey.Close();
                        rkey = null;

                        checkBox_showSpreadsheet.Checked = m_bShowSpreadSheet;
                        
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
        }
        /// <summary>
        /// Runs only at finalization and assigns the culture saved by the constructor.
        /// </summary>
        ~MainForm()
        {
           // restore the current culture
           System.Threading.Thread.CurrentThread.CurrentCulture = m_OldCultureInfo;
        }

        // load / reload the tree view
        private void PopulateTreeView()
        {
            // The code menu is parsed on the first call only; later calls just swap roots.
            if (!m_bCompsTreeViewLoaded)
            {
                PopulateTreeViewComps();
                m_bCompsTreeViewLoaded = true;
            }

            // The COM load can be slow, so the wait cursor is shown around it. The flags make sure
            // areas are fetched at most once.
            if (m_bLoadAreaTreeView)      // load the areas tree view as needed
            {
                this.Cursor = Cursors.WaitCursor;
                PopulateTreeViewAreas();
                this.Cursor = Cursors.Default;

                m_bAreaTreeViewLoaded = true;
                m_bLoadAreaTreeView = false;
            }

            // clear the tree
            treeSelectModels.Nodes.Clear();

            // Clearing only detaches the current root; both roots stay referenced by fields, so
            // whichever root is re-added still carries its check marks.
            if (m_SelectionType)
            {
                treeSelectModels.Nodes.Add(m_RootAreas);
            }
            else
            {
                // add root to treeview
                treeSelectModels.Nodes.Add(m_RootComps);
                // Expansion based on saved selections applies only to the component tree, because
                // only it is restored from the selections file.
                SetTreeViewState();
            }
        }

        // retrieved the components from the codemenu.txt file
        private void PopulateTreeViewComps()
        {
            // Builds m_RootComps from codemenu.txt, fills IcarusModels, and applies saved check
            // marks by matching "Text|Name" keys. Nothing is built when the file is missing.
            StreamReader sr = null;

            if (File.Exists(m_strCodeMenuFilePath))
            {
                bool bRememberSel = false;

                // GetSavedSelections also sets m_RememberSel and ticks the remember box when the
                // file exists.
                List<string> chkedNodes = GetSavedSelections();
                if (chkedNodes.Count > 0)
                    bRememberSel = true;

                // root of tree - hardcode the "All Items"
                m_RootComps = new TreeNode("All Items");

                if(bRememberSel)
                {
                    // The root has no model name, so its key is "All Items|" with nothing after
                    // the bar.
                    string key = "All Items";
                    key += "|";
                    key += "";

                    if (chkedNodes.Contains(key))
                        m_RootComps.Checked = true;
                }

                // open components file
                sr = new StreamReader(m_strCodeMenuFilePath);
                TreeNode treeNode = null;
                int prevnlevel = 0;
                bool bExcludeSite = false;

                // extract component categories and add to tree
                while (sr.Peek() >= 0)
                {
                    string strCodeMenuline = sr.ReadLine().Trim();

                    // Only lines that begin with a colon become nodes, and any such line
                    // mentioning "pipeline segment" is dropped.
                    if (strCodeMenuline.StartsWith(":") && !strCodeMenuline.Contains("pipeline segment"))
                    {
                        // The position of the last colon serves as the depth: ":Alpha" gives 0 and
                        // "::Beta" gives 1.
                        int nroot = strCodeMenuline.LastIndexOf(':');
                        // "*1" splits the display text from the model name. In ":Alpha *1 AB",
                        // nroot is 0 and nLabel is 7, so the text is "Alpha" and the name is "AB".
                        int nLabel = strCodeMenuline.IndexOf("*1");
                        string strText = "";
                        string strName = "";
                        TreeNode newChild = null;
                        if (nLabel != -1)
                        {
                            strText = strCodeMenuline.Substring(nroot + 1, nLabel - nroot - 1).Trim();
                            strName = strCodeMenuline.Substring(nLabel + 2).Trim();
                        }
                        else
                            strText = strCodeMenuline.Substring(nroot + 1).Trim();

                        // do not allow site dev
                        if (strText == "Site development")
                            bExcludeSite = true;

                        // bExcludeSite is never reset, so the "Site development" line and every
                        // line after it in the file are skipped.
                        if( !bExcludeSite )
                        {
                            // create the tree node
                            newChild = new TreeNode(strText);

                            // set the tree node name
                            newChild.Name = strName;
                            // Headings have no name, so their tooltip is empty and hovering them
                            // leaves the previous tooltip.
                            newChild.ToolTipText = strName;

                            // add per model name
                            if (nLabel != -1)
                            {
                                // Only labelled lines with a non-empty name are registered;
                                // headings are not.
                                if (strName.Length != 0)
                                    IcarusModels.Add(strName, strText);
                            }

                            if( bRememberSel )
                            {
                                string key = strText;
                                key += "|";
                                key += strName;

                                if (chkedNodes.Contains(key))
                                    newChild.Checked = true;
                            }
                         
                            // add to appropriate node
                            if (nroot == 0)    // top tier added to the root
                            {
                                // Depth 0 always attaches to the root and becomes the new current
                                // node.
                                m_RootComps.Nodes.Add(newChild);
                                treeNode = newChild;
                            }
                            else if (nroot > prevnlevel && nLabel < 0)    // added to the end of the leaf
                            {
                                // A deeper heading, meaning no "*1", nests under the current node
                                // and becomes current, so later lines attach beneath it.
                                treeNode.Nodes.Add(newChild);
                                treeNode = newChild;
                            }
                            else if (nroot < prevnlevel)
                            {
                                // find the parent based on the label level, then insert into the label level
                                for (int n = nroot; n < prevnlevel; n++)
                                    treeNode = treeNode.Parent;

                                // The loop climbs one parent for each level of difference. Coming
                                // from depth 3 to depth 1, it takes two Parent steps and then adds
                                // the node there as the new current node.
                                treeNode.Nodes.Add(newChild);

                                treeNode = newChild;
                            }
                            else    // equal - to add these at the same "level"
                            {
                                // Reached for an equal depth, or for a deeper line that carries a
                                // label. In both cases the node becomes a child of the current
                                // node, and the current node stays the same.
                                treeNode.Nodes.Add(newChild);
                            }

                            // prevnlevel is updated only for nodes that were actually added, so
                            // skipped lines do not affect nesting.
                            prevnlevel = nroot;
                        }
                                                   
                    }
                   
                }

                // add model for installation bulks as leaf at the root
                TreeNode inbNode = new TreeNode("Installation Bulks");
                // Installation bulks and quoted equipment are fixed leaves appended after the
                // parsed categories, with names "NB" and "C".
                inbNode.Name = @"NB";

                if( bRememberSel )
                {
                    string key = "Installation Bulks";
                    key += "|";
                    key += @"NB";

                    if (chkedNodes.Contains(key))
                        inbNode.Checked = true;
                }
                
                m_RootComps.Nodes.Add(inbNode);
                inbNode = null;

                // add model for quoted equipment input as leaf at the root
                inbNode = new TreeNode("Quoted equipment");
                inbNode.Name = @"C";

                if (bRememberSel)
                {
                    string key = "Quoted equipment";
                    key += "|";
                    key += @"C";

                    if (chkedNodes.Contains(key))
                        inbNode.Checked = true;
                }

                m_RootComps.Nodes.Add(inbNode);
                // Only "C" goes into IcarusModels; "NB" is handled separately by btn_Create_Click.
                IcarusModels.Add("C", "Quoted equipment");
                inbNode = null;

                // close file
                sr.Close();
            }
        }

        // retrieved the areas from the icarus project
        private void PopulateTreeViewAreas()
        {
            // Builds m_RootAreas from the open project through COM: it initializes the system,
            // logs in, opens the project and scenario, then adds one child per area that opens.
            // Each COM step is tried only when the previous one returned non-zero.
            BelneLia.Interop.AspenIcarus.ICAPICOM.System m_System = new BelneLia.Interop.AspenIcarus.ICAPICOM.System();
            BelneLia.Interop.AspenIcarus.ICAPICOM.Project m_Project = new BelneLia.Interop.AspenIcarus.ICAPICOM.Project();

            object vLocation;
            object vName = m_strProjectName;
            object vScenario = m_strScenarioName;
            object vSaveLog = false;
            object vClassType = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassProjectArea;

            try
            {
                // root of tree - hardcode the "All Areas"
                m_RootAreas = new TreeNode("All Areas");
          
                // find the name of the current prodcut
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\BelneLia\Aspen Icarus Products\40.0\",true);
                if (rkey != null)
                {
                    try
                    {
                        string strProdValue = (string)rkey.GetValue("Current Product");
                        // The product name is written before the COM system is initialized, and
                        // only when the stored value differs.
                        if (m_strProductName != strProdValue)
                        {
                            rkey.SetValue("Current Product", m_strProductName);
                        }
                        rkey.Close();
                        rkey = null;
                    }
                    catch(Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }            

                int retVal;
                // A non-zero return is treated as success here and in the Open calls below.
                retVal = m_System.Initialize();

                if (retVal != 0)
                {
                    m_System.Login("Demo User", out retVal);

                    // open project
                    vLocation = m_System;
                    retVal = m_Project.Open(ref vLocation, ref vName, ref vScenario, ref vSaveLog);

                    if (retVal != 0)
                    {
                        // add areas
                        object vSource = m_Project;
                        object vSourceName = null;
                        BelneLia.Interop.AspenIcarus.ICAPICOM.ICObjects objList = (BelneLia.Interop.AspenIcarus.ICAPICOM.ICObjects)m_Project.Areas;               
                        int nCount = objList.Count;

                        if(nCount > 0 )
                        {
                            // The Areas collection is indexed from 1 to Count, so the index is
                            // boxed into an object and the loop is inclusive.
                            for (int nCtr = 1; nCtr <= nCount; nCtr++)
                            {
                                object vIndex = nCtr;
                                BelneLia.Interop.AspenIcarus.ICAPICOM.ICObject obj = (BelneLia.Interop.AspenIcarus.ICAPICOM.ICObject)objList.Item(vIndex);

                                // get the object class
                                object oName = obj.ObjectName;
                                // Only areas whose Open returns non-zero get a node; the others
                                // are left out silently.
                                retVal = obj.Open(ref oName, ref vClassType, ref vSource, ref vSourceName);

                                if (retVal != 0)
                                {
                                    TreeNode treenode = new TreeNode(obj.Name);
                                    // Node Name is the area's object name, which
                                    // PopulatedSelectedModels uses as the dictionary key for
                                    // export by area.
                                    treenode.Name = obj.ObjectName;
                                    m_RootAreas.Nodes.Add(treenode);
                                }
                            }

                            m_RootAreas.Expand();
                        }

                        objList = null;

                        m_Project.Close();
                    }

                    m_Project = null;

                    // close the interface
                    m_System.Terminate();
                }

                m_System = null;
            }
            catch (Exception ex)
            {
                // m_RootAreas was created before the try body could fail, so the tree still shows
                // an "All Areas" root, possibly with no children.
                MessageBox.Show(this, "Could not initialize ICAPI.System." + "\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // cancel button for all views; terminate the application
        private void btn_Exit_Click(object sender, System.EventArgs e)
        {
             Close();
        }

        /// <summary>
        /// Each option change raises this handler twice, once for the button being unchecked and
        /// once for the one being checked; only the now-checked sender does anything.
        /// </summary>
        private void radiobtn_Options_CheckedChanged(object sender, System.EventArgs e)
        {
            if (sender == radiobtn_OptExportData)
            {
                if (radiobtn_OptExportData.Checked)
                {
                    // Plain data export: no plot-plan results, and evaluation is forced off and
                    // locked.
                    m_ExportEmptySS = false;
                    m_bExportPlotPlanResults = false;
                    chk_bx_EvaluateProject.Checked = false;
                    chk_bx_EvaluateProject.Enabled = false;

                    // Enabling the selection group also resets it to components by type. If that
                    // changes the button, its CheckedChanged handler clears m_SelectionType and
                    // rebuilds the tree before the test below.
                    if (!groupSelectionType.Enabled)
                    {
                        groupSelectionType.Enabled = true;

                        // change the currently selected radio button to components by type
                        radioBtn_SelectCompType.Checked = true;
                        radioBtn_SelectProjAreas.Checked = false;

                        // if "components by area" is selected, reload the "components by type"
                        if (m_SelectionType)
                        {
                            m_SelectionType = false;
                            PopulateTreeView();
                        }
                    }
                }
            }
            else if (sender == radiobtn_OptExportResultData)
            {
                if(radiobtn_OptExportResultData.Checked)
                {
                    m_ExportEmptySS = false;
                    m_bExportPlotPlanResults = true;
                    // m_bExportPlotPlanResults is set before the box is checked, so
                    // chk_bx_EvaluateProject_CheckedChanged records true in m_bEvaluateProject.
                    chk_bx_EvaluateProject.Checked = true;
                    chk_bx_EvaluateProject.Enabled = true;

                    if (!groupSelectionType.Enabled)
                    {
                        groupSelectionType.Enabled = true;

                        // change the currently selected radio button to components by type
                        radioBtn_SelectCompType.Checked = true;
                        radioBtn_SelectProjAreas.Checked = false;

                        // if "components by area" is selected, reload the "components by type"
                        if (m_SelectionType)
                        {
                            m_SelectionType = false;
                            PopulateTreeView();
                        }
                    }
                }
            }
            else if (sender == radiobtn_OptEmptySS)
            {
                if (radiobtn_OptEmptySS.Checked)
                {
                    // An empty spreadsheet needs no selection type, so the group is forced back to
                    // by type and then disabled.
                    m_ExportEmptySS = true;
                    m_bExportPlotPlanResults = false;
                    chk_bx_EvaluateProject.Checked = false;
                    chk_bx_EvaluateProject.Enabled = false;

                    if (groupSelectionType.Enabled)
                    {
                        // change the currently selected radio button to components by type
                        radioBtn_SelectCompType.Checked = true;
                        radioBtn_SelectProjAreas.Checked = false;

                        groupSelectionType.Enabled = false;

                        // if "components by area" is selected, reload the "components by type"
                        if (m_SelectionType)
                        {
                            m_SelectionType = false;
                            PopulateTreeView();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like the options handler, this acts only for the sender that became checked. Choosing
        /// areas sets the load flag only until the areas have been fetched once.
        /// </summary>
        private void radiobtn_SelectionType_CheckedChanged(object sender, System.EventArgs e)
        {
            if(sender == radioBtn_SelectCompType)
            {
                if (radioBtn_SelectCompType.Checked)
                {
                    // "components by type" selected
                    m_SelectionType = false;

                    // switch to tree view
                    PopulateTreeView();
                }
            }
            else if(sender == radioBtn_SelectProjAreas)
            {
                 if (radioBtn_SelectProjAreas.Checked)
                {
                    // "components by area" selected
                    m_SelectionType = true;
                    if (!m_bAreaTreeViewLoaded)
                        m_bLoadAreaTreeView = true;

                    // switch to tree view
                    PopulateTreeView();
                }
            }
        }

        // node action
        private void treeSelectModels_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Check changes made in code arrive with Action Unknown, so the cascades below, which
            // set Checked themselves, do not re-enter this logic.
            if (e.Action != TreeViewAction.Unknown)
            {
                // Checking or unchecking a branch applies the same state to every descendant.
                if (e.Node.Nodes.Count > 0)
                {
                    /* Calls the UpdateChildNodes Method repeatedly until all the child nodes are updated*/
                    this.UpdateAllChildNodes(e.Node, e.Node.Checked);
                }

                // Only the direct parent is updated. That update is made in code, so it does not
                // cascade further up the tree.
                if (e.Node.Level > 0)
                {
                    // set the parent to false if the child node is unchecked
                    if (!e.Node.Checked && e.Node.Parent.Checked)
                        e.Node.Parent.Checked = false;

                    // verify that if child node is selected, check the parents as well
                    if (e.Node.Checked && !e.Node.Parent.Checked)
                    {
                        // The parent becomes checked only when all of its children are checked. If
                        // any child is unchecked, it is assigned false, which it already was.
                        bool bSetParentChecked = true;
                        // find if all the chldren node are checked; if so, checked the parent node as well
                        foreach (TreeNode child in e.Node.Parent.Nodes)
                        {
                            if (!child.Checked)
                            {
                                bSetParentChecked = false;
                                break;
                            }
                        }

                        e.Node.Parent.Checked = bSetParentChecked;
                    }
                }
            }
        }

        /*This Method Updates all the Child Nodes after receiving the Current Node and its Checked State*/
        private void UpdateAllChildNodes(TreeNode CheckedNode, bool bState)
        {
            /*Iterates through each of the child nodes of the checked node*/
            foreach (TreeNode childNode in CheckedNode.Nodes)
            {
                /*Current Child Node Checked State is set to be the sames as the checked node Checked State */
                childNode.Checked = bState;

                // Recursion reaches every depth. Each assignment here raises AfterCheck with
                // Action Unknown, which the handler ignores.
                if (childNode.Nodes.Count > 0)
                {
                    /*If target Child Node has its children, call the UpdateChildNodes Method and pass the child Node and its checked state*/
                    this.UpdateAllChildNodes(childNode, bState);
                }
            }

            /* With this, all the child nodes of the checked node (whether checked or not) will have the same checked state as the checked node*/
        }

        private void btn_BrowseExport_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog fileDlg = new SaveFileDialog();
            fileDlg.Title = "Select spreadsheet location and file name";
            fileDlg.Filter = "Microsoft Excel Workbook(*.xlsx)|*.xlsx";
            DialogResult dlgResult = fileDlg.ShowDialog();
            
            if (dlgResult == DialogResult.OK)
            {
                tb_FileLocation.Text = fileDlg.FileName;
            }            
        }

        /// <summary>
        /// Walks the subtree depth-first. Each checked node with a name goes into m_SelModels, and
        /// when remembering, each checked node, named or not, goes into m_CheckedNodes.
        /// </summary>
        private void PopulatedSelectedModels(TreeNode node)
        {
            if (node.Checked)
            {
                // Dictionary.Add throws if two checked nodes share a name, so names in one tree
                // are expected to be unique.
                if(node.Name != "")
                    m_SelModels.Add(node.Name,node.Text);

                if (m_RememberSel)
                {
                    string key = node.Text;
                    key += "|";
                    key += node.Name;

                    m_CheckedNodes.Add(key);
                }
            }
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode nd in node.Nodes)
                {
                    PopulatedSelectedModels(nd);
                }
            }
        }

        /// <summary>
        /// Normalizes the target path, gathers the selection, validates it, runs CWriterFC, then
        /// reports the result, shows the errors tab when needed, optionally opens the file and logs
        /// the outcome.
        /// </summary>
        private void btn_Create_Click(object sender, System.EventArgs e)
        {
            bool bComponents = false;

            // An empty path stops here, before anything is logged.
            if (tb_FileLocation.Text == "")
            {
                // file alert
                string errMessage = "Please select a file name and location.";
                MessageBox.Show(this, errMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // need to covert partial path to fullpath when the path was not specified
            if (!Path.IsPathRooted(tb_FileLocation.Text))
            {
                // A bare name is placed in the user's Documents folder: "out" becomes
                // "<Documents>\out.xlsx". The textbox is updated so the user sees the final path.
                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (!dirPath.EndsWith(@"\"))
                    dirPath += @"\";

                dirPath += tb_FileLocation.Text;

                if (Path.GetExtension(dirPath).Length == 0)
                    dirPath += ".xlsx";

                tb_FileLocation.Text = dirPath;
            }
            else
            {
                // add extension if not exist
                string dirPath = tb_FileLocation.Text;

                // A rooted path keeps any extension it already has; only a missing one gets
                // ".xlsx".
                if (Path.GetExtension(dirPath).Length == 0)
                {
                    dirPath += ".xlsx";
                    tb_FileLocation.Text = dirPath;
                }
            }

            m_strExportFilePath = tb_FileLocation.Text;            

            // extract the selected models to the dictionary - for processing later 
            m_SelModels.Clear();
            m_CheckedNodes.Clear();
            // Nodes[0] is the root currently shown, so the export takes models when by type and
            // areas when by area.
            PopulatedSelectedModels(treeSelectModels.Nodes[0]);

            // check to see that models have been selected
            if (m_SelModels.Count == 0)
            {
                // file alert
                string errMessage = "No items have been selected for export";
                MessageBox.Show(this, errMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
             
                return;
            }
            else
            {
                // if selection type is by type, check that the selection of items are valid - not the quotes model
                // if selection by type and NB only selected - not valid
                if (m_SelectionType == false)
                {
                    // By type, "NB" alone is rejected. When other items are selected too, "NB" is
                    // removed from the dictionary and passed on as bComponents = true instead. By
                    // area, bComponents is always true.
                    if (m_SelModels.Keys.Contains("NB"))
                    {
                        if (m_SelModels.Keys.Count == 1) 
                        {
                            // file alert
                            string errMessage = "Selecting installation bulks only is not a valid selection.  Equipment, plant bulks, and or quoted cost items must also be selected.";
                            MessageBox.Show(this, errMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            return;
                        }
                        else
                        {
                            bComponents = true;
                            m_SelModels.Remove("NB");                            
                        }
                    }
                }
                else
                    bComponents = true;

                // Any errors tab from an earlier run is removed so that a clean run shows no stale
                // results.
                if (maintabcontrol.TabPages.Contains(tab_Error))
                    maintabcontrol.TabPages.Remove(tab_Error);

                // retrieve the currencies from CURRENCY.dat
                List<string> lst_CurCode = GetCurrencyList();
                
                // retrieved the custom piping specifications
                List<string> lst_CustomSpecs = GetCustomSpecsList();

                bool bWriteSuccess = false;
                this.Cursor = Cursors.WaitCursor;

                // create the export file
                CWriterFC writer = new CWriterFC(m_strProjectName, m_strScenarioName, m_strExportFilePath, this);
                writer.Option = m_ExportEmptySS;
                writer.ExportPlotPlanResults = m_bExportPlotPlanResults;
                writer.EvaluateProject = m_bEvaluateProject;

                if (writer.Write(m_SelModels, m_strProductVersion, lst_CurCode, lst_CustomSpecs, m_SelectionType, bComponents))
                    bWriteSuccess = true;

                // Exit runs whether or not Write succeeded, before the cursor is restored.
                writer.Exit(m_strExportFilePath);

                this.Cursor = Cursors.Default;

                if (m_ErrDS != null)
                    m_ErrDS.Dispose();

                if (bWriteSuccess)
                {
                    string info = "Spreadsheet was created.";
                    MessageBox.Show(this, info, "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // open the spreadsheet
                    if (checkBox_showSpreadsheet.Checked)
                    {
                        if (File.Exists(m_strExportFilePath))
                        {
                            //open file
                            // Mono opens no document itself: hand it to xdg-open
                            if (Type.GetType("Mono.Runtime") != null)
                                Process.Start("xdg-open", "\"" + m_strExportFilePath + "\"");
                            else
                                Process.Start(m_strExportFilePath);
                        }
                    }
                }
                else
                {
                    // make available the error log                   
                    writer.m_Err.DataSource(ref m_ErrDS);

                    // add the errors tab 
                    if (writer.m_Err.ErrorCount > 0 || writer.m_Err.ExceptionCount > 0)
                    {
                        // Errors or exceptions select the errors view (index 0); warnings alone
                        // select the warnings view (index 1). When the write fails with none of
                        // these counted, neither branch runs and the failure shows only in the
                        // log.
                        maintabcontrol.Controls.Add(tab_Error);

                        // set default view for error tab
                        cb_Error.SelectedIndex = 0;
                        // Setting SelectedIndex raises SelectedIndexChanged only when the index
                        // actually changes, so the handler is also called directly to bind the
                        // newly filled m_ErrDS.
                        cb_ErrSelectedIndexChanged(cb_Error, EventArgs.Empty);

                        // select the error tab
                        maintabcontrol.SelectedTab = tab_Error;

                        string info = "Spreadsheet create failed.";
                        MessageBox.Show(this, info, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (writer.m_Err.WarningCount > 0)
                    {
                        maintabcontrol.Controls.Add(tab_Error);

                        // set default view for error tab
                        cb_Error.SelectedIndex = 1;
                        cb_ErrSelectedIndexChanged(cb_Error, EventArgs.Empty);

                        // select the error tab
                        maintabcontrol.SelectedTab = tab_Error;

                        string info = "Spreadsheet was created. Please check the Errors/Exceptions tab for warnings.";
                        MessageBox.Show(this, info, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        // open the spreadsheet
                        if (checkBox_showSpreadsheet.Checked)
                        {
                            if (File.Exists(m_strExportFilePath))
                            {
                                //open file
                                // Mono opens no document itself: hand it to xdg-open
                                if (Type.GetType("Mono.Runtime") != null)
                                    Process.Start("xdg-open", "\"" + m_strExportFilePath + "\"");
                                else
                                    Process.Start(m_strExportFilePath);
                            }
                        }
                    }
                }

                // write to the log the status of the action
                WriteToLogFile("Create", m_strExportFilePath, bWriteSuccess );
            }            
        }

        /// <summary>
        /// Only an existing .xlsx file can be chosen. The folder is restored afterwards, so the
        /// process's current directory is left unchanged.
        /// </summary>
        private void btn_BrowseImport_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.CheckFileExists = true;
            fileDlg.CheckPathExists = true;
            fileDlg.AddExtension = false;
            fileDlg.RestoreDirectory = true;
            fileDlg.Filter = "Microsoft Excel Workbook(*.xlsx)|*.xlsx";
            DialogResult dlgResult = fileDlg.ShowDialog();

            if (dlgResult == DialogResult.OK)
            {
                tb_FileNameImport.Text = fileDlg.FileName;
            }            
        }

        /// <summary>
        /// Shared by the three Help buttons and the form's HelpRequested event. The topic id
        /// depends on the selected tab; on the import tab, for example, the URL ends with
        /// "#cshid=3".
        /// </summary>
        private void btn_Help_Click(object sender, System.EventArgs e)
        {
            if (_help == null)
            {
                _help = new EEHTMLHelp.EEHelp();
                _help.InitHTMLHelp(m_strHelpFileBase);
            }           
            string helpPath = string.Format("file:///{0}#cshid={1}", m_strHelpFile, GetHelpTopicId());
            _help.DisplayHTMLHelp(helpPath);
        }

        // F1 under Mono: the help of the tab shown, as HelpRequested gives it on Windows
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // OnHelpRequested raises HelpRequested, which is wired to btn_Help_Click.
            if (e.KeyCode == Keys.F1)
                OnHelpRequested(new HelpEventArgs(MousePosition));
        }

        /// <summary>
        /// Unticking deletes the saved file at once. Ticking only sets the flag, because the file
        /// is written at closing. When GetSavedSelections ticks the box, m_RememberSel is already
        /// true, so neither branch runs.
        /// </summary>
        private void chk_bx_RemSelections_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_RememberSel && !chk_bx_RemSelections.Checked)
            {
                m_RememberSel = false;
                // delete the file
                if (File.Exists(m_strSelectionsFilePath))
                    File.Delete(m_strSelectionsFilePath);
            }
            else if (!m_RememberSel && chk_bx_RemSelections.Checked)
            {
                m_RememberSel = true;
            }                
        }

        /// <summary>
        /// A single ToolTip serves the whole TreeView and is retargeted to the hovered node's text.
        /// It is reassigned only when the text differs, and nodes with empty text leave the current
        /// tip in place.
        /// </summary>
        private void treeSelectModels_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            TreeNode hoverNode = e.Node;
            if (hoverNode != null)
            {
                if (hoverNode.ToolTipText != "")
                {
                    // check if old and new tool tips are same
                    if (hoverNode.ToolTipText != toolTip1.GetToolTip(treeSelectModels))
                        toolTip1.SetToolTip(treeSelectModels, hoverNode.ToolTipText);
                }
            }
            else
            {
                toolTip1.SetToolTip(treeSelectModels, "");
            }           
        }

        /// <summary>
        /// Saves the component-tree selections when remembering, writes the show-spreadsheet
        /// setting if it changed, and closes help.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // check if remember sel options set, save it
            if (m_RememberSel)
            {
                // extract the selected models to the dictionary - for processing later 
                m_SelModels.Clear();
                m_CheckedNodes.Clear();

                // delete the current file
                if (File.Exists(m_strSelectionsFilePath))
                    File.Delete(m_strSelectionsFilePath);
                
                // write to file
                StreamWriter swsel = new StreamWriter(m_strSelectionsFilePath);
                // m_RootComps is used even while the area tree is shown, so only component-type
                // selections are saved.
                PopulatedSelectedModels(m_RootComps);

                if (m_CheckedNodes.Count > 0)
                {
                    foreach (string strval in m_CheckedNodes)
                    {
                        swsel.WriteLine(strval);
                    }
                }

                // save file
                swsel.Close();
            }

            // Only a change since the constructor's read is written, and only when the Settings
            // key already exists.
            if (m_bShowSpreadSheet != checkBox_showSpreadsheet.Checked)
            {
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\BelneLia\Aspen Icarus Products\40.0\Settings", true);
                if (rkey != null)
                {
                    try
                    {
                        rkey.SetValue("ShowSpreadsheet", checkBox_showSpreadsheet.Checked.ToString());
                        rkey.Close();
                        rkey = null;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }

            // close the help file
            if (_help != null)
                _help.CloseHTMLHelp();
        }

        /// <summary>
        /// Runs CReader on an existing file given as a rooted path. The errors tab is shown for
        /// errors or exceptions whatever the result, and for warnings only after a successful read.
        /// </summary>
        private void btn_Import_Click(object sender, System.EventArgs e)
        {
            m_strImportFilePath = tb_FileNameImport.Text;

            // A relative path is rejected here rather than resolved the way Create resolves it.
            if (Path.IsPathRooted(m_strImportFilePath))
            {
                if (File.Exists(m_strImportFilePath))
                {
                    bool bImportSuccess = false;

                    if (maintabcontrol.TabPages.Contains(tab_Error))
                        maintabcontrol.TabPages.Remove(tab_Error);

                    this.Cursor = Cursors.WaitCursor;
                    CReader reader = new CReader(m_strProjectName, m_strScenarioName, this );
                    if (reader.Read(m_strImportFilePath))
                        bImportSuccess = true;

                    reader.Exit();
                    this.Cursor = Cursors.Default;

                    if (m_ErrDS != null)
                        m_ErrDS.Dispose();

                    // Errors or exceptions take precedence over the read result and show the
                    // errors view.
                    if ( reader.m_Err.ErrorCount > 0 || reader.m_Err.ExceptionCount > 0 )
                    {
                        // make available the error log 
                        reader.m_Err.DataSource(ref m_ErrDS);
                        // add the errors tab 
                        maintabcontrol.Controls.Add(tab_Error);
                        // set default view for error tab
                        cb_Error.SelectedIndex = 0;
                        cb_ErrSelectedIndexChanged(cb_Error, EventArgs.Empty);
                        // select the error tab
                        maintabcontrol.SelectedTab = tab_Error;

                        string info = "Spreadsheet import failed. Check the Errors/Exceptions tab for error messages.";
                        MessageBox.Show(this, info, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        // A failed read with no errors or exceptions shows no message; only the
                        // log records it.
                        if (bImportSuccess)
                        {
                            // success, check if user wants to see the open file after a successful write
                            if (reader.m_Err.WarningCount > 0)
                            {
                                // make available the error log 
                                reader.m_Err.DataSource(ref m_ErrDS);
                                // add tab
                                maintabcontrol.Controls.Add(tab_Error);
                                // set default view for error tab
                                cb_Error.SelectedIndex = 1;
                                cb_ErrSelectedIndexChanged(cb_Error, EventArgs.Empty);
                                // select the error tab
                                maintabcontrol.SelectedTab = tab_Error;

                                // advise that the spreadsheet has done successful import with warning - refer to the error tab
                                string info = "Spreadsheet was imported. Check the Errors/Exceptions tab for Warning messages.";
                                MessageBox.Show(this, info, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                string info = "Spreadsheet was imported.";
                                MessageBox.Show(this, info, "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }

                    // write to the log the status of the action
                    WriteToLogFile("Import", m_strImportFilePath, bImportSuccess );
                }
                else
                {
                    // file alert
                    string errMessage = "File does not exist. Check the file name and location";
                    MessageBox.Show(this, errMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                // invalid path error before calling File.Exists to avoid exception
                string errMessage = "Path is not valid. Check the file name and location";
                MessageBox.Show(this, errMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // when item in error is selected
        private void cb_ErrSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // m_ErrDS must already hold three tables whose columns carry the names used below,
            // since the columns are looked up by name.
            ComboBox cbError = (ComboBox)sender;
            
            // create a new instance of the binding source.
            BindingSource bsDataSource = new BindingSource();
            
            // set binding source properties
            dv_Error.AllowUserToDeleteRows = false;           
            dv_Error.ReadOnly = true;
            // Mono's grid makes its columns only when bound to a filled source
            bsDataSource.DataSource = m_ErrDS.Tables[cbError.SelectedIndex];
            dv_Error.DataSource = bsDataSource;

            // Each view stretches its message column, and only the exceptions view fills the
            // remaining width.
            switch (cbError.SelectedIndex)
            {
                case 0:
                    bsDataSource.DataSource = m_ErrDS.Tables[0];
                    // column format
                    dv_Error.Columns["Item Description"].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                    dv_Error.Columns["Error Message"].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;                    
                    break;
                case 1:
                    bsDataSource.DataSource = m_ErrDS.Tables[1];
                    // column format
                    dv_Error.Columns["Item Description"].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                    dv_Error.Columns["Warning Message"].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                    break;
                case 2:
                    bsDataSource.DataSource = m_ErrDS.Tables[2];
                     // column format
                    dv_Error.Columns["Exception"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                   break;
            }
        }

        /// <summary>
        /// Returns the trimmed lines of the selections file, or an empty list when it is absent.
        /// When the file is present it also switches remembering on.
        /// </summary>
        private List<string> GetSavedSelections()
        {
            List<string> lstChecked = new List<string>();
            if (File.Exists(m_strSelectionsFilePath))
            {
                // The flag is set before ticking the box so the box's CheckedChanged handler finds
                // it already on.
                m_RememberSel = true;
                chk_bx_RemSelections.Checked = true;
                StreamReader swsel = new StreamReader(m_strSelectionsFilePath);        
                while (swsel.Peek() >= 0)
                {
                    lstChecked.Add(swsel.ReadLine().Trim());
                }
                swsel.Close();
            }
            return lstChecked;
        }

        /// <summary>
        /// Expands the root. When remembering, it also expands each branch that has a checked node
        /// somewhere below it, so restored selections are visible.
        /// </summary>
        private void SetTreeViewState()
        {
            // expand the top level root node
            treeSelectModels.Nodes[0].Expand();
            if (m_RememberSel)
            {
                foreach (TreeNode node in treeSelectModels.Nodes[0].Nodes)
                {
                    SetChildNodeState(node);
                }
            }
        }

        /// <summary>
        /// A node expands when any child reports a checked descendant. Example: with Alpha &gt;
        /// Beta &gt; leaf checked, Alpha expands because of Beta, then the recursion expands Beta
        /// because of the leaf.
        /// </summary>
        private void SetChildNodeState(TreeNode node)
        {
            if (node.Nodes.Count > 0)
            {
                //Check if any of the children if checked, if not do not expand the node, regardless
                foreach (TreeNode chldnode in node.Nodes)
                {
                    if (ChildNodeChecked(chldnode))
                    {
                        node.Expand();
                        break;
                    }                   
                }

                foreach (TreeNode chldnode in node.Nodes)
                {
                    if (chldnode.Nodes.Count > 0)
                    {
                        SetChildNodeState(chldnode);
                    }
                }
            }
        }

        /// <summary>
        /// A leaf reports its own check mark. A branch ignores its own mark and reports true if any
        /// direct child is checked or any child branch has a checked descendant.
        /// </summary>
        private bool ChildNodeChecked(TreeNode node)
        {
            bool bvalue = false;
            bool bchildnodevalue = false;
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode chldnode in node.Nodes)
                {
                    if (chldnode.Checked)
                    {
                        bvalue = true;
                        break;                        
                    }                                     
                }

                foreach (TreeNode chldnode in node.Nodes)
                {
                    if (chldnode.Nodes.Count > 0)
                    {
                        if(ChildNodeChecked(chldnode))
                        {
                            bchildnodevalue = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (node.Checked)
                    bvalue = true;
            }

            return bvalue || bchildnodevalue;
        }

        /// <summary>
        /// Collects the currency codes listed for the base currency in currency.dat in the cache
        /// folder; the result is empty when the file is missing.
        /// </summary>
        private List<string> GetCurrencyList()
        {
            List<string> lst_CurCode = new List<string>();

            // update the file path name
            string strFileName = m_strCacheDirPath;
            if (!strFileName.EndsWith(@"\"))
                strFileName += @"\";
            strFileName += @"currency.dat";

            if (File.Exists(strFileName))
            {
                // parse each line and retrieved the 3 digit currency code if the base currency code matches
                StreamReader sr = new StreamReader(strFileName);

                while (sr.Peek() >= 0)
                {
                    string strLine = sr.ReadLine();
                    // Fixed columns: characters 27 to 29, trimmed, are compared with the base
                    // currency. Every line that starts with "CUR" must be at least 30 characters
                    // long or Substring throws.
                    if (strLine.StartsWith("CUR") && strLine.Substring(27, 3).Trim() == m_strCountryBaseCurrency)
                    {
                        // The code taken is characters 31 to 33, so matching lines need at least
                        // 34 characters.
                        lst_CurCode.Add(strLine.Substring(31, 3));
                    }
                }

                sr.Close();
            }
            return lst_CurCode;
        }

        /// <summary>
        /// Returns the spec names from PIPESPEC.DAT lines that start with "|", taking characters 1
        /// to 8 trimmed, sorted with the current culture's string comparison.
        /// </summary>
        private List<string> GetCustomSpecsList()
        {
            List<string> lst_CustomSpecs = new List<string>();

            // update the file path name
            string strFileName = m_strCacheDirPath;
            if (!strFileName.EndsWith(@"\"))
                strFileName += @"\";
            strFileName += @"PIPESPEC.DAT";

            if (File.Exists(strFileName))
            {
                StreamReader sr = new StreamReader(strFileName);
                string strLine = "";

                // parse each line for all the specification codes - store in a list
                while (sr.Peek() >= 0)
                {
                    strLine = sr.ReadLine();
                    // check for cataloged customer spec names
                    if (strLine.StartsWith("|"))
                    {
                        lst_CustomSpecs.Add(strLine.Substring(1, 8).Trim());
                    }
                }

                // sort the array list
                lst_CustomSpecs.Sort();

                // The list is empty when the file is missing; such lines need at least nine
                // characters for the Substring.
                sr.Close();
            }

            return lst_CustomSpecs;
        }

        /// <summary>
        /// 0 shows the bar and label and 100 hides them. Any other value moves the bar to that
        /// value: at 20, a call with 45 increments by 25.
        /// </summary>
        public void ShowProgress(int nProgress, string status)
        {
            if (nProgress == 100)
            {
                progressBar1.Visible = false;
                // reset the label
                statusProgress.Visible = false;
            }
            else if (nProgress == 0)
            {
                if (!progressBar1.Visible)
                    progressBar1.Visible = true;
                // reset the label
                if (!statusProgress.Visible)
                    statusProgress.Visible = true;
            }
            else
            {
                // Increment is given the difference so the bar ends exactly at nProgress, even
                // when that is lower than the current value.
                progressBar1.Increment(nProgress - progressBar1.Value);
                statusProgress.Text = status;
            }

            // Refresh repaints the strip at once instead of waiting for the message loop.
            statusStrip1.Refresh();
        }

        /// <summary>
        /// Appends one line per create or import to SS_App.log in the cache folder, creating the
        /// file on first use.
        /// </summary>
        private void WriteToLogFile(string strAction, string strFilePath, bool bStatus )
        {
            string strfile = m_strCacheDirPath;
            StreamWriter swFile;

            DateTime dateTime = DateTime.Now;
            string strStatus = "SUCESS";
            if (!bStatus)
                strStatus = "ERROR";

            // Example line: "<timestamp>|Import|ERROR|C:\data\a.xlsx". The timestamp uses the
            // en-US culture set in the constructor.
            string strLog = dateTime.ToString() + "|" + strAction + "|" + strStatus + "|" + strFilePath;

            if (strfile.EndsWith(@"\"))
                strfile += @"SS_App.log";
            else
                strfile += @"\" + @"SS_App.log";

            if (File.Exists(strfile))
            {
                swFile = File.AppendText(strfile);
            }
            else
            {
                swFile = File.CreateText(strfile);
            }

            swFile.WriteLine(strLog);
            // save file
            swFile.Close();

        }

        /// <summary>
        /// Print raises PrintPage again for as long as the handler sets HasMorePages.
        /// </summary>
        private void btn_PrintError_Click(object sender, System.EventArgs e)
        {
            printErrorDataGrid.Print();
        }

        /// <summary>
        /// Lays out one page: a header row, then grid rows from nCurPrintRow until the next row
        /// would start past the bottom margin.
        /// </summary>
        private void printErrorDataGrid_PrintPage(object sender, PrintPageEventArgs e)
        {          
            // Mono prints text in points and lines in the page unit: draw both in points, 1/100 inch each
            if (Type.GetType("Mono.Runtime") != null)
            {
                e.Graphics.PageUnit = GraphicsUnit.Point;
                // 72 points per inch means one hundredth of an inch is 0.72 points, so page-unit
                // values stay in hundredths like on Windows.
                e.Graphics.ScaleTransform(0.72f, 0.72f);
            }
            int intProductRow = 30;     //Row
            int intProductCol = 30;     //Col
            // 30-unit margins on each side. A 850 by 1100 page gives a usable width of 790 and a
            // bottom limit of 1040.
            int intProductWidthTotal = e.PageSettings.PaperSize.Width - (2 * intProductCol);
            int intProductHeightTotal = e.PageSettings.PaperSize.Height - (2 * intProductRow);

            DataGridViewRow dvRow = null;

            // print the header
            DrawHeader(e.Graphics, intProductCol, intProductRow, intProductWidthTotal);
            // Every row, the header included, takes the grid row height plus 20, so the grid needs
            // at least one row.
            intProductRow += dv_Error.Rows[0].Height + 20;
            
            // print the errors
            while (nCurPrintRow < dv_Error.Rows.Count)
            {
                // Returning without advancing leaves nCurPrintRow pointing at the first row of the
                // next page.
                if (intProductRow > intProductHeightTotal)
                {
                    e.HasMorePages = true;
                    return;
                }

                dvRow = dv_Error.Rows[nCurPrintRow];
                DrawErrorGrid(e.Graphics, dvRow, intProductCol, intProductRow, intProductWidthTotal);
                intProductRow += dvRow.Height + 20;

                nCurPrintRow++;
            }

            // Resetting after the last row lets the next Print start from the top.
            if (nCurPrintRow == dv_Error.Rows.Count)
                nCurPrintRow = 0;
        }

        /// <summary>
        /// Draws one bordered, centred, bold header cell per grid column, left to right.
        /// </summary>
        private void DrawHeader(Graphics gr, int nCol, int nRow, int nExtent)
        {
            Font fontBold = new Font(this.Font, FontStyle.Bold);
            Pen gridPen = new Pen(Color.Black);
            StringFormat formatProduct = new StringFormat();
            formatProduct.Alignment = StringAlignment.Center;

            int nColWidth = 0;
            int nRowHeight = 0;

            foreach (DataGridViewColumn col in dv_Error.Columns)
            {                
                nRowHeight = dv_Error.Rows[0].Height + 20;
                nColWidth = col.Width;

                // Message columns stretch to the right edge: starting at x 230 with an extent of
                // 790, the width becomes 560.
                if (string.Compare(col.HeaderText, "Error Message") == 0 || string.Compare(col.HeaderText, "Warning Message") == 0)
                    nColWidth = nExtent - nCol;

                Rectangle rectColHeader = new Rectangle(nCol, nRow, nColWidth, nRowHeight);
                gr.DrawRectangle(gridPen, nCol, nRow, nColWidth, nRowHeight);
                gr.DrawString(col.HeaderText, fontBold, Brushes.Black, rectColHeader, formatProduct);

                nCol += nColWidth;
            }
            fontBold.Dispose();
            gridPen.Dispose();
            formatProduct.Dispose();
        }

        /// <summary>
        /// Draws one grid row in the same layout as DrawHeader, with text aligned to the near side.
        /// </summary>
        private void DrawErrorGrid(Graphics gr, DataGridViewRow dr, int nCol, int nRow, int nExtent)
        {
            int nColWidth = 0;
            int nRowHeight = 0;

            Font fontBold = new Font(this.Font, FontStyle.Bold);
            Pen gridPen = new Pen(Color.Black);
            StringFormat formatProduct = new StringFormat();
            formatProduct.Alignment = StringAlignment.Near;

            foreach (DataGridViewColumn col in dv_Error.Columns)
            {
                // Cells are looked up by column name using the header text, so the two must match.
                DataGridViewCell cell = dr.Cells[col.HeaderText];

                // A null cell is skipped without advancing nCol, so the cells after it shift left.
                if (cell.Value == null)
                    continue;

                nRowHeight = dr.Height + 20;
                nColWidth = col.Width;

                if ( string.Compare( col.HeaderText, "Error Message") == 0 || string.Compare( col.HeaderText, "Warning Message") == 0 )
                    nColWidth = nExtent - nCol;

                Rectangle rectCell = new Rectangle(nCol, nRow, nColWidth, nRowHeight);

                string strValue = cell.Value.ToString();

                gr.DrawRectangle(gridPen, nCol, nRow, nColWidth, nRowHeight);
                gr.DrawString(strValue, fontBold, Brushes.Black, rectCell, formatProduct);

                nCol += nColWidth;
            }
            fontBold.Dispose();
            gridPen.Dispose();
            formatProduct.Dispose();
        }

        /// <summary>
        /// Maps the selected tab to a topic id: 0 gives "4", 1 gives "3", 2 gives "5", and anything
        /// else gives "4". Index 2 exists only while the errors tab is added.
        /// </summary>
        private string GetHelpTopicId()
        {
            string id = "4";
            int nTab = maintabcontrol.SelectedIndex;
            if (nTab == 0)
                id = "4";
            else if (1 == nTab)
                id = "3";
            else if (2 == nTab)
                id = "5";
            return id;
        }

        /// <summary>
        /// Cache folder as passed in args[2], possibly without a trailing backslash.
        /// </summary>
        public string ProjectCacheDir
        {
            get
            {
                return m_strCacheDirPath;
            }
        }

        /// <summary>
        /// Only while the plot-plan option is on does the box change m_bEvaluateProject, which the
        /// writer receives.
        /// </summary>
        private void chk_bx_EvaluateProject_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bExportPlotPlanResults)
            {
                m_bEvaluateProject = chk_bx_EvaluateProject.Checked;
            }
        }
        /// <summary>
        /// components is created in InitializeComponent, so help is closed whenever the form is
        /// disposed explicitly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                if (_help != null)
                {
                    _help.CloseHTMLHelp();
                    _help = null;
                }
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the events. Both radio groups share one handler per group,
        /// all three Help buttons and HelpRequested use btn_Help_Click, and all three Exit buttons
        /// use btn_Exit_Click. tab_Error is built but not added to the tab control until a run
        /// reports problems, and the selection group starts disabled with the empty-spreadsheet
        /// option checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.maintabcontrol = new System.Windows.Forms.TabControl();
            this.tab_Export = new System.Windows.Forms.TabPage();
            this.checkBox_showSpreadsheet = new System.Windows.Forms.CheckBox();
            this.groupSelectionType = new System.Windows.Forms.GroupBox();
            this.radioBtn_SelectProjAreas = new System.Windows.Forms.RadioButton();
            this.radioBtn_SelectCompType = new System.Windows.Forms.RadioButton();
            this.btn_HelpExp = new System.Windows.Forms.Button();
            this.chk_bx_RemSelections = new System.Windows.Forms.CheckBox();
            this.treeSelectModels = new System.Windows.Forms.TreeView();
            this.groupOptions = new System.Windows.Forms.GroupBox();
            this.chk_bx_EvaluateProject = new System.Windows.Forms.CheckBox();
            this.radiobtn_OptExportResultData = new System.Windows.Forms.RadioButton();
            this.radiobtn_OptExportData = new System.Windows.Forms.RadioButton();
            this.radiobtn_OptEmptySS = new System.Windows.Forms.RadioButton();
            this.btn_BrowseExport = new System.Windows.Forms.Button();
            this.tb_FileLocation = new System.Windows.Forms.TextBox();
            this.lbl_FileLocation = new System.Windows.Forms.Label();
            this.btn_Cancel_Export = new System.Windows.Forms.Button();
            this.btn_Create = new System.Windows.Forms.Button();
            this.tab_Import = new System.Windows.Forms.TabPage();
            this.btn_HelpImp = new System.Windows.Forms.Button();
            this.btn_Cancel_Import = new System.Windows.Forms.Button();
            this.btn_Import = new System.Windows.Forms.Button();
            this.btn_BrowseImport = new System.Windows.Forms.Button();
            this.tb_FileNameImport = new System.Windows.Forms.TextBox();
            this.lbl_FileNameImport = new System.Windows.Forms.Label();
            this.tab_Error = new System.Windows.Forms.TabPage();
            this.btn_ExitError = new System.Windows.Forms.Button();
            this.btn_PrintError = new System.Windows.Forms.Button();
            this.btn_HelpError = new System.Windows.Forms.Button();
            this.dv_Error = new System.Windows.Forms.DataGridView();
            this.cb_Error = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.status_project = new System.Windows.Forms.ToolStripStatusLabel();
            this.status_scenario = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusProgress = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.printErrorDataGrid = new System.Drawing.Printing.PrintDocument();
            this.maintabcontrol.SuspendLayout();
            this.tab_Export.SuspendLayout();
            this.groupSelectionType.SuspendLayout();
            this.groupOptions.SuspendLayout();
            this.tab_Import.SuspendLayout();
            this.tab_Error.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dv_Error)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // maintabcontrol
            // 
            this.maintabcontrol.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.maintabcontrol.Controls.Add(this.tab_Export);
            this.maintabcontrol.Controls.Add(this.tab_Import);
            this.maintabcontrol.Location = new System.Drawing.Point(5, 5);
            this.maintabcontrol.Name = "maintabcontrol";
            this.maintabcontrol.SelectedIndex = 0;
            this.maintabcontrol.Size = new System.Drawing.Size(644, 690);
            this.maintabcontrol.TabIndex = 1;
            // 
            // tab_Export
            // 
            this.tab_Export.Controls.Add(this.checkBox_showSpreadsheet);
            this.tab_Export.Controls.Add(this.groupSelectionType);
            this.tab_Export.Controls.Add(this.btn_HelpExp);
            this.tab_Export.Controls.Add(this.chk_bx_RemSelections);
            this.tab_Export.Controls.Add(this.treeSelectModels);
            this.tab_Export.Controls.Add(this.groupOptions);
            this.tab_Export.Controls.Add(this.btn_BrowseExport);
            this.tab_Export.Controls.Add(this.tb_FileLocation);
            this.tab_Export.Controls.Add(this.lbl_FileLocation);
            this.tab_Export.Controls.Add(this.btn_Cancel_Export);
            this.tab_Export.Controls.Add(this.btn_Create);
            this.tab_Export.Location = new System.Drawing.Point(4, 22);
            this.tab_Export.Name = "tab_Export";
            this.tab_Export.Padding = new System.Windows.Forms.Padding(3);
            this.tab_Export.Size = new System.Drawing.Size(636, 664);
            this.tab_Export.TabIndex = 0;
            this.tab_Export.Text = "Export Spreadsheet";
            this.tab_Export.UseVisualStyleBackColor = true;
            // 
            // checkBox_showSpreadsheet
            // 
            this.checkBox_showSpreadsheet.AutoSize = true;
            this.checkBox_showSpreadsheet.Location = new System.Drawing.Point(324, 167);
            this.checkBox_showSpreadsheet.Name = "checkBox_showSpreadsheet";
            this.checkBox_showSpreadsheet.Size = new System.Drawing.Size(182, 17);
            this.checkBox_showSpreadsheet.TabIndex = 11;
            this.checkBox_showSpreadsheet.Text = "Show spreadsheet upon creation";
            this.checkBox_showSpreadsheet.UseVisualStyleBackColor = true;
            // 
            // groupSelectionType
            // 
            this.groupSelectionType.Controls.Add(this.radioBtn_SelectProjAreas);
            this.groupSelectionType.Controls.Add(this.radioBtn_SelectCompType);
            this.groupSelectionType.Enabled = false;
            this.groupSelectionType.Location = new System.Drawing.Point(314, 41);
            this.groupSelectionType.Name = "groupSelectionType";
            this.groupSelectionType.Size = new System.Drawing.Size(226, 120);
            this.groupSelectionType.TabIndex = 10;
            this.groupSelectionType.TabStop = false;
            this.groupSelectionType.Text = "Select:";
            // 
            // radioBtn_SelectProjAreas
            // 
            this.radioBtn_SelectProjAreas.AutoSize = true;
            this.radioBtn_SelectProjAreas.Location = new System.Drawing.Point(10, 44);
            this.radioBtn_SelectProjAreas.Name = "radioBtn_SelectProjAreas";
            this.radioBtn_SelectProjAreas.Size = new System.Drawing.Size(123, 17);
            this.radioBtn_SelectProjAreas.TabIndex = 1;
            this.radioBtn_SelectProjAreas.Text = "Components by Area";
            this.radioBtn_SelectProjAreas.UseVisualStyleBackColor = true;
            this.radioBtn_SelectProjAreas.CheckedChanged += new System.EventHandler(this.radiobtn_SelectionType_CheckedChanged);
            // 
            // radioBtn_SelectCompType
            // 
            this.radioBtn_SelectCompType.AutoSize = true;
            this.radioBtn_SelectCompType.Checked = true;
            this.radioBtn_SelectCompType.Location = new System.Drawing.Point(10, 19);
            this.radioBtn_SelectCompType.Name = "radioBtn_SelectCompType";
            this.radioBtn_SelectCompType.Size = new System.Drawing.Size(125, 17);
            this.radioBtn_SelectCompType.TabIndex = 0;
            this.radioBtn_SelectCompType.TabStop = true;
            this.radioBtn_SelectCompType.Text = "Components by Type";
            this.radioBtn_SelectCompType.UseVisualStyleBackColor = true;
            this.radioBtn_SelectCompType.CheckedChanged += new System.EventHandler(this.radiobtn_SelectionType_CheckedChanged);
            // 
            // btn_HelpExp
            // 
            this.btn_HelpExp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_HelpExp.Location = new System.Drawing.Point(546, 634);
            this.btn_HelpExp.Name = "btn_HelpExp";
            this.btn_HelpExp.Size = new System.Drawing.Size(80, 24);
            this.btn_HelpExp.TabIndex = 6;
            this.btn_HelpExp.Text = "Help";
            this.btn_HelpExp.UseVisualStyleBackColor = true;
            this.btn_HelpExp.Click += new System.EventHandler(this.btn_Help_Click);
            // 
            // chk_bx_RemSelections
            // 
            this.chk_bx_RemSelections.AutoSize = true;
            this.chk_bx_RemSelections.Location = new System.Drawing.Point(50, 167);
            this.chk_bx_RemSelections.Name = "chk_bx_RemSelections";
            this.chk_bx_RemSelections.Size = new System.Drawing.Size(206, 17);
            this.chk_bx_RemSelections.TabIndex = 3;
            this.chk_bx_RemSelections.Text = "Remember component type selections";
            this.chk_bx_RemSelections.UseVisualStyleBackColor = true;
            this.chk_bx_RemSelections.CheckedChanged += new System.EventHandler(this.chk_bx_RemSelections_CheckedChanged);
            // 
            // treeSelectModels
            // 
            this.treeSelectModels.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeSelectModels.CheckBoxes = true;
            this.treeSelectModels.Location = new System.Drawing.Point(9, 191);
            this.treeSelectModels.Name = "treeSelectModels";
            this.treeSelectModels.Size = new System.Drawing.Size(619, 435);
            this.treeSelectModels.TabIndex = 9;
            this.treeSelectModels.TabStop = false;
            this.treeSelectModels.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeSelectModels_AfterCheck);
            this.treeSelectModels.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.treeSelectModels_NodeMouseHover);
            // 
            // groupOptions
            // 
            this.groupOptions.Controls.Add(this.chk_bx_EvaluateProject);
            this.groupOptions.Controls.Add(this.radiobtn_OptExportResultData);
            this.groupOptions.Controls.Add(this.radiobtn_OptExportData);
            this.groupOptions.Controls.Add(this.radiobtn_OptEmptySS);
            this.groupOptions.Location = new System.Drawing.Point(40, 41);
            this.groupOptions.Name = "groupOptions";
            this.groupOptions.Size = new System.Drawing.Size(226, 120);
            this.groupOptions.TabIndex = 1;
            this.groupOptions.TabStop = false;
            this.groupOptions.Text = "Options";
            // 
            // chk_bx_EvaluateProject
            // 
            this.chk_bx_EvaluateProject.AutoSize = true;
            this.chk_bx_EvaluateProject.Location = new System.Drawing.Point(29, 94);
            this.chk_bx_EvaluateProject.Name = "chk_bx_EvaluateProject";
            this.chk_bx_EvaluateProject.Size = new System.Drawing.Size(103, 17);
            this.chk_bx_EvaluateProject.TabIndex = 3;
            this.chk_bx_EvaluateProject.Text = "Evaluate project";
            this.chk_bx_EvaluateProject.UseVisualStyleBackColor = true;
            this.chk_bx_EvaluateProject.CheckedChanged += new System.EventHandler(this.chk_bx_EvaluateProject_CheckedChanged);
            // 
            // radiobtn_OptExportResultData
            // 
            this.radiobtn_OptExportResultData.AutoSize = true;
            this.radiobtn_OptExportResultData.Location = new System.Drawing.Point(10, 69);
            this.radiobtn_OptExportResultData.Name = "radiobtn_OptExportResultData";
            this.radiobtn_OptExportResultData.Size = new System.Drawing.Size(161, 17);
            this.radiobtn_OptExportResultData.TabIndex = 2;
            this.radiobtn_OptExportResultData.TabStop = true;
            this.radiobtn_OptExportResultData.Text = "Export data + plotplan results";
            this.radiobtn_OptExportResultData.UseVisualStyleBackColor = true;
            this.radiobtn_OptExportResultData.CheckedChanged += new System.EventHandler(this.radiobtn_Options_CheckedChanged);
            // 
            // radiobtn_OptExportData
            // 
            this.radiobtn_OptExportData.AutoSize = true;
            this.radiobtn_OptExportData.Location = new System.Drawing.Point(10, 44);
            this.radiobtn_OptExportData.Name = "radiobtn_OptExportData";
            this.radiobtn_OptExportData.Size = new System.Drawing.Size(137, 17);
            this.radiobtn_OptExportData.TabIndex = 1;
            this.radiobtn_OptExportData.Text = "Export data from project";
            this.radiobtn_OptExportData.UseVisualStyleBackColor = true;
            this.radiobtn_OptExportData.CheckedChanged += new System.EventHandler(this.radiobtn_Options_CheckedChanged);
            // 
            // radiobtn_OptEmptySS
            // 
            this.radiobtn_OptEmptySS.AutoSize = true;
            this.radiobtn_OptEmptySS.Checked = true;
            this.radiobtn_OptEmptySS.Location = new System.Drawing.Point(10, 19);
            this.radiobtn_OptEmptySS.Name = "radiobtn_OptEmptySS";
            this.radiobtn_OptEmptySS.Size = new System.Drawing.Size(148, 17);
            this.radiobtn_OptEmptySS.TabIndex = 0;
            this.radiobtn_OptEmptySS.TabStop = true;
            this.radiobtn_OptEmptySS.Text = "Create empty spreadsheet";
            this.radiobtn_OptEmptySS.UseVisualStyleBackColor = true;
            this.radiobtn_OptEmptySS.CheckedChanged += new System.EventHandler(this.radiobtn_Options_CheckedChanged);
            // 
            // btn_BrowseExport
            // 
            this.btn_BrowseExport.Location = new System.Drawing.Point(546, 11);
            this.btn_BrowseExport.Name = "btn_BrowseExport";
            this.btn_BrowseExport.Size = new System.Drawing.Size(80, 24);
            this.btn_BrowseExport.TabIndex = 0;
            this.btn_BrowseExport.Text = "Browse";
            this.btn_BrowseExport.UseVisualStyleBackColor = true;
            this.btn_BrowseExport.Click += new System.EventHandler(this.btn_BrowseExport_Click);
            // 
            // tb_FileLocation
            // 
            this.tb_FileLocation.Location = new System.Drawing.Point(40, 14);
            this.tb_FileLocation.Name = "tb_FileLocation";
            this.tb_FileLocation.Size = new System.Drawing.Size(500, 20);
            this.tb_FileLocation.TabIndex = 3;
            // 
            // lbl_FileLocation
            // 
            this.lbl_FileLocation.AutoSize = true;
            this.lbl_FileLocation.Location = new System.Drawing.Point(8, 17);
            this.lbl_FileLocation.Name = "lbl_FileLocation";
            this.lbl_FileLocation.Size = new System.Drawing.Size(26, 13);
            this.lbl_FileLocation.TabIndex = 8;
            this.lbl_FileLocation.Text = "File:";
            // 
            // btn_Cancel_Export
            // 
            this.btn_Cancel_Export.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_Cancel_Export.Location = new System.Drawing.Point(110, 634);
            this.btn_Cancel_Export.Name = "btn_Cancel_Export";
            this.btn_Cancel_Export.Size = new System.Drawing.Size(80, 24);
            this.btn_Cancel_Export.TabIndex = 5;
            this.btn_Cancel_Export.Text = "Exit";
            this.btn_Cancel_Export.UseVisualStyleBackColor = true;
            this.btn_Cancel_Export.Click += new System.EventHandler(this.btn_Exit_Click);
            // 
            // btn_Create
            // 
            this.btn_Create.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_Create.Location = new System.Drawing.Point(11, 634);
            this.btn_Create.Name = "btn_Create";
            this.btn_Create.Size = new System.Drawing.Size(80, 24);
            this.btn_Create.TabIndex = 4;
            this.btn_Create.Text = "Create";
            this.btn_Create.UseVisualStyleBackColor = true;
            this.btn_Create.Click += new System.EventHandler(this.btn_Create_Click);
            // 
            // tab_Import
            // 
            this.tab_Import.Controls.Add(this.btn_HelpImp);
            this.tab_Import.Controls.Add(this.btn_Cancel_Import);
            this.tab_Import.Controls.Add(this.btn_Import);
            this.tab_Import.Controls.Add(this.btn_BrowseImport);
            this.tab_Import.Controls.Add(this.tb_FileNameImport);
            this.tab_Import.Controls.Add(this.lbl_FileNameImport);
            this.tab_Import.Location = new System.Drawing.Point(4, 22);
            this.tab_Import.Name = "tab_Import";
            this.tab_Import.Padding = new System.Windows.Forms.Padding(3);
            this.tab_Import.Size = new System.Drawing.Size(636, 664);
            this.tab_Import.TabIndex = 1;
            this.tab_Import.Text = "Import Spreadsheet";
            this.tab_Import.UseVisualStyleBackColor = true;
            // 
            // btn_HelpImp
            // 
            this.btn_HelpImp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_HelpImp.Location = new System.Drawing.Point(546, 634);
            this.btn_HelpImp.Name = "btn_HelpImp";
            this.btn_HelpImp.Size = new System.Drawing.Size(80, 24);
            this.btn_HelpImp.TabIndex = 4;
            this.btn_HelpImp.Text = "Help";
            this.btn_HelpImp.UseVisualStyleBackColor = true;
            this.btn_HelpImp.Click += new System.EventHandler(this.btn_Help_Click);
            // 
            // btn_Cancel_Import
            // 
            this.btn_Cancel_Import.Location = new System.Drawing.Point(136, 50);
            this.btn_Cancel_Import.Name = "btn_Cancel_Import";
            this.btn_Cancel_Import.Size = new System.Drawing.Size(80, 24);
            this.btn_Cancel_Import.TabIndex = 3;
            this.btn_Cancel_Import.Text = "Exit";
            this.btn_Cancel_Import.UseVisualStyleBackColor = true;
            this.btn_Cancel_Import.Click += new System.EventHandler(this.btn_Exit_Click);
            // 
            // btn_Import
            // 
            this.btn_Import.Location = new System.Drawing.Point(40, 50);
            this.btn_Import.Name = "btn_Import";
            this.btn_Import.Size = new System.Drawing.Size(80, 24);
            this.btn_Import.TabIndex = 2;
            this.btn_Import.Text = "Import";
            this.btn_Import.UseVisualStyleBackColor = true;
            this.btn_Import.Click += new System.EventHandler(this.btn_Import_Click);
            // 
            // btn_BrowseImport
            // 
            this.btn_BrowseImport.Location = new System.Drawing.Point(546, 11);
            this.btn_BrowseImport.Name = "btn_BrowseImport";
            this.btn_BrowseImport.Size = new System.Drawing.Size(80, 24);
            this.btn_BrowseImport.TabIndex = 0;
            this.btn_BrowseImport.Text = "Browse";
            this.btn_BrowseImport.UseVisualStyleBackColor = true;
            this.btn_BrowseImport.Click += new System.EventHandler(this.btn_BrowseImport_Click);
            // 
            // tb_FileNameImport
            // 
            this.tb_FileNameImport.Location = new System.Drawing.Point(40, 14);
            this.tb_FileNameImport.Name = "tb_FileNameImport";
            this.tb_FileNameImport.Size = new System.Drawing.Size(500, 20);
            this.tb_FileNameImport.TabIndex = 5;
            // 
            // lbl_FileNameImport
            // 
            this.lbl_FileNameImport.AutoSize = true;
            this.lbl_FileNameImport.Location = new System.Drawing.Point(8, 17);
            this.lbl_FileNameImport.Name = "lbl_FileNameImport";
            this.lbl_FileNameImport.Size = new System.Drawing.Size(26, 13);
            this.lbl_FileNameImport.TabIndex = 7;
            this.lbl_FileNameImport.Text = "File:";
            // 
            // tab_Error
            // 
            this.tab_Error.Controls.Add(this.btn_ExitError);
            this.tab_Error.Controls.Add(this.btn_PrintError);
            this.tab_Error.Controls.Add(this.btn_HelpError);
            this.tab_Error.Controls.Add(this.dv_Error);
            this.tab_Error.Controls.Add(this.cb_Error);
            this.tab_Error.Location = new System.Drawing.Point(4, 22);
            this.tab_Error.Name = "tab_Error";
            this.tab_Error.Size = new System.Drawing.Size(636, 664);
            this.tab_Error.TabIndex = 2;
            this.tab_Error.Text = "Errors/Exceptions";
            this.tab_Error.UseVisualStyleBackColor = true;
            // 
            // btn_ExitError
            // 
            this.btn_ExitError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_ExitError.Location = new System.Drawing.Point(110, 634);
            this.btn_ExitError.Name = "btn_ExitError";
            this.btn_ExitError.Size = new System.Drawing.Size(80, 24);
            this.btn_ExitError.TabIndex = 7;
            this.btn_ExitError.Text = "Exit";
            this.btn_ExitError.UseVisualStyleBackColor = true;
            this.btn_ExitError.Click += new System.EventHandler(this.btn_Exit_Click);
            // 
            // btn_PrintError
            // 
            this.btn_PrintError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_PrintError.Location = new System.Drawing.Point(11, 634);
            this.btn_PrintError.Name = "btn_PrintError";
            this.btn_PrintError.Size = new System.Drawing.Size(80, 24);
            this.btn_PrintError.TabIndex = 6;
            this.btn_PrintError.Text = "Print";
            this.btn_PrintError.UseVisualStyleBackColor = true;
            this.btn_PrintError.Click += new System.EventHandler(this.btn_PrintError_Click);
            // 
            // btn_HelpError
            // 
            this.btn_HelpError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_HelpError.Location = new System.Drawing.Point(546, 634);
            this.btn_HelpError.Name = "btn_HelpError";
            this.btn_HelpError.Size = new System.Drawing.Size(80, 24);
            this.btn_HelpError.TabIndex = 5;
            this.btn_HelpError.Text = "Help";
            this.btn_HelpError.UseVisualStyleBackColor = true;
            this.btn_HelpError.Click += new System.EventHandler(this.btn_Help_Click);
            // 
            // dv_Error
            // 
            this.dv_Error.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dv_Error.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dv_Error.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dv_Error.Location = new System.Drawing.Point(3, 36);
            this.dv_Error.Name = "dv_Error";
            this.dv_Error.ReadOnly = true;
            this.dv_Error.Size = new System.Drawing.Size(630, 590);
            this.dv_Error.TabIndex = 1;
            // 
            // cb_Error
            // 
            this.cb_Error.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Error.FormattingEnabled = true;
            this.cb_Error.Items.AddRange(new object[] {
            "ERRORS",
            "WARNINGS",
            "EXCEPTIONS"});
            this.cb_Error.Location = new System.Drawing.Point(3, 9);
            this.cb_Error.Name = "cb_Error";
            this.cb_Error.Size = new System.Drawing.Size(125, 21);
            this.cb_Error.TabIndex = 0;
            this.cb_Error.SelectedIndexChanged += new System.EventHandler(this.cb_ErrSelectedIndexChanged);
            // 
            // statusStrip1
            // 
            this.statusStrip1.AutoSize = false;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.status_project,
            this.status_scenario,
            this.statusProgress});
            this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.statusStrip1.Location = new System.Drawing.Point(5, 716);
            this.statusStrip1.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(644, 20);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // status_project
            // 
            this.status_project.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.status_project.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.status_project.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.status_project.Name = "status_project";
            this.status_project.Padding = new System.Windows.Forms.Padding(0, 0, 25, 0);
            this.status_project.Size = new System.Drawing.Size(70, 15);
            this.status_project.Text = "Project:";
            this.status_project.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // status_scenario
            // 
            this.status_scenario.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.status_scenario.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.status_scenario.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.status_scenario.Name = "status_scenario";
            this.status_scenario.Padding = new System.Windows.Forms.Padding(0, 0, 25, 0);
            this.status_scenario.Size = new System.Drawing.Size(77, 15);
            this.status_scenario.Text = "Scenario:";
            this.status_scenario.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // statusProgress
            // 
            this.statusProgress.Name = "statusProgress";
            this.statusProgress.Size = new System.Drawing.Size(39, 15);
            this.statusProgress.Text = "Status";
            this.statusProgress.Visible = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar1.Location = new System.Drawing.Point(5, 701);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(1, 5, 1, 5);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(644, 15);
            this.progressBar1.Step = 2;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 2;
            this.progressBar1.Visible = false;
            // 
            // printErrorDataGrid
            // 
            this.printErrorDataGrid.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printErrorDataGrid_PrintPage);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(654, 741);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.maintabcontrol);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Text = "Spreadsheet Import/Export";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.btn_Help_Click);
            this.maintabcontrol.ResumeLayout(false);
            this.tab_Export.ResumeLayout(false);
            this.tab_Export.PerformLayout();
            this.groupSelectionType.ResumeLayout(false);
            this.groupSelectionType.PerformLayout();
            this.groupOptions.ResumeLayout(false);
            this.groupOptions.PerformLayout();
            this.tab_Import.ResumeLayout(false);
            this.tab_Import.PerformLayout();
            this.tab_Error.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dv_Error)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
