/*
 * Imports a workbook of areas, components and installation bulks into an estimating project
 * through the ICAPI COM library, then writes the object names it created back into the workbook
 * and saves it. Read drives the whole run: it opens the workbook with FlexCel and the project
 * session, checks that the AREAS sheet names the target project and scenario, loads each sheet's
 * WHOLETABLE named range into a DataSet, and validates every loaded row before the project is
 * touched. Areas are applied first, components second and installation bulks last, because each
 * pass looks up maps filled by the one before: area titles to area object names, and user tags to
 * component records. Progress goes to the main form throughout, and problems are collected in
 * m_Err rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using BelneLia.Interop.AspenIcarus.ICAPICOM;
using FlexCel.XlsAdapter;
using FlexCel.Core;
using System.Windows.Forms;


namespace SpreadsheetApp
{
    /// <summary>
    ///  This class contains methods to import an excel spreadsheet 
    ///  and data in it into an ACCE file.
    ///  Creates a XlFile object in conjunction with FlexCel library to
    ///  read the file
    ///  Uses .NET dataset to parse the contents and some parsing functions
    ///  Has some rudimentary error checking functions
    /// </summary>
    class CReader
    {

        #region DICTIONARY DECLARATION
        /// <summary>
        /// Area object name to the object names of its components. GetExistingAreas fills it from
        /// the project, and ProcessAreaDictionary and InstantiateObject keep it current;
        /// InstantiateObject uses the presence of a key to decide whether to open the parent area
        /// or create it.
        /// </summary>
        Dictionary<string, List<string>> m_nAreaCmpMap;
        /// <summary>
        /// Area title as typed in the sheets (ArAreaSubAreaTitle) to the area's internal object
        /// name; component rows name their parent by title, and this map turns that into the name
        /// the project API needs.
        /// </summary>
        Dictionary<string, string> m_nAreaDispMap;
        /// <summary>
        /// Trimmed user tag to a CObject holding the component's area object name, description,
        /// object name and model; filled during the component pass and read by every installation
        /// bulk row to find its component.
        /// </summary>
        Dictionary<string, CObject> m_nUserTagDictionary;
        /// <summary>
        /// Installation bulk class to the exact worksheet name holding its rows;
        /// CreateDatasetDictionary routes sheets by these values, and the bulk pass and precheck
        /// iterate its keys.
        /// </summary>
        Dictionary<BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType, string> m_nBulkDictionary;
        /// <summary>
        /// Snapshot of the areas already in the project, keyed by object name; PreCheckRead
        /// compares CHANGE rows against it so title, report group and area type cannot be altered.
        /// </summary>
        Dictionary<string, CAreaObject> m_AreaDictionary;
        /// <summary>
        /// Report group title to report group number, as strings; SetValues uses it to give an area
        /// the number of any group whose title already exists.
        /// </summary>
        Dictionary<string, string> m_nRpGrpDictionary;
        #endregion DICTIONARY_DECLARATION

        #region MEMBER VARIABLES
        /// <summary>
        /// Project and scenario to open, and also the values the AREAS sheet header must match in
        /// CheckSourceTargetProject.
        /// </summary>
        string m_strProject;
        string m_strScenario;
        /// <summary>
        /// Path of the workbook being imported; the workbook is saved back to this same path after
        /// a successful import.
        /// </summary>
        string m_strFile;
        /// <summary>
        /// Target of all progress updates and the owner window for the mismatch prompt.
        /// </summary>
        MainForm m_MainForm;
        /// <summary>
        /// Workbook held open for the whole run: it is read into DataSets, receives created object
        /// names, and is saved at the end.
        /// </summary>
        XlsFile m_xlFile;
        /// <summary>
        /// COM session and project opened by ic_Initialize and released by Exit; every create, open
        /// and commit in this class goes through this project.
        /// </summary>
        BelneLia.Interop.AspenIcarus.ICAPICOM.System m_Sys;
        BelneLia.Interop.AspenIcarus.ICAPICOM.Project m_Proj;
        /// <summary>
        /// Accumulates errors, warnings and exceptions; PreCheckRead fails when it holds any error
        /// or exception, including those recorded by earlier steps.
        /// </summary>
        public CError m_Err = null;
        #endregion 

        #region READONLY DATA
        /// <summary>
        /// Row actions by index: 0 creates, 1 changes, 2 deletes, 3 ignores. A blank Action cell is
        /// treated as the last entry, IGNORE.
        /// </summary>
        public string[] ACTION_MODE = new string[4] { "NEW", "CHANGE", "DELETE", "IGNORE" };
        /// <summary>
        /// First-cell labels of the metadata rows in each table; any row starting with one of these
        /// is skipped, and the SlotNames column is never written to an object.
        /// </summary>
        public string[] HEADERS = new string[6] { "SlotNames", "Name", "Units", "Min", "Max", "Default" };
        #endregion READONLY

        #region METHODS
        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="strProject"></param>
        /// <param name="strScenario"></param>
        /// <param name="mainform"></param>
        public CReader(string strProject, string strScenario, MainForm mainform)
        {
            // Only the area maps and the error list are created here; GetExistingAreas creates
            // m_AreaDictionary and m_nRpGrpDictionary, and Read creates the user-tag and bulk
            // dictionaries, so those calls must come before anything that uses them.
            m_strProject = strProject;
            m_strScenario = strScenario;
            m_nAreaCmpMap = new Dictionary<string, List<string>>();
            m_nAreaDispMap = new Dictionary<string, string>();
            m_Err = new CError();
            m_MainForm = mainform;
        }


        /// <summary>
        ///   This is a function to exit the application
        /// </summary>
        public void Exit()
        {
            // The project was opened with the system session as its location, so it is closed
            // before the session is terminated.
            if (m_Proj != null) m_Proj.Close();
            if (m_Sys != null) m_Sys.Terminate();
            if (m_nAreaCmpMap != null)
                m_nAreaCmpMap.Clear();
            m_nAreaDispMap.Clear();
            if (m_AreaDictionary != null)
            {
                m_AreaDictionary.Clear();
                m_AreaDictionary = null;
            }
            m_nAreaDispMap = null;
            m_nAreaCmpMap = null;
            m_Sys = null;
            m_Proj = null;
            m_xlFile = null;
            // Two collect-and-wait rounds: the first runs pending finalizers, and the second
            // reclaims objects that only became unreachable once those finalizers ran.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

       /// <summary>
       /// Disposes each sheet's DataSet and then empties the dictionary so no disposed set stays
       /// reachable by sheet name.
       /// </summary>
       void DisposeDataSet(ref Dictionary<string, DataSet> CurDictionary) {
            foreach (string strSheetName in CurDictionary.Keys)
            {
                CurDictionary[strSheetName].Dispose();
            }
            CurDictionary.Clear();
        }

       
		/// <summary>
		///   This is a function to read the Excel Spreadsheet, collect all the data, 
       /// pass all the data to the project and then save the file
		/// </summary>
        public bool Read(string strFile)
        {
            // Returns true only when all three import passes finish and the workbook is saved;
            // every failure is recorded in m_Err or, for a declined prompt, simply returns false.
            m_strFile = strFile;
            // Each return path below revokes this filter again before leaving the method.
            MessageFilter.Register();
            int nProgress = 0;

            m_MainForm.ShowProgress(nProgress, "Ready");

            nProgress = 2;
            m_MainForm.ShowProgress(nProgress, "Initializing");
            // The project session is opened only if the workbook opened, since the ||
            // short-circuits; both record their exception in m_Err on failure.
            if (!Flexcel_Initialize(strFile) || !ic_Initialize())
            {
                nProgress = 100;
                m_MainForm.ShowProgress(nProgress, "Error");
                MessageFilter.Revoke();
                return false;
            }

            // Read and create DataSets
            int nHasPermission = CheckSourceTargetProject();
            if (nHasPermission != 0)
            {
                if (nHasPermission > 0)
                {
                    String strMessage = "The project/scenario from which spreadsheet was created is not the same as the target project/scenario.\n" +
                        "Currencies and units of measure in the spreadsheet may not be consistent with the project.\n\n" +
                        "Proceed with import?";
                    // Declining stops the import with no error entry; the user-tag and bulk
                    // dictionaries are dropped so nothing from this run is reused.
                    if (MessageBox.Show(m_MainForm, strMessage, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        m_nUserTagDictionary = null;
                        m_nBulkDictionary = null;
                        nProgress = 100;
                        m_MainForm.ShowProgress(nProgress, "Done");
                        MessageFilter.Revoke();
                        return false;
                    }            
                }
                else if (nHasPermission < 0)
                {
                    // A workbook without an AREAS sheet is treated as not produced by this tool
                    // and is rejected before any data is read.
                    m_Err.AddError(m_strFile, "", "", "", "File is corrupted or file has not been created using this application.");
                    m_nUserTagDictionary = null;
                    m_nBulkDictionary = null;
                    nProgress = 100;
                    m_MainForm.ShowProgress(nProgress, "Done");
                    MessageFilter.Revoke();
                    return false;            
                }
            }

            // Local dictionaries keyed by worksheet name, one each for the area sheet, the
            // component sheets and the installation bulk sheets.
            Dictionary<string, System.Data.DataSet> m_nInstBlkDS, m_nDS, m_nAreaDS;

            m_nAreaDS = new Dictionary<string, DataSet>();
            m_nDS = new Dictionary<string, DataSet>();
            m_nInstBlkDS = new Dictionary<string, DataSet>();
            m_nUserTagDictionary = new Dictionary<string, CObject>();
            // Filled from GetInstallBulkList inside CreateDatasetDictionary, which needs it to
            // tell bulk sheets from component sheets.
            m_nBulkDictionary = new Dictionary<BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType, string>();

            try
            {
                nProgress = 3;
                m_MainForm.ShowProgress(nProgress, "Getting existing areas");
                // Loads existing areas and their components first, so the precheck can validate
                // CHANGE rows and the component pass can resolve parent areas that the sheet does
                // not create.
                GetExistingAreas(ref m_nAreaCmpMap);

                //read
                nProgress = 5;
                int nProgressBarEnd = 20;
                m_MainForm.ShowProgress(nProgress, "Reading Excel spreadsheet");
                // Reading moves the bar from 5 to 20; the span passed is 20 - 5 = 15.
                CreateDatasetDictionary(strFile, ref m_nAreaDS, ref m_nDS, ref m_nInstBlkDS, ref nProgress, nProgressBarEnd-nProgress);

                // Precheck
                nProgress = nProgressBarEnd;
                m_MainForm.ShowProgress(nProgress, "Performing pre-check");
                // Validation runs over every sheet before the first area is created, so rows with
                // errors leave the project untouched.
                if (!PreCheckRead(ref m_nAreaDS, ref m_nDS, ref m_nInstBlkDS))
                {
                    nProgress = 100;
                    m_MainForm.ShowProgress(nProgress, "Error");
                    MessageFilter.Revoke();
                    return false;
                }
                
                int n_sizeAreaDS = m_nAreaDS.Count;
                int n_sizeCompDS = m_nDS.Count;
                int n_sizeInstDS = m_nInstBlkDS.Count;
                int n_totalDS = n_sizeAreaDS + n_sizeCompDS + n_sizeInstDS;
                // The remaining 74 points are split by sheet counts. With 1 area sheet, 6
                // component sheets and 3 bulk sheets (total 10): areas end at 20 + 74*1/10 = 27,
                // components at 27 + 44 = 71, bulks at 71 + 22 = 93.
                int nProgressAreas = nProgressBarEnd + (74 * n_sizeAreaDS / n_totalDS);
                int nProgressComps = nProgressAreas + (74 * n_sizeCompDS / n_totalDS);
                int nProgressInsts = nProgressComps + (74 * n_sizeInstDS / n_totalDS);
                nProgress = 25;
                m_MainForm.ShowProgress(nProgress, "Importing Areas");
                // Areas go first because new areas must exist in m_nAreaDispMap and m_nAreaCmpMap
                // before component rows resolve their parent area.
                ProcessAreaDictionary(m_nAreaDS, ref nProgress, nProgressAreas - nProgress);
                DisposeDataSet(ref m_nAreaDS);
                //create components
                nProgress = nProgressAreas;
                m_MainForm.ShowProgress(nProgress, "Importing Components");
                // Components go before bulks because this pass fills m_nUserTagDictionary, which
                // every bulk row needs to find its component.
                ProcessCompDictionary(m_nDS, ref nProgress, nProgressComps - nProgress);
                DisposeDataSet(ref m_nDS);
                nProgress = nProgressComps;
                m_MainForm.ShowProgress(nProgress, "Importing Installation Bulks");
                ProcessInstBlkDictionary(m_nInstBlkDS, ref nProgress, nProgressInsts - nProgress);
                DisposeDataSet(ref m_nInstBlkDS);
                nProgress = nProgressInsts;                
                m_MainForm.ShowProgress(nProgress, "Deleting temporary data");
                // Clears the component records and the bulk class map; the DataSets themselves
                // were already disposed above.
                DisposeDictionary(ref m_nDS, ref m_nInstBlkDS);
                // The workbook now holds the object names written during the passes; it is saved
                // over the source file with the CONTENTS sheet active.
                m_xlFile.ActiveSheetByName = "CONTENTS";
                m_xlFile.Save(m_strFile);
                m_nDS = null;
                m_nInstBlkDS = null;
                m_nUserTagDictionary = null;
                m_nBulkDictionary = null;
                nProgress = 100;
                m_MainForm.ShowProgress(nProgress, "Done");
                MessageFilter.Revoke();
            }
            catch (Exception ex)
            {
                // Any exception during the passes is recorded and the run reports failure; objects
                // already committed to the project are not rolled back here.
                m_Err.AddException(ex.Source, ex.Message);
                DisposeDictionary(ref m_nDS, ref m_nInstBlkDS);
                m_nDS = null;
                m_nInstBlkDS = null;
                m_nUserTagDictionary = null;
                m_nBulkDictionary = null;
                nProgress = 100;
                m_MainForm.ShowProgress(nProgress, "Error");
                MessageFilter.Revoke();
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function destroys the user tag <-> icobject dictionary
        /// </summary>
        void DisposeDictionary(ref Dictionary<string, DataSet> m_nDS, ref Dictionary<string, DataSet> m_nInstDS)
        {
            // Each component record is cleared before the dictionary is emptied; the bulk class
            // map is emptied too, and CreateDatasetDictionary refills it on the next read.
            foreach (string strKey in m_nUserTagDictionary.Keys)
            {
                CObject obj = m_nUserTagDictionary[strKey];
                if (obj != null)
                {
                    obj.Clear();
                    obj = null;
                }

            }
            m_nUserTagDictionary.Clear();
            m_nBulkDictionary.Clear();
        }
		
		/// <summary>
		///  This function process the installation bulks
		/// </summary>
		/// <param name="m_nDS"></param>
        /// <param name="nProgress"></param>
        void ProcessInstBlkDictionary(Dictionary<string, DataSet> m_nDS, ref int nProgress, int nProgBarLeft)
        {
            // Rows of the four set classes become entries of one bulk set per component:
            // consecutive rows with the same user tag share an open set, which is committed when
            // the tag changes and after the last row. Other classes create, change or delete one
            // bulk object per row.
            DataSet nDataSet = null;
            string strName = string.Empty, strAction = string.Empty, strUserTag = string.Empty;
            string strRefUserTag = string.Empty;
            string strColName = string.Empty;
            string strSlotName = string.Empty;
            object objClass = null, objModel = null;
            CObject objCmp = null;
            double doubleKey = 0.0;
            bool bCreateNew, bChangeExisting, bDeleteExisting;
            bool AddHandleRefresh = false;
            ICObject icCompObject = null;
            ICObject icSet = null;

            // nums counts every bulk class, including those with no sheet, so the progress steps
            // below are based on the full class list.
            int nums = m_nBulkDictionary.Keys.Count;
            int numsProcessed = 0;
            int nProgBarInit = nProgress;
            foreach (BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType nClass in m_nBulkDictionary.Keys)
            {
                bool useExist = false;
                numsProcessed++;

                string tableName = m_nBulkDictionary[nClass];
                // A class whose sheet is absent from the workbook is skipped; numsProcessed was
                // already advanced so the bar still moves.
                if (!m_nDS.ContainsKey(tableName)) continue;

                strName = m_nBulkDictionary[nClass];
                strRefUserTag = string.Empty;
                nDataSet = m_nDS[strName];
                nDataSet.Tables[0].DefaultView.Sort = "CpUserTag";

                // Example: starting at 71 with 22 points left and 11 classes, the first class
                // shows 71 + 22/11 = 73.
                nProgress = nProgBarInit + ((numsProcessed * nProgBarLeft) / nums);
                m_MainForm.ShowProgress(nProgress, "Importing " + strName);
                if (
                    nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct ||
                    nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation ||
                    nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem ||
                    nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition)
                {
                    // Set classes are looked up by an identifying slot; GetEntryClassId supplies
                    // the entry class and that slot's column name, e.g. CpDuctLineNumber for duct
                    // sets.
                    useExist = true;
                    GetEntryClassId(nClass, ref objClass, ref strSlotName, ref strColName);
                }
                int nAdded=0;
                // Assumes six metadata rows, one per HEADERS label, when showing the data row
                // count.
                int n_numRows = nDataSet.Tables[0].Rows.Count - HEADERS.Length;
                int curRowNum = 0;
                foreach (DataRow dr in nDataSet.Tables[0].Rows)
                {
                    if (Enumerable.Contains((IEnumerable<object>)HEADERS, dr[0]))
                        continue;
                    curRowNum++;
                    m_MainForm.ShowProgress(nProgress,
                        string.Format("Importing {0} ({1:D}/{2:D})", strName, curRowNum, n_numRows));

                    // Rows without an action or a user tag are skipped silently; the precheck has
                    // already reported them where needed.
                    if (dr["Action"] == System.DBNull.Value || dr["CpUserTag"] == System.DBNull.Value)
                        continue;
                    strAction = (string)dr["Action"];
                    strUserTag = (string)dr["CpUserTag"];
                    if (string.Compare(strAction, ACTION_MODE[3]) == 0)
                        continue;
                    // The tag must belong to a component registered by the component pass;
                    // components that were deleted or rejected are not in the dictionary.
                    if (!Enumerable.Contains(m_nUserTagDictionary.Keys, strUserTag.Trim()))
                    {
                        m_Err.AddError("", strName, "", strUserTag, "User Tag is not associated with any component." +
                            "Installation bulks will not be imported");
                        continue;
                    }
                    if (useExist)
                    {
                        // Case-insensitive tag comparison against the previous row decides whether
                        // the current set can be reused.
                        bool bNewUserTag = (string.Compare(strRefUserTag, strUserTag, true) != 0);
                        bCreateNew = (string.Compare(strAction, ACTION_MODE[0], true) == 0);
                        bChangeExisting = (string.Compare(strAction, ACTION_MODE[1], true) == 0);
                        bDeleteExisting = (string.Compare(strAction, ACTION_MODE[2], true) == 0);
                        string erroraction = "Not created.";
                        if (bChangeExisting) erroraction = "Not changed.";
                        if (bDeleteExisting) erroraction = "Not deleted.";
                        bool bHasError = false;
                        if (bNewUserTag)
                        {

                            // The previous component's set is committed only if it was opened and
                            // at least one row was handled for it.
                            if (nAdded > 0 && AddHandleRefresh)
                            {

                                icSet.Commit();
                                icCompObject = null;
                                icSet = null;
                                AddHandleRefresh = false;
                                nAdded = 0;

                            }
                            objCmp = m_nUserTagDictionary[strUserTag.Trim()];
                            icCompObject = new ICObject();
                            icSet = new ICObject();

                            // Opens the component and its set of this class; when the action is
                            // NEW, a missing set is created. The return value gates every entry
                            // below.
                            AddHandleRefresh = InstantiateBulkSetObject(ref icCompObject, ref icSet, nClass, objCmp.Area, objCmp.ObjectName, bCreateNew);

                        }

                        // The identifying slot value (line number, loop number or addition
                        // description) selects the entry to change or delete; doubleKey holds its
                        // numeric form for the range checks.
                        if (dr[strSlotName] != System.DBNull.Value)
                        {
                            objModel = dr[strSlotName];
                            if (Double.TryParse((string)objModel, out doubleKey)) doubleKey = Double.Parse((string)objModel);
                        }
                        // Example: a pipe row with CpPipingLineNumber 99 gets an error and no
                        // entry; the row still counts toward nAdded.
                        if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem && doubleKey > 98)
                        {
                            m_Err.AddError(objCmp.ItemDesc,
                               m_nBulkDictionary[nClass], objCmp.Area, strUserTag, "Pipe Line Number should not exceed 98. " + erroraction);
                            bHasError = true;
                        }
                        if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct && doubleKey > 98)
                        {
                            m_Err.AddError(objCmp.ItemDesc,
                               m_nBulkDictionary[nClass], objCmp.Area, strUserTag, "Duct Line Number should not exceed 98. " + erroraction);
                            bHasError = true;

                        }
                        if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation && doubleKey > 99)
                        {
                            m_Err.AddError(objCmp.ItemDesc,
                               m_nBulkDictionary[nClass], objCmp.Area, strUserTag, "Instrument Loop Number should not exceed 99. " + erroraction);
                            bHasError = true;

                        }
                        // Entries are touched only when no range error was found and the set was
                        // opened.
                        if (!bHasError && AddHandleRefresh)
                        {
                            ICObject icBulk = new ICObject();
                            // For NEW this adds the next free "Item N" entry; otherwise it
                            // searches the set for the entry whose identifying slot matches
                            // objModel.
                            InstantiateEntry(ref icBulk, ref icSet, nClass, objModel, bCreateNew);
                            if (bDeleteExisting)
                            {
                                // For DELETE the entry is removed from the set by name before the
                                // entry object itself is deleted.
                                icSet.DeleteEntry(icBulk.Name);
                            }
                            if (icBulk.IsValid)
                            {
                                if (bCreateNew | bChangeExisting)
                                    SetValues(dr, ref icBulk);
                                else if (bDeleteExisting)
                                    icBulk.Delete();
                            }
                            icBulk = null;
                        }
                        // Remembering the tag lets the next row with the same tag keep using the
                        // open set.
                        strRefUserTag = strUserTag;
                        nAdded++;

                    }
                    else
                    {
                        // Non-set classes: each row addresses the single bulk object of that class
                        // under the tagged component.
                        if (string.Compare(strAction, ACTION_MODE[0], true) == 0)
                        {
                            CreateBlk(strUserTag, nClass, dr);
                        }
                        else if (string.Compare(strAction, ACTION_MODE[1], true) == 0)
                        {
                            ChangeBlk(strUserTag, nClass, dr);
                        }
                        else if (string.Compare(strAction, ACTION_MODE[2], true) == 0)
                        {
                            DeleteBlk(strUserTag, nClass, dr);
                        }

                    }

                }
                // Commits the last open set of this class, which the tag-change check inside the
                // loop never reaches.
                if (useExist && nAdded > 0 && AddHandleRefresh)
                {
                    icSet.Commit();
                    icCompObject = null;
                    icSet = null;
                    AddHandleRefresh = false;
                    nAdded = 0;
                }
                nDataSet.Dispose();
                nDataSet = null;
            }


        }
        
        /// <summary>
        /// This functions processes the dictionary containing ICObject and
        /// dataset(contents of each worksheet
        /// </summary>
        /// <param name="m_nDS"></param>
        void ProcessCompDictionary(Dictionary<string, DataSet> m_nDS, ref int nProgress, int nProgBarLeft)
        {

            // Each worksheet here is a component model: its name is passed to Create as the model,
            // and each row is one component.
            DataSet nDataSet = null;
            string strName = string.Empty, strAction = string.Empty, strItemDesc = string.Empty, strUserTag = string.Empty;
            string strModelOrArea = string.Empty;
            string strParentArea = string.Empty;

            int nums = m_nDS.Keys.Count;
            int numsProcessed = 0;
            int nProgBarInit = nProgress;
            foreach (string sheetName in m_nDS.Keys)
            {
                nDataSet = m_nDS[sheetName];

                numsProcessed++;
                nProgress = nProgBarInit + ((numsProcessed * nProgBarLeft) / nums);
                m_MainForm.ShowProgress(nProgress, "Importing " + sheetName);

                int curRowNum = 0;
                int n_numRows = nDataSet.Tables[0].Rows.Count - HEADERS.Length;
                foreach (DataRow dr in nDataSet.Tables[0].Rows)
                {
                    curRowNum++;
                    // curRowNum counts every DataTable row, metadata rows included, so the shown
                    // position subtracts the six header rows and Create receives the raw count.
                    if (Enumerable.Contains((IEnumerable<object>)HEADERS, dr[0]))
                        continue;
                    m_MainForm.ShowProgress(nProgress,
                            string.Format("Importing {0} ({1:D}/{2:D})", sheetName, curRowNum - HEADERS.Length, n_numRows));
                    strName = string.Empty;
                    strAction = string.Empty;
                    strItemDesc = string.Empty;
                    strUserTag = string.Empty;
                    strModelOrArea = string.Empty;
                    strParentArea = string.Empty;

                    // A blank Action is treated as IGNORE; the row still registers its user tag
                    // below so bulks for existing components can be imported.
                    if (dr["Action"] == System.DBNull.Value)
                        strAction = ACTION_MODE[ACTION_MODE.Length - 1];
                    else strAction = (string)dr["Action"];
                    // Description, parent area and user tag are all required; the precheck has
                    // reported missing ones, so these rows are skipped without a second error.
                    if (dr["CpItemDescription"] == DBNull.Value || dr["ParentArea"] == System.DBNull.Value ||
                        dr["CpUserTag"] == System.DBNull.Value)
                        continue;
                    strItemDesc = (string)dr["CpItemDescription"];
                    strUserTag = (string)dr["CpUserTag"];
                    strParentArea = (string)dr["ParentArea"];
                    if (dr["ObjectName"] != System.DBNull.Value)
                        strName = (string)dr["ObjectName"];

                    // A tag seen earlier in this run, on any component sheet, is rejected along
                    // with its bulks.
                    if (Enumerable.Contains(m_nUserTagDictionary.Keys, strUserTag))
                    {
                        m_Err.AddError(strItemDesc, sheetName, "", strUserTag, "Duplicate Usertag found. Component and associated Installation bulks will not be imported.");
                        continue;
                    }
                    if (string.Compare(strParentArea, "") == 0)
                    {
                        m_Err.AddError(strItemDesc, sheetName, strParentArea, strUserTag, "Parent area has not been specified. Component and associated Installation bulks will not be imported.");
                        continue;
                    }
                    // Translates the parent area title into the area object name. Example: parent
                    // "Utilities" maps to whatever object name GetExistingAreas or the area pass
                    // recorded for that title.
                    if (Enumerable.Contains(m_nAreaDispMap.Keys, strParentArea))
                        strModelOrArea = m_nAreaDispMap[strParentArea];
                    // When the title has no mapping, strModelOrArea stays empty and the row is
                    // rejected, since the component would have no known area.
                    if ((string.Compare(strModelOrArea, "") == 0) ||
                        !Enumerable.Contains(m_nAreaCmpMap.Keys, strModelOrArea) && 
                        !Enumerable.Contains(m_nAreaDispMap.Keys, strParentArea))
                    {
                        m_Err.AddError(strItemDesc, sheetName, strParentArea, strUserTag, "Area is not specified in Area Spreadsheet. Component and associated Installation bulks will not be imported.");
                        continue;
                    }

                    // The reference-number column is removed from the table so SetValues never
                    // writes it; the change affects all later rows of this sheet.
                    if (dr.Table.Columns.Contains("__ic__REFERENCE_NUMBER"))
                        dr.Table.Columns.Remove("__ic__REFERENCE_NUMBER");

                    if (string.Compare(strAction, ACTION_MODE[0], true) == 0)
                    {
                        Create(sheetName, strItemDesc, strModelOrArea, strUserTag, strName, dr, curRowNum);

                    }
                    else if (string.Compare(strAction, ACTION_MODE[1], true) == 0)
                    {
                        // CHANGE registers the tag first, so the component's bulks can be found
                        // even if the change itself fails.
                        AppendUserTagDictionary(sheetName, strItemDesc, strModelOrArea, strUserTag, strName);

                        Change(sheetName, strItemDesc, strModelOrArea, strUserTag, strName, dr);

                    }
                    else if (string.Compare(strAction, ACTION_MODE[2], true) == 0)
                    {
                        // DELETE does not register the tag, so bulk rows for a deleted component
                        // are reported as not associated with any component.
                        Delete(sheetName, strItemDesc, strModelOrArea, strUserTag, strName, dr);
                    }
                    else
                    {
                        // IGNORE and unrecognised actions only register the tag, letting bulk rows
                        // target components that already exist.
                        AppendUserTagDictionary(sheetName, strItemDesc, strModelOrArea, strUserTag, strName);
                    }
                }
                nDataSet.Dispose();
                nDataSet = null;
            }
        }

        /// <summary>
        /// Processes the areas
        /// </summary>
        /// <param name="m_nDS"></param>
        void ProcessAreaDictionary(Dictionary<string, DataSet> m_nDS, ref int nProgress, int nProgBarLeft)
        {

            DataSet nDataSet = null;
            string strArea = string.Empty, strAction = string.Empty, strReportGrpTitle = string.Empty;
            // All areas are created in or opened from the project itself, which is the container
            // for every call below.
            object objClassType = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassProjectArea;
            object objImplCont = m_Proj;
            object pvtParameter = null;
            object nVar = null;
            object objObjectName = null;
            // The area sheet is always named AREAS; CreateDatasetDictionary stores it under that
            // key.
            nDataSet = m_nDS["AREAS"];
            int numRows = 0;
            int rowsToProcess = nDataSet.Tables[0].Rows.Count;
            int nProgBarInit = nProgress;
            BelneLia.Interop.AspenIcarus.ICAPICOM.Slot theReportGroupTitle = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();
            BelneLia.Interop.AspenIcarus.ICAPICOM.Slot aSlot = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();
            XlsFile xlsFile = m_xlFile;
            xlsFile.ActiveSheetByName = "AREAS";
            int NameCol = 0;
            if (nDataSet.Tables[0].Columns.Contains("ObjectName"))
            {
                // Finds the worksheet column headed ObjectName so new area names can be written
                // back; NameCol stays 0 when the table has no such column and nothing is written.
                NameCol = xlsFile.Find("ObjectName", (TXlsCellRange)null, (TCellAddress)null, false, true, true, false).Col;
            }
            foreach (DataRow r in nDataSet.Tables[0].Rows)
            {
                numRows++;
                // numRows counts metadata rows too, so it matches the raw row position used for
                // progress and for the write-back row.
                if (Enumerable.Contains((IEnumerable<object>)HEADERS, r[0]))
                    continue;
                if (r["ArAreaSubAreaTitle"] == System.DBNull.Value)
                {
                    continue;
                }
                // Example: 20 rows, 2 points of range starting at 25: row 10 shows 25 + 10*2/20 =
                // 26.
                nProgress = nProgBarInit + ((numRows * nProgBarLeft) / rowsToProcess);
                m_MainForm.ShowProgress(nProgress, "Importing Areas");
                strAction = ACTION_MODE[ACTION_MODE.Length - 1];
                strArea = string.Empty;
                strReportGrpTitle = string.Empty;
                strArea = (string)r["ArAreaSubAreaTitle"];

                if (r["Action"] != System.DBNull.Value)
                    strAction = (string)r["Action"];
                if (r["ArReportGroupTitle"] != System.DBNull.Value)
                    strReportGrpTitle = (string)r["ArReportGroupTitle"];
                ICObject icCompObject = new ICObject();

                if (string.Compare(strAction, ACTION_MODE[0], true) == 0)
                {
                    pvtParameter = (string)r["ArAreaSubAreaTitle"];
                    // Create returns nonzero on success; the new area is named after its title.
                    if (icCompObject.Create(ref pvtParameter, ref objClassType, ref objImplCont, ref nVar) != 0)
                    {
                        List<string> li = new List<string>();
                        // The new area is registered with no components and under its title, so
                        // component rows naming this title can find it.
                        m_nAreaCmpMap.Add(icCompObject.ObjectName, li);
                        m_nAreaDispMap[pvtParameter.ToString()] = icCompObject.ObjectName;
                        // SetValues writes every column and commits, so the report group slots
                        // read back below hold the values just saved.
                        SetValues(r, ref icCompObject);
                        theReportGroupTitle.Clear();
                        aSlot.Clear();
                        // The first time a report group title appears, its number is recorded so
                        // later areas with the same title get the same number in SetValues.
                        theReportGroupTitle.Value = icCompObject["ArReportGroupTitle"];
                        if (!Enumerable.Contains(m_nRpGrpDictionary.Keys, (string)theReportGroupTitle.Value))
                        {
                            aSlot.Value = icCompObject["ArReportGroupNumber"];
                            m_nRpGrpDictionary[(string)theReportGroupTitle.Value] = (string)aSlot.Value;
                        }
                        // Writes the new object name into the ObjectName column: the data row
                        // counter plus 5 gives the worksheet row, e.g. numRows 8 writes row 13.
                        if (NameCol > 0)
                            xlsFile.SetCellValue(numRows + 5, NameCol, icCompObject.ObjectName);
                    }
                }
                else if (string.Compare(strAction, ACTION_MODE[1], true) == 0)
                {
                    // CHANGE locates the area by the ObjectName column only; rows without it are
                    // left unchanged.
                    if (r["ObjectName"] != System.DBNull.Value)
                    {
                        objObjectName = (string)r["ObjectName"];
                        if (icCompObject.Open(ref objObjectName, ref objClassType, ref objImplCont, ref nVar) != 0)
                        {

                            // The true flag makes SetValues skip the title, report group title and
                            // area type, which the precheck forbids changing.
                            SetValues(r, ref icCompObject, true);
                        }
                    }
                }
                else
                {

                    // DELETE and IGNORE rows only make sure an existing area of that title is
                    // present in the component map; nothing is written.
                    if (Enumerable.Contains(m_nAreaDispMap.Keys, strArea))
                    {
                        pvtParameter = m_nAreaDispMap[strArea];
                        if (icCompObject.Open(ref pvtParameter, ref objClassType, ref objImplCont, ref nVar) != 0 &&
                            !m_nAreaCmpMap.ContainsKey(icCompObject.ObjectName))
                        {
                            List<string> li = new List<string>();
                            m_nAreaCmpMap.Add(icCompObject.ObjectName, li);
                        };

                    }
                    // Skips the commit below, since nothing on this path was changed.
                    continue;

                }
                // NEW and CHANGE rows are committed again here when the object is valid.
                if (icCompObject.IsValid) icCompObject.Commit();
                icCompObject = null;
            }
            nDataSet.Dispose();
            nDataSet = null;
            theReportGroupTitle = null;
            aSlot = null;
        }

        
		/// <summary>
		///  This function creates an area or a component
		/// </summary>
		/// <param name="strModel"></param>
		/// <param name="strItemDesc"></param>
		/// <param name="strParentArea"></param>
		/// <param name="strUserTag"></param>
		/// <param name="strObjectName"></param>
		/// <param name="dr"></param>
        void Create(string strModel, string strItemDesc, string strParentArea,
            string strUserTag, string strObjectName, DataRow dr, int nCurRow)
        {
            // A component with no ObjectName cell is created under its user tag as the requested
            // name.
            if (string.Compare(strObjectName, string.Empty, true) == 0) strObjectName = strUserTag;
            ICObject icObject = new ICObject();
            // The sheet name goes in as the component model, and bCreate forces a new component,
            // creating the parent area too if it is not yet known.
            if (InstantiateObject(ref icObject, strModel, strParentArea, strObjectName, false, true))
                SetValues(dr, ref icObject);
            // The tag is registered with the name the project actually gave the object, which the
            // bulk pass needs to reopen it.
            AppendUserTagDictionary(strModel, strItemDesc, strParentArea, strUserTag, icObject.ObjectName);
            XlsFile xlsFile = m_xlFile;
            xlsFile.ActiveSheetByName = strModel;
            // Column 6 of the component sheet receives the created object name; the row is nCurRow
            // plus 5, so a raw row count of 7 writes row 12.
            xlsFile.SetCellValue(nCurRow + 5, 6, icObject.ObjectName);
            icObject = null;

        }

        /// <summary>
        /// Creates an installation bulk object
        /// </summary>
        /// <param name="strUserTag"></param>
        /// <param name="icClassId"></param>
        /// <param name="dr"></param>
        void CreateBlk(string strUserTag, BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType icClassId, DataRow dr)
        {
            // The tag must already be registered; ProcessInstBlkDictionary checks this before
            // calling.
            CObject objCmp = m_nUserTagDictionary[strUserTag.Trim()];
            ICObject icBulk = new ICObject();
            string strColName = string.Empty, strRefUserTag = string.Empty;
            object objKey = null;
            // The bulk object is created inside the component and is named after the component's
            // object name.
            if (InstantiateBulkObject(ref icBulk, icClassId, objCmp.Area, objCmp.ObjectName, "", objKey, false, true))
                SetValues(dr, ref icBulk);
            icBulk = null;
            objCmp = null;
        }

               
		/// <summary>
		///  This function modifies an area or a component
		/// </summary>
		/// <param name="strModel"></param>
		/// <param name="strItemDesc"></param>
		/// <param name="strParentArea"></param>
		/// <param name="strUserTag"></param>
		/// <param name="strObjectName"></param>
		/// <param name="dr"></param>
        void Change(string strModel, string strItemDesc, string strParentArea,
            string strUserTag, string strObjectName, DataRow dr)
        {
            // Unlike Create, a missing ObjectName falls back to the item description, not the user
            // tag.
            if (string.Compare(strObjectName, string.Empty, true) == 0) strObjectName = strItemDesc;
            
            ICObject icObject = new ICObject();
            // Opens the existing component in its area (no model given) and overwrites its slots
            // from the row.
            if (InstantiateObject(ref icObject, null, strParentArea, strObjectName, false, false)) SetValues(dr, ref icObject);
            icObject = null;
            
        }

        /// <summary>
        /// This function updates the installation bulks
        /// </summary>
        /// <param name="strUserTag"></param>
        /// <param name="icClassId"></param>
        /// <param name="dr"></param>
        void ChangeBlk(string strUserTag, BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType icClassId, DataRow dr)
        {
            CObject objCmp = m_nUserTagDictionary[strUserTag.Trim()];
            string strColName = string.Empty, strRefUserTag = string.Empty;
            object objKey = null;
            ICObject icBulk = new ICObject();
            // Opens the existing bulk of this class under the component and writes the row's
            // values into it.
            if (InstantiateBulkObject(ref icBulk, icClassId, objCmp.Area, objCmp.ObjectName, "", objKey, false, false))
                SetValues(dr, ref icBulk);
            icBulk = null;
            objCmp = null;
        }


		/// <summary>
		///  This function deletes an area or a component
		/// </summary>
		/// <param name="strModel"></param>
		/// <param name="strItemDesc"></param>
		/// <param name="strParentArea"></param>
		/// <param name="strUserTag"></param>
		/// <param name="strObjectName"></param>
		/// <param name="dr"></param>
        void Delete(string strModel, string strItemDesc, string strParentArea,
            string strUserTag, string strObjectName, DataRow dr)
        {
            // As in Change, a missing ObjectName falls back to the item description.
            if (string.Compare(strObjectName, string.Empty, true) == 0) strObjectName = strItemDesc;
            ICObject icObject = new ICObject();
            // The delete flag makes InstantiateObject drop the component from the area's list in
            // m_nAreaCmpMap before it is deleted here.
            if (InstantiateObject(ref icObject, null, strParentArea, strObjectName, true, false)) icObject.Delete();
            icObject = null;
        }

        /// <summary>
        /// This function deletes an installation bulk item.
        /// </summary>
        /// <param name="strUserTag"></param>
        /// <param name="icClassId"></param>
        /// <param name="dr"></param>
        void DeleteBlk(string strUserTag, BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType icClassId, DataRow dr)
        {
            CObject objCmp = m_nUserTagDictionary[strUserTag.Trim()];
            string strColName = string.Empty, strRefUserTag = string.Empty;
            object objKey = null;
            ICObject icBulk = new ICObject();
            // Opens the bulk of this class under the component and deletes it; nothing happens
            // when it cannot be opened.
            if (InstantiateBulkObject(ref icBulk, icClassId, objCmp.Area, objCmp.ObjectName, "", objKey, true, false))
                icBulk.Delete();
            icBulk = null;
            objCmp = null;
        }

        

        /// <summary>
        /// Builds the maps of existing project content: area title to object name, report group
        /// title to number, a CAreaObject per area, and each area's component names. Re-creates
        /// m_AreaDictionary and m_nRpGrpDictionary but adds into the map passed in.
        /// </summary>
        void GetExistingAreas(ref Dictionary<string, List<string>> m_nAreaCmpMap)
        {
            object objKey = null, nVar = null, objClassType = null, objImplCont = null;
            objImplCont = m_Proj;
            objClassType = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassProjectArea;
            object nObjectType = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassProjectComponent;
            BelneLia.Interop.AspenIcarus.ICAPICOM.Slot theReportGroupTitle = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();
            BelneLia.Interop.AspenIcarus.ICAPICOM.Slot theReportGroupNumber = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();
            BelneLia.Interop.AspenIcarus.ICAPICOM.Slot theAreaType = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();
            BelneLia.Interop.AspenIcarus.ICAPICOM.Slot theAreaTitle = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();

            BelneLia.Interop.AspenIcarus.ICAPICOM.ICObjects icObjects = (ICObjects)(m_Proj.Areas);
            m_AreaDictionary = new Dictionary<string, CAreaObject>();
            m_nRpGrpDictionary = new Dictionary<string, string>();
                        // The area and component collections are indexed from 1.
                        for (int i = 1; i <= icObjects.Count; i++)
            {
                ICObject icAreaObject = (ICObject)icObjects.Item(i);

                objKey = icAreaObject.ObjectName;
                CAreaObject o = new CAreaObject();

                // Areas that fail to open are left out of every map.
                if (icAreaObject.Open(ref objKey, ref objClassType, ref objImplCont, ref nVar) == 0)
                    continue;
                theAreaTitle.Value = icAreaObject["ArAreaSubAreaTitle"];
                if (theAreaTitle.Value != null)
                {
                    // Later titles overwrite earlier ones, so two areas sharing a title map to the
                    // last one read.
                    m_nAreaDispMap[theAreaTitle.Value.ToString()] = icAreaObject.ObjectName;
                    o.ObjectName = icAreaObject.ObjectName;
                    o.DisplayName = theAreaTitle.Value.ToString();
                }
                theReportGroupTitle.Value = icAreaObject["ArReportGroupTitle"];
                if (theReportGroupTitle.Value!= null)
                {
                    o.ReportGroupName = theReportGroupTitle.Value.ToString();
                }
                theReportGroupNumber.Value = icAreaObject["ArReportGroupNumber"];
                if (theReportGroupNumber.Value != null)
                {
                    o.ReportGroupNumber = Convert.ToInt32(theReportGroupNumber.Value.ToString());
                }
                // The number is stored as its string value; a title without a number maps to null.
                if (theReportGroupTitle.Value != null)
                    m_nRpGrpDictionary[(string)theReportGroupTitle.Value] = (string)theReportGroupNumber.Value;
                theAreaType.Value = icAreaObject["ArAreaType"];
                if (theAreaType.Value != null)
                {
                    o.AreaType = theAreaType.Value.ToString();
                }
                m_AreaDictionary[icAreaObject.ObjectName] = o;
                // Every opened area gets a list, so InstantiateObject opens it instead of creating
                // a new area.
                if (!m_nAreaCmpMap.ContainsKey(icAreaObject.ObjectName))
                    m_nAreaCmpMap.Add(icAreaObject.ObjectName, new List<string>());      // an area with no components yet
                
                // Each component is opened inside its area so its object name can be read and
                // added to the area's list.
                ICObjects icObj = (ICObjects)(icAreaObject.ProjectComponents);
                for (int j = 1; j <= icObj.Count; j++)
                {
                    ICObject icCmpObject = (ICObject)icObj.Item(j);
                    object objArea = icAreaObject;
                    List<string> li = null;
                    objKey = icCmpObject.ObjectName;
                    icCmpObject.Open(ref objKey, ref nObjectType, ref objArea, ref nVar);
                    if (m_nAreaCmpMap.ContainsKey(icAreaObject.ObjectName))
                    {
                        m_nAreaCmpMap.TryGetValue(icAreaObject.ObjectName, out li);
                        li.Add(icCmpObject.ObjectName);
                        m_nAreaCmpMap[icAreaObject.ObjectName] = li;
                    }
                    else
                    {
                        li = new List<string>();
                        li.Add(icCmpObject.ObjectName);
                        m_nAreaCmpMap.Add(icAreaObject.ObjectName, li);
                    }
                    icCmpObject = null;
                }
                icObj = null;
                icAreaObject = null;
                o = null;
            }

            icObjects = null;
            theReportGroupTitle = null;
            theReportGroupNumber = null;
            theAreaType = null;
            theAreaTitle = null;
        }

        /// <summary>
        /// Adds a user tag to the dictionary
        /// </summary>
        void AppendUserTagDictionary(string strKey, string strItemDesc, string strParentArea,
            string strUserTag, string strObjectName)
        {
            // Later calls with the same trimmed tag replace the earlier record; strKey becomes the
            // record's model.
            CObject obj = new CObject();
            obj.Area = strParentArea;
            obj.ItemDesc = strItemDesc;
            obj.ObjectName = strObjectName;
            obj.Model = strKey;
            m_nUserTagDictionary[strUserTag.Trim()] = obj;
            obj = null;
        }

        /// <summary>
        /// This function initializes the icapi SDK and opens the properties
        /// into a Project object
        /// </summary>
        bool ic_Initialize()
        {
            try
            {
                object vLocation = null, vName = null, vScenario = null, vSaveLog = null;
                vName = m_strProject;
                vScenario = m_strScenario;
                vSaveLog = false;
                int nNumCoID = 0;
                // A per-user registry value selects the current product; it is updated to
                // MainForm's product name when it differs, and any registry error is only shown,
                // not fatal.
                Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\BelneLia\Aspen Icarus Products\40.0\", true);
                if (k != null)
                {
                    try
                    {
                        string strPRDname = (string)k.GetValue("Current Product");
                        if (MainForm.m_strProductName != strPRDname)
                        {
                            k.SetValue("Current Product", MainForm.m_strProductName);
                        }
                        k.Close();
                        k = null;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                // The session is created, initialized and logged into before the project can be
                // opened inside it.
                m_Sys = new BelneLia.Interop.AspenIcarus.ICAPICOM.System();
                m_Proj = new BelneLia.Interop.AspenIcarus.ICAPICOM.Project();

                m_Sys.Initialize();
                m_Sys.Login("Example User", out nNumCoID);
                m_Sys.KeyCode = "<KEY_CODE>";


                vLocation = m_Sys;
                // The project is opened by name and scenario with the system session as location
                // and logging off; LoadUnits follows so unit conversions work when slot values are
                // written.
                m_Proj.Open(ref vLocation, ref vName, ref vScenario, ref vSaveLog);
                m_Proj.LoadUnits();
            }
            catch (Exception ex)
            {
                m_Err.AddException(ex.Source, ex.Message);
                return false;

            }
            return true;
        }



        /// <summary>
        /// This function pre-checks the data before it is written into the ACCE file
        /// </summary>
        /// <param name="m_nAreaDS"></param>
        /// <param name="m_nCompDS"></param>
        /// <param name="m_nInstBlkDS"></param>
        /// <returns></returns>
        bool PreCheckRead(ref Dictionary<string, DataSet> m_nAreaDS, ref Dictionary<string, DataSet> m_nCompDS, ref Dictionary<string, DataSet> m_nInstBlkDS)
        {
            System.Data.DataSet dataSet = null;
            string strName = string.Empty, strAction = string.Empty, strItemDesc = string.Empty, strUserTag = string.Empty;
            string strParentArea = string.Empty;
            string strTempName = string.Empty;
            string strTempReport = string.Empty;
            string strTempType = string.Empty;

            // Collects the tags of components that will exist after import; bulk rows are
            // validated against this list.
            List<string> nUserTagList = new List<string>();
            // Examine Area dataset
            foreach (string sheetName in m_nAreaDS.Keys)
            {
                dataSet = m_nAreaDS[sheetName];
                int curRowNum = 0;
                foreach (DataRow dr in dataSet.Tables[0].Rows)
                {
                    if (Enumerable.Contains((IEnumerable<object>)HEADERS, dr[0]))
                        continue;
                    curRowNum++;
                    strTempName = string.Empty;
                    strTempReport = string.Empty;
                    // Rows with no action or IGNORE are not checked, since the area pass leaves
                    // them unchanged.
                    if (dr["Action"] == System.DBNull.Value ||
                        (string)dr["Action"] == this.ACTION_MODE[ACTION_MODE.Length - 1])
                        continue;
                    // All three missing fields are reported for one row before it is skipped.
                    if (dr["ArAreaSubAreaTitle"] == System.DBNull.Value ||
                        dr["ArReportGroupTitle"] == System.DBNull.Value ||
                        dr["ArAreaType"] == System.DBNull.Value)
                    {
                        if (dr["ArAreaSubAreaTitle"] == System.DBNull.Value)
                            m_Err.AddError(sheetName + ":Data Row " + curRowNum,
                             sheetName, "", "", "Area title is not specified.");
                        if (dr["ArReportGroupTitle"] == System.DBNull.Value)
                            m_Err.AddError(sheetName + ":Data Row " + curRowNum,
                             sheetName, "", "", "Report group title is not specified.");
                        if (dr["ArAreaType"] == System.DBNull.Value)
                            m_Err.AddError(sheetName + ":Data Row " + curRowNum,
                             sheetName, "", "", "Area type is not specified.");
                        continue;
                    }
                    strTempName = (string)dr["ArAreaSubAreaTitle"];
                    strTempReport = (string)dr["ArReportGroupTitle"];
                    strTempType = (string)dr["ArAreaType"];
                    // Titles and report group titles longer than 24 characters are reported, but
                    // the row still goes on to the CHANGE checks.
                    if (strTempName.Length > 24 || strTempReport.Length > 24)
                    {
                        if (strTempName.Length > 24) m_Err.AddError(strTempName, sheetName, strTempReport, "", "Length of area title must be 24 characters or less.");
                        if (strTempReport.Length > 24) m_Err.AddError(strTempName, sheetName, strTempReport, "", "Length of report group title must be 24 characters or less.");
                    }
                    // CHANGE finds the area by ObjectName, or else by title, and must find it
                    // among the areas loaded by GetExistingAreas.
                    if (string.Compare((string)dr["Action"], ACTION_MODE[1], true) == 0)
                    {
                        string theAreaToChange = null;
                        if (dr["ObjectName"] != System.DBNull.Value) theAreaToChange = (string)dr["ObjectName"];
                        else if (Enumerable.Contains(m_nAreaDispMap.Keys, strTempName))
                            theAreaToChange = m_nAreaDispMap[strTempName];
                        else
                        {
                            m_Err.AddError(strTempName, sheetName, strTempReport, "", "Existing area could not be found to perform \"CHANGE\" action.");
                            continue;
                        }
                        if (!Enumerable.Contains(m_AreaDictionary.Keys, theAreaToChange))
                        {
                            m_Err.AddError(strTempName, sheetName, strTempReport, "", "Existing area could not be found to perform \"CHANGE\" action.");
                            continue;
                        }
                        CAreaObject o = m_AreaDictionary[theAreaToChange];
                        // Title, report group and type must equal the stored values exactly, since
                        // changes to them are rejected rather than applied.
                        if (string.Compare(o.DisplayName, strTempName) != 0)
                            m_Err.AddError(strTempName, sheetName, strTempReport, "", "Area Title cannot be changed using \"CHANGE\" action. Use ACCE UI to change Area Title.");
                        if (string.Compare(o.ReportGroupName, strTempReport) != 0)
                            m_Err.AddError(strTempName, sheetName, strTempReport, "", "Area Report Group cannot be changed using \"CHANGE\" action. Use ACCE UI to change Report Group.");
                        if (string.Compare(o.AreaType, strTempType) != 0)
                            m_Err.AddError(strTempName, sheetName, strTempReport, "", "Area Type cannot be changed using \"CHANGE\" action. Use ACCE UI to change Area Type.");
                    }
                }
            }
            // Examine Component Dataset
            foreach (string sheetName in m_nCompDS.Keys)
            {
                dataSet = m_nCompDS[sheetName];
                int curRowNum = 0;
                foreach (DataRow dr in dataSet.Tables[0].Rows)
                {
                    if (Enumerable.Contains((IEnumerable<object>)HEADERS, dr[0]))
                        continue;
                    curRowNum++;
                    strItemDesc = string.Empty;
                    strUserTag = string.Empty;
                    strParentArea = string.Empty;
                    strName = string.Empty;

                    // Rows with no action or IGNORE still add their tag, so bulks can refer to
                    // components that already exist; a repeated tag is still reported.
                    if (dr["Action"] == System.DBNull.Value ||
                        (string)dr["Action"] == this.ACTION_MODE[ACTION_MODE.Length - 1])
                    {
                        if (dr["CpUserTag"] == System.DBNull.Value) continue;
                        strUserTag = (string)dr["CpUserTag"];
                        if (nUserTagList.Contains(strUserTag))
                        {
                            m_Err.AddError(strItemDesc, sheetName, strParentArea, strUserTag, "Duplicate user tag number found.");
                        }
                        nUserTagList.Add(strUserTag);
                        continue;
                    }
                    // Missing description and missing parent area skip the row, so its tag is
                    // never added to the list.
                    if (dr["CpItemDescription"] == System.DBNull.Value)
                    {
                        m_Err.AddError(sheetName + ":Data Row " + curRowNum,
                            sheetName, "", "", "Item description is not specified");
                        continue;
                    }
                    strItemDesc = (string)dr["CpItemDescription"];

                    if (dr["ParentArea"] == System.DBNull.Value)
                    {
                        m_Err.AddError(strItemDesc,
                            sheetName, "", "", "Parent area is not specified.");
                        continue;
                    }
                    strParentArea = (string)dr["ParentArea"];

                    if (dr["CpUserTag"] == System.DBNull.Value)
                    {
                        m_Err.AddError(strItemDesc,
                        sheetName, strParentArea, "", "User tag number is not specified.");
                    }
                    else
                    {
                        strUserTag = (string)dr["CpUserTag"];
                        strUserTag = strUserTag.Trim();
                        // Tags are trimmed before comparison, so "P-1 " and "P-1" count as
                        // duplicates.
                        if (nUserTagList.Contains(strUserTag))
                        {
                            m_Err.AddError(strItemDesc, sheetName, strParentArea, strUserTag, "Duplicate user tag number found.");
                        }
                        // Example: a tag of 13 characters is reported; the limit is 12 after
                        // trimming.
                        if (strUserTag.Length > 12)
                        {
                            m_Err.AddError(strItemDesc,
                                sheetName, strParentArea, strUserTag, "User tag number is longer than 12 characters.");
                        }
                        // Tags of DELETE rows are left out, so bulk rows for a deleted component
                        // are reported as not associated.
                        if (string.Compare((string)dr["Action"], ACTION_MODE[2]) != 0) nUserTagList.Add(strUserTag);
                    }
                }
            }
            // Installation Bulks
            dataSet = null;
            List<string> nUsertags = new List<string>(); ;
            // Per class, each user tag maps to the identifying keys already seen for its set; it
            // is cleared after every class.
            Dictionary<string, List<string>> dictCheck = new Dictionary<string, List<string>>();
            foreach (BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType nClass in m_nBulkDictionary.Keys)
            {
                string tableName = m_nBulkDictionary[nClass];
                if (!m_nInstBlkDS.ContainsKey(tableName)) continue;

                string strKey = m_nBulkDictionary[nClass];
                // Non-set classes allow one row per tag; this list is reset per class so the same
                // tag may appear on several bulk sheets.
                nUsertags.Clear();
                dataSet = m_nInstBlkDS[strKey];
                dataSet.Tables[0].DefaultView.Sort = "CpUserTag";
                bool bIsBulkSet = (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct ||
                    nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation ||
                    nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem ||
                    nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition);
                foreach (DataRow dr in dataSet.Tables[0].Rows)
                {
                    if (Enumerable.Contains((IEnumerable<object>)HEADERS, dr[0]))
                        continue;
                    bool bIgnoreAction = (dr["Action"] == System.DBNull.Value ||
                         (string)dr["Action"] == ACTION_MODE[ACTION_MODE.Length-1]);
                    bool bNoUserTag = dr["CpUserTag"] == System.DBNull.Value;
                    strUserTag = "";
                    if (!bNoUserTag)
                    {
                        strUserTag = (string)dr["CpUserTag"];
                        strUserTag = strUserTag.Trim();
                    }
                    // Non-set classes: ignored rows are skipped, and other rows need a known tag
                    // of at most 12 characters and must be the only row for that tag.
                    if (!bIsBulkSet)
                    {
                        if (bIgnoreAction) continue;
                        if (bNoUserTag)
                        {
                            m_Err.AddError("", strKey, "", "", "User tag number is not specified.");
                            continue;
                        }
                        else
                        {
                            if (!nUserTagList.Contains(strUserTag))
                                m_Err.AddError("", strKey, "", strUserTag, "User tag number is not associated with any component.");
                            if (strUserTag.Length > 12)
                            {
                                m_Err.AddError("", strKey, "", strUserTag, "User tag number is longer than 12 characters.");
                            }
                        }

                        if (!nUsertags.Contains(strUserTag))
                        {
                            nUsertags.Add(strUserTag);
                        }
                        else
                        {
                            m_Err.AddError("", strKey, "", strUserTag,
                                "Duplicate entries found for " + strUserTag);
                        }
                    }
                    else
                    {
                        // Ignored set rows are still counted toward the per-tag limits and
                        // duplicates, since they stand for entries that remain in the set.
                        if (bIgnoreAction)
                        {
                            if (bNoUserTag) continue;
                            // CheckDuplicateNums returns true when the row is acceptable; false
                            // leads to the class-specific error below.
                            if (CheckDuplicateNums(dr, nClass, strUserTag, ref dictCheck)) continue;


                            if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct)
                            {
                                m_Err.AddError("", strKey, "", strUserTag,
                                    "Duplicate or blank or exceeding duct line number entries found for " + strUserTag);
                            }
                            else if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem)
                            {
                                m_Err.AddError("", strKey, "", strUserTag,
                                    "Duplicate or blank or exceeding pipe line number entries found for " + strUserTag);
                            }
                            else if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation)
                            {
                                m_Err.AddError("", strKey, "", strUserTag,
                                   "Duplicate or blank or exceeding instrument loop number entries found for " + strUserTag);
                            }
                            else if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition)
                            {
                                m_Err.AddError("", strKey, "", strUserTag,
                                   "Exceeding material/manhour addition entries found for " + strUserTag);
                            }

                        }
                        else
                        {


                            // Set rows that act need a tag, and it is validated like non-set rows
                            // before the duplicate and limit check.
                            if (bNoUserTag)
                            {
                                m_Err.AddError("", strKey, "", "", "User tag number is not specified.");
                                continue;
                            }
                            else
                            {
                                if (!nUserTagList.Contains(strUserTag))
                                    m_Err.AddError("", strKey, "", strUserTag, "User tag number is not associated with any component.");
                                if (strUserTag.Length > 12)
                                {
                                    m_Err.AddError("", strKey, "", strUserTag, "User tag number is longer than 12 characters.");
                                }
                            }

                            if (CheckDuplicateNums(dr, nClass, strUserTag, ref dictCheck)) continue;


                            if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct)
                            {
                                m_Err.AddError("", strKey, "", strUserTag,
                                    "Duplicate or blank or exceeding duct line number entries found for " + strUserTag);
                            }
                            else if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem)
                            {
                                m_Err.AddError("", strKey, "", strUserTag,
                                    "Duplicate or blank or exceeding pipe line number entries found for " + strUserTag);
                            }
                            else if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation)
                            {
                                m_Err.AddError("", strKey, "", strUserTag,
                                   "Duplicate or blank or exceeding instrument loop number entries found for " + strUserTag);
                            }
                            else if (nClass == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition)
                            {
                                m_Err.AddError("", strKey, "", strUserTag,
                                   "Exceeding material/manhour addition entries found for " + strUserTag);
                            }
                        }
                    }
                }
                dictCheck.Clear();
            }
            dictCheck.Clear();
            dictCheck = null;

            // Errors or exceptions recorded before the precheck, such as during reading, also make
            // it fail.
            if (m_Err.ErrorCount > 0 || m_Err.ExceptionCount > 0)
                return false;
            else return true;
        }

        /// <summary>
        /// Returns true when the row's identifying key is acceptable for its tag and records it.
        /// Returns false for a blank key, a repeated key (except additions), or a tag already at
        /// its limit: 99 instrument loops, 98 pipe lines, 5 duct lines or 20 additions.
        /// </summary>
        bool CheckDuplicateNums(DataRow dr, BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType icClassId, string strUserTag,
            ref Dictionary<string, List<string>> numDictionary)
        {
            string strKey = string.Empty;
            string checkMax = string.Empty;
            List<string> li = null;
            if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem && dr["CpPipingLineNumber"] != System.DBNull.Value)
            {
                strKey = (string)dr["CpPipingLineNumber"];
            }
            else if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation
                && dr["CpInstrumentLoopNumber"] != System.DBNull.Value)
            {
                strKey = (string)dr["CpInstrumentLoopNumber"];
                if (dr["CpInstrumentVolumetricModel"] != System.DBNull.Value)
                    checkMax = (string)dr["CpInstrumentVolumetricModel"];
            }
            else if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct
                    && dr["CpDuctLineNumber"] != System.DBNull.Value)
            {
                strKey = (string)dr["CpDuctLineNumber"];
            }
            else if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition
                    && dr["CpAdditionItemDescription"] != System.DBNull.Value)
            {
                strKey = (string)dr["CpAdditionItemDescription"];
            }
            // No key for the class, or a class other than the four sets, gives a blank key and
            // fails.
            if (string.Compare(strKey, string.Empty) == 0) return false;
            // An instrument row whose volumetric model is "+" passes without being counted toward
            // the 99-loop limit.
            if (string.Compare(checkMax, "+")==0) return true;
            if (!numDictionary.ContainsKey(strUserTag))
            {
                li = new List<string>();
                numDictionary[strUserTag] = li;
            }
            li = numDictionary[strUserTag];
            // Additions may repeat a description; the other classes need a distinct key per tag.
            if (icClassId != BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition &&
                li.Contains(strKey)) return false;
            if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation && li.Count >= 99) return false;
            if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem && li.Count >= 98) return false;
            if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct && li.Count >= 5) return false;
            if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition && li.Count >= 20) return false;
            li.Add(strKey);
            numDictionary[strUserTag] = li;
            return true;

        }


        /// <summary>
        /// This function gets the component object using the classid, model/area, objectname
        /// </summary>
        /// <param name="icCmp"></param>
        /// <param name="icClassID"></param>
        /// <param name="strModel"></param>
        /// <param name="strParentArea"></param>
        /// <param name="strObjectName"></param>
        /// <returns></returns>
        bool InstantiateObject(ref ICObject icCmp, string strModel,
                string strParentArea, string strObjectName,
                bool bDelete, bool bCreate)
        {
            // Opens or creates a component inside its parent area and keeps m_nAreaCmpMap in step.
            // Returns false when the component cannot be created, opened or is not valid.
            bool bAddHandleRefresh = false;
            List<string> li = null;
            object classClassType = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassProjectArea;
            object classObjectType = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassProjectComponent;
            object classProj = m_Proj;
            object classModel = strModel;
            object classParentArea = strParentArea;
            object classObjectName = strObjectName;
            object nVar = null;

            ICObject icAreaObject = new ICObject();
            // An area present in the map is opened; any other name is created as a new area and
            // committed at once.
            if (m_nAreaCmpMap.ContainsKey(strParentArea))
            {
                classParentArea = strParentArea;
                icAreaObject.Open(ref classParentArea, ref classClassType, ref classProj, ref nVar);
            }
            else
            {
                // When the area had to be created here, the component is always created as well,
                // even for a change, since a new area holds none.
                icAreaObject.Create(ref classParentArea, ref classClassType, ref classProj, ref nVar);
                icAreaObject.Commit();
                bAddHandleRefresh = true;
            }
            object classCont = icAreaObject;

            // strModel is used only on the create path; opening passes null from Change, Delete
            // and the bulk helpers.
            if (bCreate | bAddHandleRefresh)
            {
                if (icCmp.Create(ref classObjectName, ref classObjectType, ref classCont, ref classModel) == 0) return false;
            }
            else
            {
                if (icCmp.Open(ref classObjectName, ref classObjectType, ref classCont, ref classModel) == 0) return false;

            }
            if (!icCmp.IsValid) return false;
            // The delete path removes the component name from its area's list and returns before
            // any name is added.
            if (bDelete)
            {
                m_nAreaCmpMap.TryGetValue(icAreaObject.ObjectName, out li);
                li.Remove(icCmp.ObjectName);
                m_nAreaCmpMap[icAreaObject.ObjectName] = li;
                return true;
            }
            // A newly created area starts its list with just this component.
            if (bAddHandleRefresh)
            {
                li = new List<string>();
                li.Add(icCmp.ObjectName);
                m_nAreaCmpMap[icAreaObject.ObjectName] = li;

            }
            else
            {

                // Existing areas get the component name appended only if it is not listed yet, so
                // repeated changes do not duplicate it.
                m_nAreaCmpMap.TryGetValue(icAreaObject.ObjectName, out li);
                if (!li.Contains(icCmp.ObjectName))
                {
                    li.Add(icCmp.ObjectName);
                    m_nAreaCmpMap[icAreaObject.ObjectName] = li;
                }
            }
            icAreaObject = null;
            return true;
        }
        
        /// <summary>
        ///  Instantiates an installation bulk using the add handle refresh mechanism instead of the create method
        /// </summary>
        /// <param name="icObject"></param>
        /// <param name="icClassId"></param>
        /// <param name="strParentArea"></param>
        /// <param name="strComp"></param>
        /// <param name="strColName"></param>
        /// <param name="objValue"></param>
        /// <returns></returns>
        bool InstantiateBulkObject(ref ICObject icObject, BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType icClassId,
                string strParentArea, string strComp, string strCmpModel, object objValue,
                bool bDeleteEntry, bool bCreate)
        {
            object nVar = null, pvtParameter = null, objImplCont = null;
            object objClassType = icClassId;
            ICObject icObj = new ICObject();

            // The component must already exist; it is opened, never created.
            if (!InstantiateObject(ref icObj, null, strParentArea, strComp, false, false))
                return false;

            objImplCont = icObj;
            pvtParameter = icObj.ObjectName;
            // The bulk object is named after the component and placed inside it, with the
            // requested bulk class as its type.
            if (bCreate)
                icObject.Create(ref pvtParameter, ref objClassType, ref objImplCont, ref nVar);
            else
                icObject.Open(ref pvtParameter, ref objClassType, ref objImplCont, ref nVar);
            icObj = null;

            return icObject.IsValid;

        }

        /// <summary>
        ///  Opens a component and the installation bulk set beneath it, creating the set if needed
        /// </summary>
        /// <param name="icCompObject"></param>
        /// <param name="icInstBulkObject"></param>
        /// <param name="icClassId"></param>
        /// <param name="strParentArea"></param>
        /// <param name="strComp"></param>
        /// <param name="bCreate"></param>
        /// <returns></returns>
        bool InstantiateBulkSetObject(ref ICObject icCompObject, ref ICObject icInstBulkObject,
                BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType icClassId,
                string strParentArea, string strComp, bool bCreate)
        {
            object nVar = null;
            object objClassType = icClassId;

            if (!InstantiateObject(ref icCompObject, null, strParentArea, strComp, false, false))
                return false;

            object objImplCont = icCompObject;
            object pvtParameter = icCompObject.ObjectName;
            if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct ||
                icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation ||
                icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem ||
                icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition)
            {
                // A NEW row first tries to open the set and creates it only when none exists, so
                // several rows add entries to one set.
                if (bCreate)
                {
                    if (icInstBulkObject.Open(ref pvtParameter, ref objClassType, ref objImplCont, ref nVar) == 0)
                        icInstBulkObject.Create(ref pvtParameter, ref objClassType, ref objImplCont, ref nVar);
                }
                else
                    icInstBulkObject.Open(ref pvtParameter, ref objClassType, ref objImplCont, ref nVar);
            }
            return icCompObject.IsValid && icInstBulkObject.IsValid;
        }

        /// <summary>
        /// This function instantiates an entry through the Entry Spec collection
        /// </summary>
        /// <param name="icObject"></param>
        /// <param name="icSet"></param>
        /// <param name="icClassId"></param>
        /// <param name="objValue"></param>
        /// <param name="bCreate"></param>
        void InstantiateEntry(ref ICObject icObject, ref ICObject icSet, BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType icClassId,
                object objValue, bool bCreate)
        {

            object nVar = null, pvtParameter = null, objClassType = null, objImplCont = null;

            string strKey = string.Empty, strColName = string.Empty, strRefUserTag = string.Empty;

            objClassType = null;
            // Here the slot name (such as CpDuctLineNumber) lands in strColName and the label in
            // strRefUserTag, because of the argument order.
            GetEntryClassId(icClassId, ref objClassType, ref strColName, ref strRefUserTag);
            if (bCreate)
            {
                int nKeyIndex = 0;
                // Finds the first free key: with "Item 1" and "Item 2" present, the loop stops at
                // "Item 3".
                do
                {
                    nKeyIndex++;
                    strKey = "Item " + nKeyIndex.ToString();
                } while (icSet.get_IsEntry(strKey) != 0);
                // On exceeding a limit the method returns without replacing icObject, so the
                // caller's fresh object stays invalid and is not written.
                if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem && nKeyIndex > 98)
                {
                    m_Err.AddError(icSet.ObjectName,
                        this.m_nBulkDictionary[icClassId], null, null, "Pipe Line entries exceed 98. Not created");
                    return;
                }

                if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct && nKeyIndex > 5)
                {
                    m_Err.AddError(icSet.ObjectName,
                        this.m_nBulkDictionary[icClassId], null, null, "Duct Line entries exceed 5. Not created");
                    return;
                }
                if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation && nKeyIndex > 99)
                {
                    m_Err.AddError(icSet.ObjectName,
                        this.m_nBulkDictionary[icClassId], null, null, "Instrument Loop entries exceed 99. Not created");
                    return;
                }
                // The entry is added under the free key with the entry class, then fetched from
                // the set and opened.
                icSet.AddEntry(strKey, objClassType);
                pvtParameter = strKey; objImplCont = null;
                object objEntry = icSet.get_Entry(strKey);
                icObject = (ICObject)objEntry;
                icObject.Open(ref pvtParameter, ref objClassType, ref objImplCont, ref nVar);
            }
            else
            {
                object objKey = null, objParentContainer = null;
                double pType = 0.0, pValue = 0.0;
                var obj = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();
                var obj2 = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();
                obj2.Value = objValue;
                // A numeric value matches entries by number; any other value is kept as text to
                // match additions by description.
                if (double.TryParse((string)objValue, out pValue))
                    pValue = double.Parse((string)objValue);
                else
                    strKey = (string)objValue;
                
                ICObjects objEntrySpecsObj = (ICObjects)icSet.Entries;

                // Scans the set's entries and stops at the first whose identifying slot matches;
                // with no match icObject stays as passed in.
                for (int iKey = 1; iKey <= objEntrySpecsObj.Count; iKey++)
                {

                    ICObject iObj = (ICObject)objEntrySpecsObj.Item(iKey);
                    bool bProceed = false;
                    objKey = iObj.Name;
                    iObj.Open(ref objKey, ref objClassType, ref objParentContainer, ref nVar);
                    
                    
                    // Example: row value "3" gives pValue 3; an entry whose CpDuctLineNumber slot
                    // holds "3" parses to 3 and matches.
                    obj.Value = iObj[strColName];
                    if (double.TryParse(obj.Value.ToString(), out pType))
                        pType = double.Parse(obj.Value.ToString());

                    // Additions match their description case-insensitively; the three numbered
                    // classes match by numeric equality.
                    if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition &&
                        string.Compare(strKey, obj.Value.ToString(), true) == 0) bProceed = true;
                    if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation ||
                        icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct ||
                        icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem)
                    {
                        if (pType == pValue) bProceed = true;
                    }


                    if (bProceed)
                    {
                        icObject = iObj;
                        iObj = null;
                        break;
                    }
                    iObj = null;

                }
                objEntrySpecsObj = null;
                obj = null;
                obj2 = null;
            }
        }
        
        /// <summary>
        ///  This function pushes the actual data to the icapi SDK
        /// </summary>
        /// <param name="dr"></param>
        void SetValues(DataRow dr, ref ICObject icObject, bool bChangeArea=false)
        {
            string strTemp = string.Empty;
            double dVal;
            int nPos;
            bool bIsNull;

            foreach (DataColumn dc in dr.Table.Columns)
            {
                BelneLia.Interop.AspenIcarus.ICAPICOM.Slot aSlot = new BelneLia.Interop.AspenIcarus.ICAPICOM.Slot();
                aSlot.Clear();
                // Every column except SlotNames and Action is treated as a slot of the same name.
                if (string.Compare(dc.ColumnName, this.HEADERS[0]) != 0 &&
                    string.Compare(dc.ColumnName, "Action") != 0)
                {
                    strTemp = "";
                    bIsNull = false;
                    if (dr[dc.ColumnName] == System.DBNull.Value)
                    {
                        bIsNull = true;
                    }
                    else
                    {
                        strTemp = (string)dr[dc.ColumnName];
                        
                        if (string.IsNullOrWhiteSpace(strTemp))
                            bIsNull = true;
                    }
                    // A blank or whitespace cell clears the slot: an existing attribute is
                    // deleted, and a missing one is left alone.
                    if (bIsNull)
                    {
                        if (icObject[dc.ColumnName] != null) icObject.DeleteAttribute(dc.ColumnName);

                        aSlot = null;
                        dc.Dispose();
                        continue;
                    }

                    nPos = 0; dVal = 0.0;
                    strTemp = (string)dr[dc.ColumnName];
                    
                    // Numeric slots are normalized: "007" parses as int 7 and is written "7", and
                    // "1.50" parses as double 1.5 and is written "1.5".
                    if (!CConstants.IsTextSlot(dc.ColumnName))
                    {
                        if (Int32.TryParse(strTemp, out nPos))
                            strTemp = Convert.ToString(nPos);
                        else
                            if (Double.TryParse(strTemp, out dVal))
                            strTemp = Convert.ToString(dVal);
                    }
                    aSlot.Value = strTemp;
                    // A "?" for an attribute that already exists deletes it and assigns the slot
                    // directly through the indexer, without unit conversion.
                    if (icObject[dc.ColumnName] != null && string.Compare((string)aSlot.Value, "?", true) == 0)
                    {
                        icObject.DeleteAttribute(dc.ColumnName);

                       icObject[dc.ColumnName] = aSlot;
                        aSlot = null;

                        dc.Dispose();
                        continue;
                    }
                    // With bChangeArea set, the area title, report group title and area type
                    // columns are not written.
                    if (!bChangeArea || (
                      (
                          string.Compare(
                              dc.ColumnName, "ArAreaSubAreaTitle", true) != 0 &&
                          string.Compare(
                              dc.ColumnName, "ArReportGroupTitle", true) != 0 &&
                          string.Compare(
                              dc.ColumnName, "ArAreaType", true) != 0))
                        )
                    {
                        icObject.set_ValueWithConversion(dc.ColumnName, "", aSlot);
                        // After a report group title is written, a known number for that title is
                        // written to ArReportGroupNumber too, keeping areas of one group on one
                        // number.
                        if (string.Compare(
                            dc.ColumnName,
                            "ArReportGroupTitle", true) == 0 && Enumerable.Contains(m_nRpGrpDictionary.Keys, (string)aSlot.Value))
                        {
                            aSlot.Value = m_nRpGrpDictionary[(string)aSlot.Value];
                            icObject.set_ValueWithConversion("ArReportGroupNumber", "", aSlot);
                        }
                    }
                }
                aSlot = null;
                dc.Dispose();
            }

            // A single commit after all columns saves the object's slot changes together.
            icObject.Commit();
        }



        /// <summary>
        /// This function removes the token from a string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="token"></param>
        void RemoveTokens(ref string str, char token)
        {
            // Removes every occurrence, one per recursive call: "Duct bulk items" with ' ' becomes
            // "Ductbulkitems".
            int nPos = str.IndexOf(token);
            if (nPos != -1)
            {
                str = str.Remove(nPos, 1);
                RemoveTokens(ref str, token);
            }
        }

        
        /// <summary>
        /// This function gets the class type and the variable name 
        /// which that class type stores the identifer in a component 
        /// object
        /// </summary>
        /// <param name="icClassId"></param>
        /// <param name="objClass"></param>
        /// <param name="strSlotName"></param>
        /// <param name="strColName"></param>
        void GetEntryClassId(BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType icClassId, ref object objClass, ref string strSlotName,
                                ref string strColName)
        {
            // Each of the four set classes maps to its entry class, the slot that identifies an
            // entry, and a label.
            if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct)
            {
                objClass = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkDuct;
                strSlotName = "CpDuctLineNumber";
                strColName = "Duct line number";
            }
            else
                if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation)
            {
                objClass = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkInstrumentation;
                strSlotName = "CpInstrumentLoopNumber";
                strColName = "Instrument loop number";
            }
            else
                    if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem)
            {
                objClass = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkPipeItem;
                strSlotName = "CpPipingLineNumber";
                strColName = "Piping line number";
            }
            else if (icClassId == BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition)
            {
                objClass = BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkAddition;
                strSlotName = "CpAdditionItemDescription";
                strColName = "Addition item description";
            }
            else
            {
                // Other classes map to themselves and leave both strings unchanged.
                objClass = icClassId;

            }

        }

        
        /// <summary>
        ///  This function gets the list of install bulks 
        /// </summary>
        void GetInstallBulkList()
        {
            // Eleven classes, each paired with the exact worksheet name that holds its rows; four
            // of them are set classes imported as entries.
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkAdjustment] = "Material and Manhour Adj";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetAddition] = "Material and Manhour additions";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkPipeGeneral] = "Pipe bulk general specs";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetPipeItem] = "Pipe bulk item details";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetDuct] = "Duct bulk items";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkCivil] = "Civil bulk items";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSteel] = "Steel bulk items";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkElectrical] = "Electrical bulk items";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkSetInstrumentation] = "Instrumentation bulk items";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkInsulation] = "Insulation bulk items";
            m_nBulkDictionary[BelneLia.Interop.AspenIcarus.ICAPICOM.icObjectClassType.icClassInstallBulkPaint] = "Paint bulk items";

        }
        
        /// <summary>
        /// Check's if the file is valid
        /// </summary>
        /// <returns></returns>
        int CheckSourceTargetProject()
        {
            XlsFile xlsImporter = m_xlFile;
                int nSheetIndex;
                try
                {
                    // GetSheetIndex throws when AREAS is absent, and that is reported as -1.
                    nSheetIndex = xlsImporter.GetSheetIndex("AREAS", true);
                }
                catch
                {
                    return -1;
                }
                xlsImporter.ActiveSheet = nSheetIndex;
            // Cells A2 and A3 of AREAS hold the source project and scenario, each as a label
            // followed by a colon and the name.
            TRichString strProject = xlsImporter.GetStringFromCell(2, 1);
            TRichString strScenario = xlsImporter.GetStringFromCell(3, 1);
            string strTempProject = strProject.Value;
            string strTempScenario = strScenario.Value;
            strTempProject = strTempProject.Trim();
            strTempScenario = strTempScenario.Trim();
            string strTemp;
            // Keeps the text after the first colon: " Project: Alpha " becomes "Alpha". With no
            // colon IndexOf gives -1, so Substring(0) keeps the whole text.
            int nPos = strTempProject.IndexOf(':');
            strTemp = strTempProject.Substring(nPos+1);
            string strTemp2;
            nPos = strTempScenario.IndexOf(':');
            strTemp2 = strTempScenario.Substring(nPos+1);
            strTemp = strTemp.Trim();
            strTemp2 = strTemp2.Trim();
            // Both names must match exactly, case included, for a 0 result.
            bool match = string.Compare(strTemp, m_strProject) == 0 && string.Compare(strTemp2, m_strScenario) == 0;
            int result = 0;
            if (!match)
                result = 1;
            return result;
        }
        
		/// <summary>
		///  This function loads the excel file into dictionary data 
		///  structures that can be retrieved later
		/// </summary>
		/// <param name="strFile"></param>
		/// <param name="m_nAreaDSDictionary"></param>
		/// <param name="m_dsDictionary"></param>
		/// <param name="m_InstBlkdsDictionary"></param>
        void CreateDatasetDictionary(string strFile,
            ref Dictionary<string, DataSet> m_nAreaDSDictionary,
            ref Dictionary<string, DataSet> m_dsDictionary,
            ref Dictionary<string, DataSet> m_InstBlkdsDictionary,
            ref int nProgress, int nProgBarLeft)
        {

            
            XlsFile xlsImporter = m_xlFile;
            
            try
            {
                
                string strRngName = string.Empty;
                string strTableName = string.Empty;
                // The bulk class map must be filled before sheets are routed below.
                GetInstallBulkList();
                int ItemsProcessed = 0;
                int nSheetCount = xlsImporter.SheetCount;
                int nProgBarInit = nProgress;

                for (int n = 1; n <= nSheetCount; n++)
                {
                    strRngName = string.Empty;
                    xlsImporter.ActiveSheet = n;
                    strTableName = xlsImporter.SheetName;
                    // The two yard piping sheets are skipped with a warning and never reach the
                    // component pass.
                    if (strTableName == "BPIPYARD PIPE" || strTableName == "BCIVYARD PIPE")
                    {
                        m_Err.AddWarning("", strTableName, "", "", "The yard piping component is deprecated. No data will be imported.");
                        continue;
                    }
                    ItemsProcessed++;
                    // Example: 10 sheets and 15 points from 5: the third sheet read shows 5 +
                    // 3*15/10 = 9.
                    nProgress = nProgBarInit + (ItemsProcessed * nProgBarLeft / nSheetCount);
                    m_MainForm.ShowProgress(nProgress, "Reading sheet " + strTableName);
                    
                    // The range name is built from the sheet name without spaces: "Pipe bulk item
                    // details" looks for "WHOLETABLE?Pipebulkitemdetails".
                    RemoveTokens(ref strTableName, ' ');
                    TXlsNamedRange rgName = null; ;
                    strRngName = "WHOLETABLE" + "?" + strTableName;
                    try
                    {
                         rgName = xlsImporter.GetNamedRange(strRngName, n);
                    }catch{
                        // Sheets without that sheet-local named range are not data sheets and are
                        // skipped.
                        continue;
                    }
                    if (rgName != null)
                    {
                        DataSet dataSet = new DataSet();
                        DataTable dataTable = dataSet.Tables.Add(xlsImporter.SheetName);
                       
                             dataTable.BeginLoadData();
                        int nRows = rgName.RowCount;
                        int nCols = rgName.ColCount;
                        // The range's top row supplies the column names, all typed as string;
                        // every later row becomes one DataRow.
                        for (int i = rgName.Top; i <= rgName.Bottom; i++)
                        {
                            DataRow dataRow = dataTable.NewRow();
                            for (int j = rgName.Left; j <= rgName.Right; j++)
                            {

                                // Column position j - Left maps spreadsheet column to table
                                // column: the range's first column is table column 0.
                                if (i == rgName.Top)
                                {
                                    TRichString temp = xlsImporter.GetStringFromCell(i, j);
                                    dataTable.Columns.Add(temp.Value, typeof(string));

                                }
                                else
                                {
                                    int format=0;
                                    object oSrc = xlsImporter.GetCellValue(i, j, ref format);
                                    // Empty cells become DBNull, which every later step treats as
                                    // a missing value.
                                    if (oSrc == null)
                                        dataRow[j - rgName.Left] = System.DBNull.Value;
                                    else
                                    {
                                        {
                                            // Numbers are stored as their ToString text so that
                                            // all cells are strings, as the string-typed columns
                                            // require.
                                            switch (Type.GetTypeCode(oSrc.GetType()))
                                            {

                                                case TypeCode.Double:
                                                    {

                                                        
                                                        double temp = (double)oSrc;

                                                        dataRow[j - rgName.Left] = temp.ToString();

                                                        break;
                                                    }

                                                default:
                                                    dataRow[j - rgName.Left] = oSrc.ToString();
                                                    break;

                                            }
                                        }
                                    }
                                }
                            }
                            // The header row only creates columns and is not added as data.
                            if (i != rgName.Top)
                                dataTable.Rows.Add(dataRow);
                        }
                       
                        dataTable.EndLoadData();
                       
                        
                        // AREAS (any case) goes to the area dictionary, a sheet named in the bulk
                        // class map goes to the bulk dictionary, and every other sheet is treated
                        // as a component model.
                        if (string.Compare(xlsImporter.SheetName, "AREAS", true) == 0)
                            m_nAreaDSDictionary[xlsImporter.SheetName] = dataSet;
                        else
                            if (Enumerable.Contains(m_nBulkDictionary.Values, xlsImporter.SheetName))
                            m_InstBlkdsDictionary[xlsImporter.SheetName] = dataSet;
                        else
                            m_dsDictionary[xlsImporter.SheetName] = dataSet;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Err.AddException(ex.Source, ex.Message);
            }
        }

        /// <summary>
        /// This function initializes the Flexcel object
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        bool Flexcel_Initialize(string strFile)
        {
            //Open Excel File
            try
            {
                // The true argument lets FlexCel overwrite existing files, which the final save to
                // the source path needs.
                m_xlFile = new XlsFile(true);
                m_xlFile.Open(strFile);
                // Selecting CONTENTS at open makes a workbook without that sheet fail here, before
                // the project session is opened.
                m_xlFile.ActiveSheetByName = "CONTENTS";
            }
            catch (Exception Ex)
            {
                m_Err.AddException(Ex.Source, Ex.Message);
                return false;
            }
            return true;
        }
        #endregion METHODS

    }
}
