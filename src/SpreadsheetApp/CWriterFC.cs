/*
 * Builds an Excel workbook with FlexCel from a project opened through the project COM API. The
 * workbook has one worksheet per component model, an AREAS sheet and, in installation mode, one
 * sheet per installation bulk class. Write creates the workbook and opens the project, then
 * CreateModelWorksheets gathers attribute sets and objects into dictionaries and calls
 * WriteWorksheet for each sheet, which runs WriteDefaultHeaders, WriteHeaderSlots and
 * WriteSlotValueToWks in that order. Drop-down lists live as named ranges on the hidden ScrollData
 * sheet, and the validations on every model sheet refer to them. Errors, warnings and exceptions
 * collect in m_Err rather than being thrown, and Exit must be called afterwards to close the
 * project and save the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;


using BelneLia.Interop.AspenIcarus.ICAPICOM;
using icSystem = BelneLia.Interop.AspenIcarus.ICAPICOM.System;
using Point = System.Drawing.Point;
using Application = Microsoft.Office.Interop.Excel.Application;
using Range = Microsoft.Office.Interop.Excel.Range;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

using FlexCel.Core;
using FlexCel.XlsAdapter;

namespace SpreadsheetApp
{
    /// <summary>
    /// This class is used as a WRITER for Excel Interface.
    /// </summary>
    internal partial class CWriterFC
    {
        /// <summary>
        /// When true, GetModelProjectObjects collects no components, plot plan results are never
        /// loaded and scroll defaults are not pre-filled into rows, so component sheets hold
        /// headers and empty placeholder rows only.
        /// </summary>
        private bool m_bNewOption;          // New spreadsheet.  Added plot plan attributes to 'AREAS' worksheet.  Pipe bulk item worksheet excluded.
        /// <summary>
        /// Set by Write before Flexcel_Initialize runs, because CreateActionListName reads it to
        /// decide whether the instrument lookup lists are built on ScrollData; it also makes
        /// CreateModelWorksheets fill m_nBulkDictionary.
        /// </summary>
        private bool m_bInstallation;       //Installation bulk items only writer tool
        private string m_strProject;
        private string m_strScenario;

        private string m_strFilePath;
        private string m_strProductVer;

        /// <summary>
        /// Currency codes written to ScrollData as the SCROLL_CURRENCY list; it must be assigned
        /// before Flexcel_Initialize, which builds that list.
        /// </summary>
        private List<string> m_CurrencyList;
        /// <summary>
        /// True when at least one custom spec was supplied; decides whether SCROLL_CUSTOMSPEC is
        /// created and whether CpCustomPipeSpec columns get a drop-down.
        /// </summary>
        private bool bCustomSpecs = false;
        private List<string> m_CustomSpecsList;

        /// <summary>
        /// Model key to model description. The caller supplies it when whole models are exported;
        /// in selected-area mode it starts empty and GetModelProjectObjects adds each model found
        /// in the chosen areas.
        /// </summary>
        private Dictionary<string, string> m_nModelList;
        /// <summary>
        /// Area names chosen by the caller; only the keys are checked, and only in selected-area
        /// mode.
        /// </summary>
        private Dictionary<string, string> m_nAreaList;
        private bool m_bImportSelectedAreas;
        private bool m_bExportPlotPlanResults;
        private bool m_bEvaluateProject;

        /// <summary>
        /// Installation bulk class to worksheet name. It stays empty outside installation mode,
        /// which makes GetAsscInstallationBulks and the bulk part of GetModelAttributes do nothing.
        /// </summary>
        private Dictionary<icObjectClassType, string> m_nBulkDictionary;

        /// <summary>
        /// FlexCel format indexes returned by AddFormat in CreateStyles; they are valid only for
        /// the m_xlFile they were added to.
        /// </summary>
        private int m_NoteStyle;
        private int m_NoteStyleBold;
        private int m_InstructStyle;
        private int m_HyperLink;
        private int m_HeaderStyle1;
        private int m_HeaderStyle2;
        private int m_ReqStyle;
        private int m_ReqStyle1;
        private int m_GreenStyle;
        private int m_YellowStyle;
        private int m_BlueStyle;
        private int m_HiddenStyle;

        /// <summary>
        /// Cell where the pivot table goes. It is set only when the 'Instrumentation bulk items'
        /// sheet is written, and Exit builds the pivot table only when both values are positive.
        /// </summary>
        private int m_nPivotRow;
        private int m_nPivotCol;
        /// <summary>
        /// Plot plan values from the cache file, keyed by component reference number and then slot
        /// name; the area dictionary below is keyed by the area number taken from an 'AR' component
        /// name.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> m_PlotPlanResults;
        private Dictionary<int, Dictionary<string, string>> m_PlotPlanAreaResults;
        /// <summary>
        /// Number of component CpEqpFootPrintX lines read; zero makes CreateModelWorksheets warn
        /// that no plot plan results were found.
        /// </summary>
        private int m_nPlotPlanResults;

        /// <summary>
        /// Collects errors, warnings and exceptions; Exit and CreateModelWorksheets read its counts
        /// to decide whether to save and which status to show.
        /// </summary>
        public CError m_Err                     = null;

        /// <summary>
        /// Written to ScrollData column 1 as ACTION_SCROLL; the last entry, IGNORE, is the default
        /// placed in every action cell of a new sheet.
        /// </summary>
        public String[] ACTION_MODE             = new string[] {"NEW", "CHANGE", "DELETE", "IGNORE"};
        public String[] AREA_ACTION_MODE        = new string[] { "NEW", "CHANGE", "IGNORE" };
        /// <summary>
        /// Labels for header rows 5 to 10, in the order WriteHeaderSlots writes them for each
        /// attribute: slot name, display name, minimum, maximum, default and units.
        /// </summary>
        public string[] HEADERS                 = new string[] { "SlotNames", "Name", "Min", "Max", "Default", "Units"};
        /// <summary>
        /// Attribute names that get a column on the AREAS sheet; WriteHeaderSlots skips every other
        /// area attribute.
        /// </summary>
        public String[] AREA_SLOTS              = new String[] { "ArAreaType", "ArAreaLength", "ArAreaWidth", "ArAreaHeight", "ArAreaLocationX", "ArAreaLocationY", "ArAreaLocationZ", "ArSuppressDefaultVolModBulks" };
        /// <summary>
        /// Fixed drop-down entries that CreateScrollName uses for ArAreaType instead of the
        /// attribute's own scroll options.
        /// </summary>
        public String[] AREA_TYPES              = new String[] { "GRADE", "PAD", "FLOOR", "OPEN", "EXOPEN", "MODULE" };
        /// <summary>
        /// Entries of the suppress-bulks drop-down, written by CreateScrollForSuppressDefaultSlot
        /// as a two-row list; the first entry is empty.
        /// </summary>
        private String[] AREA_SUPPRESS_BULKS_OPTIONS = new String[] { "", "N" };
        private String AREA_SUPPRESS_BULKS_NOTE = "Default: Inherit project level specification." +
            "Not applicable when 'M' option is specified at project level. " +
            "Use 'N' option to suppress equipment volumetric model bulks and most of the system developed area bulks." +
            "Multiple contractors and consets are allowed and standard Kbase estimates and reports will be generated for 'N' option." +
            "See documentation for details.";
        /// <summary>
        /// Slots that WriteSlotValueToWks may fill from the plot plan results when the object's own
        /// value is blank or invalid; LoadPlotPlanResults keeps only these slot names.
        /// </summary>
        private String[] PLOT_PLAN_SLOTS = new String[] { "ArAreaLocationX", "ArAreaLocationY", "ArAreaLocationZ",
                                                        "ArAreaLength", "ArAreaWidth", "ArAreaHeight",
                                                        "CpBuildingCoordinateX", "CpBuildingCoordinateY", "CpBuildingCoordinateZ",
                                                        "CpEqpCoordinateX", "CpEqpCoordinateY", "CpEqpCoordinateZ",
                                                        "CpEqpFootPrintX", "CpEqpFootPrintY", "CpEqpFootPrintZ",
                                                        "CpEqpSafetyDimensionX", "CpEqpSafetyDimensionY", "CpEqpSafetyDimensionZ",
                                                        "CpStructureCoordinateX", "CpStructureCoordinateY", "CpStructureCoordinateZ",
                                                        "CpEqpSymbolShape", "CpStructureSymbolShape", "CpBuildingSymbolShape", "CpEqpLocationLevelZ" };
        private MainForm m_MainForm;

        /// <summary>
        /// Excel interop objects held as object. m_App is set by IsExcelPresent and m_Wbk by
        /// xl_Initialize, and xl_Exit casts both back and clears them.
        /// </summary>
        private object m_App;
        private object m_DefWSh;
        private object m_Wbk;

        /// <summary>
        /// The FlexCel workbook being built; it is created in Flexcel_Initialize and saved and
        /// released in Exit.
        /// </summary>
        private XlsFile m_xlFile;
        /// <summary>
        /// COM system and project handles; ic_Initialize opens them and Exit closes them before the
        /// workbook is saved.
        /// </summary>
        private icSystem m_Sys;
        private Project m_Proj;
        /// <summary>
        /// Counter for generated scroll names; it stays -1 until GenerateScrollName first needs a
        /// name for an attribute without a scroll number.
        /// </summary>
        private int nUserNumber;

        /// <summary>
        /// Only stores the arguments; no workbook or project is opened until Write is called.
        /// </summary>
        public CWriterFC(string strProject, String strScenario, string strFilePath, MainForm mainForm)
        {
            // Defaults: the new-spreadsheet option is on and installation is off until Option or
            // Write changes them, plot plan export is off, and scroll numbering has not started.
            m_bNewOption = true;
            m_bInstallation = false;
            m_strProject = strProject;
            m_strScenario = strScenario;
            m_Err = new CError();
            m_MainForm = mainForm;
            m_bImportSelectedAreas = false;
            m_strFilePath = strFilePath;
            nUserNumber = -1;
            m_nPivotRow = 0;
            m_nPivotCol = 0;
            m_bExportPlotPlanResults = false;
            m_nPlotPlanResults = 0;
        }

        /// <summary>
        /// Must be set before Write; it changes what GetModelProjectObjects collects and whether
        /// plot plan results and scroll defaults are used.
        /// </summary>
        public bool Option
        {
            get
            {
                return m_bNewOption;
            }
            set
            {
                m_bNewOption = value;
            }
        }

        /// <summary>
        /// Has an effect only when Option is false; CreateModelWorksheets and WriteSlotValueToWks
        /// read it.
        /// </summary>
        public bool ExportPlotPlanResults
        {
            get
            {
                return m_bExportPlotPlanResults;
            }
            set
            {
                m_bExportPlotPlanResults = value;
            }
        }

        /// <summary>
        /// When set together with plot plan export, the project is evaluated before the results
        /// file is read.
        /// </summary>
        public bool EvaluateProject
        {
            get
            {
                return m_bEvaluateProject;
            }
            set
            {
                m_bEvaluateProject = value;
            }
        }

        /// <summary>
        /// Must be called after Write, even when Write failed, because it releases the project and
        /// system handles. The workbook is saved to strFile only when m_Err holds no errors and no
        /// exceptions, so warnings alone still allow saving.
        /// </summary>
        public void Exit(String strFile)
        {
            // Clearing the dictionaries drops the references to the COM objects and attribute sets
            // gathered during Write.
            if (m_nModelList != null)
            {
                m_nModelList.Clear();
                m_nModelList = null;
            }
            if (m_nAreaList != null)
            {
                m_nAreaList.Clear();
                m_nAreaList = null;
            }
            if (m_nBulkDictionary != null)
            {
                m_nBulkDictionary.Clear();
                m_nBulkDictionary = null;
            }

            // The project is closed before the system that opened it is terminated.
            if (m_Proj != null)
            {
                m_Proj.Close();
                m_Proj = null;
            }
            if (m_Sys != null)
            {
                m_Sys.Terminate();
                m_Sys = null;
            }

            try
            {
                if (m_Err.ErrorCount <= 0 && m_Err.ExceptionCount <= 0)
                {
                    // Formulas were parsed in R1C1 style so that validation formulas with RC[n]
                    // references work; the workbook is switched back to A1 before it is written.
                    m_xlFile.FormulaReferenceStyle = TReferenceStyle.A1;
                    m_xlFile.OptionsR1C1 = false;
                    m_xlFile.Save(strFile);
                    m_xlFile = null;
                    // The pivot anchor is set only while the instrumentation bulk sheet is
                    // written. The pivot step runs on the file already saved, and xl_Exit then
                    // saves and closes whatever workbook m_Wbk holds.
                    if (m_nPivotRow > 0 && m_nPivotCol > 0)
                    {
                        m_MainForm.ShowProgress(98, "Writing pivot table");
                        CreatePivotTable(strFile);
                        xl_Exit(strFile);
                    }
                }
                m_MainForm.ShowProgress(100, "Done");
            }
            catch (Exception eX)
            {
                // Also hands the Excel interop objects to xl_Exit; the exception is recorded
                // rather than rethrown, and progress still ends at 100.
                xl_Exit(strFile);
                m_Err.AddException(eX.Source, eX.Message);
                m_MainForm.ShowProgress(100, "Done");
            }
        }
        /// <summary>
        /// Entry point. strList holds area names in selected-area mode and model names with
        /// descriptions otherwise. Returns true only when the sheets were written and m_Err ends
        /// with no errors, exceptions or warnings. A false result does not by itself mean the file
        /// will not be saved; Exit decides that.
        /// </summary>
        public bool Write(Dictionary<string, string> strList,
                            String strProductVer,
                            List<string> CurrencyList,
                            List<string> CustomSpecsList,
                            Boolean bImportSelectedAreas,
                            Boolean bInstallation)
        {
            // Progress stays between 0 and 100, and each failure path sets it to 100 with an
            // 'Error' status.
            int nProgress = 0;
            m_MainForm.ShowProgress(nProgress, "Ready");
            bool bRet = false;
            try
            {
                // These fields must be set before Flexcel_Initialize, because CreateActionListName
                // reads the currency list, the custom spec flag and the installation flag while it
                // builds ScrollData.
                m_bInstallation = bInstallation;
                m_CurrencyList = new List<string>();
                m_CurrencyList = CurrencyList;
                m_CustomSpecsList = new List<string>();
                m_CustomSpecsList = CustomSpecsList;
                if (m_CustomSpecsList.Count > 0)
                    bCustomSpecs = true;

                nProgress = 3;
                m_MainForm.ShowProgress(nProgress, "Initializing EE-API");
                // Short-circuit: the project is opened only if the workbook was created. A failure
                // in either step stops here, with the reason already recorded in m_Err.
                if (!Flexcel_Initialize() || !ic_Initialize())
                {
                    nProgress = 100;
                    m_MainForm.ShowProgress(nProgress, "Error");
                    return false;
                }

                // Created empty here; GetInstallBulkList fills it only in installation mode.
                m_nBulkDictionary = new Dictionary<icObjectClassType, string>();
                m_bImportSelectedAreas = bImportSelectedAreas;

				m_nModelList = new Dictionary<string, string>();
				m_nAreaList = new Dictionary<string, string>();

                // Only one of the two lists is taken from strList and the other stays empty. In
                // selected-area mode GetModelProjectObjects later fills m_nModelList from the
                // components it finds.
                if (m_bImportSelectedAreas)
                {
                    m_nAreaList = strList;
                }
                else
                {
                    m_nModelList = strList;
                }

                // Shown in the title line of every sheet.
                m_strProductVer = strProductVer;
               
                bRet = CreateModelWorksheets(ref nProgress);

                return bRet;
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
                nProgress = 100;
                m_MainForm.ShowProgress(nProgress, "Error");
                return false;
            }
        }

        /// <summary>
        /// Collects attribute sets and objects for each sheet, can evaluate the project and load
        /// plot plan results, then writes one worksheet per attribute set and finally the CONTENTS
        /// sheet. Sheets follow the attribute dictionary, so a model whose dummy component could
        /// not be created gets no sheet even if it has objects.
        /// </summary>
        private bool CreateModelWorksheets(ref int nProgress)
        {
            bool bRet = false;

            try
            {
                // Sheet name to attribute set, sheet name to objects, and component object name to
                // area name; the Get methods below fill them and they are released at the end.
                Dictionary<string, As> m_nAttrDictionary = new Dictionary<string, As>();
                Dictionary<string, ICObjects> m_nModelDictionary = new Dictionary<string, ICObjects>();
                Dictionary<string, string> m_nAreaCmpMap = new Dictionary<string, string>();

                // Must run before GetModelAttributes and GetModelProjectObjects, which both
                // iterate m_nBulkDictionary.
                if (m_bInstallation)
                    GetInstallBulkList();

                if (m_bNewOption)
                {
                    nProgress = 5;
                    m_MainForm.ShowProgress(nProgress, "Getting model attributes");
                    // In this mode the model list comes from the caller, and only AREAS receives
                    // objects because components are not collected.
                    GetModelProjectObjects(ref m_nModelDictionary, ref m_nAreaCmpMap);
                    GetModelAttributes(ref m_nAttrDictionary);
                }
                else
                {
                    // In selected-area mode m_nModelList stays empty until GetModelProjectObjects
                    // adds the models found in the chosen areas, so that call must come before
                    // GetModelAttributes. With a model list supplied by the caller, the order does
                    // not matter.
                    if (m_bImportSelectedAreas)
                    {
                        nProgress = 5;
                        m_MainForm.ShowProgress(nProgress, "Getting project data");
                        GetModelProjectObjects(ref m_nModelDictionary, ref m_nAreaCmpMap);

                        nProgress = 10;
                        m_MainForm.ShowProgress(nProgress, "Getting model attributes");
                        GetModelAttributes(ref m_nAttrDictionary);
                    }
                    else
                    {
                        nProgress = 5;
                        m_MainForm.ShowProgress(nProgress, "Getting model attributes");
                        GetModelAttributes(ref m_nAttrDictionary);

                        nProgress = 10;
                        m_MainForm.ShowProgress(nProgress, "Getting project data");
                        GetModelProjectObjects(ref m_nModelDictionary, ref m_nAreaCmpMap);
                    }
                    // Stops before writing when data collection produced errors, for example a
                    // duplicate or missing user tag on a component that has installation bulks.
                    if (m_Err.ErrorCount > 0 || m_Err.ExceptionCount > 0)
                    {
                        nProgress = 100;
                        m_MainForm.ShowProgress(nProgress, "Error");
                        return false;
                    }
                }

                // Plot plan results are used only when exporting existing data. An optional
                // evaluation first regenerates them, and any fatal evaluation error stops the
                // export.
                if (!m_bNewOption && m_bExportPlotPlanResults)
                {
                    nProgress = 15;
                    if (m_bEvaluateProject)
                    {
                        // Evaluate writes to the named file and returns error details through out
                        // parameters; only the count is checked.
                        object oErrorCount = null;
                        object oErrorsByMessage = null;
                        object oErrorsByType = null;
                        string strEvalFile = "APIEval.ccp";
                        m_MainForm.ShowProgress(nProgress, "Evaluating project");
                        // A return value of 0 counts as a failed evaluation. A nonzero return with
                        // a positive error count also counts as a failure.
                        if (m_Proj.Evaluate(strEvalFile, out oErrorCount, out oErrorsByMessage, out oErrorsByType) == 0)
                        {
                            m_Err.AddError("Project", "", "", "", "There were fatal errors during evaluation.");
                            return false;
                        }

                        if (oErrorCount != null && (int)oErrorCount > 0 )
                        {
                            m_Err.AddError("Project", "", "", "", "There were fatal errors during evaluation.");
                            nProgress = 100;
                            m_MainForm.ShowProgress(nProgress, "Error");
                            return false;
                        }
                    }
                    m_MainForm.ShowProgress(nProgress, "Loading plot plan results");
                    LoadPlotPlanResults();
                    // A zero count means no component footprint was read from the cache file, so
                    // the user is told to evaluate first; the export continues without the
                    // results.
                    if (m_nPlotPlanResults == 0)
                        m_Err.AddWarning("Project", "", "", "", "Plot plan results were not found. Evaluate project before exporting the spreadsheet to export plot plan results.");
                }

                int i = 0;
                int iCount = m_nAttrDictionary.Count;
                int ib = nProgress;
                
                foreach (String strModel in m_nAttrDictionary.Keys)
                {
                    i++;
                    // Progress for sheet i of iCount rises linearly from the starting value to 90.
                    // With ib 15 and four sheets, the first sheet shows 15 + 75/4 = 33 (integer
                    // division) and the last shows 90.
                    nProgress = ib + ((i * (90 - ib)) / iCount);
                    m_MainForm.ShowProgress(nProgress, "Writing sheet: " + strModel);
                    // Placeholder row count for a sheet with no objects, so the formatted and
                    // validated area still has a few empty rows to fill in.
                    int nObjects = 3;
                    ICObjects icObjects = null;
                    // Every attribute set gets a sheet; a sheet without objects keeps icObjects
                    // null and WriteSlotValueToWks writes no rows for it.
                    As icAttrs = m_nAttrDictionary[strModel];
                    if (m_nModelDictionary.ContainsKey(strModel))
                    {
                        icObjects = m_nModelDictionary[strModel];
                        nObjects = icObjects.Count;
                        // Entry-set bulk sheets hold one row per entry rather than per parent
                        // object, so the row count is the sum of Entries.Count over all parents;
                        // two parents with 3 and 4 entries give 7 rows.
                        if(m_nBulkDictionary.Values.Contains(strModel))
                        {
                            if (IsNBEntrySet(strModel))
                            {
                                int blkModelObjectCnt = 0;
                                
                                for (int x = 1; x <= nObjects; x++)
                                { 
                                    // Entry counts need each parent's Entries collection; the
                                    // references are dropped right after counting.
                                    ICObject icBlkObject = ((ICObject)icObjects.Item(x));
                                    ICObjects icBlkEntryObjects = ((ICObjects)icBlkObject.Entries);
                                    blkModelObjectCnt +=  icBlkEntryObjects.Count;
                                    icBlkObject = null;
                                    icBlkEntryObjects = null;
                                }
                                nObjects = blkModelObjectCnt;
                            }
                        }
                    }

                    // bRet keeps only the last sheet's result; failures on other sheets show up
                    // through m_Err instead.
                    bRet = WriteWorksheet(strModel, ref icAttrs, ref icObjects, m_nAreaCmpMap, nObjects, nProgress);
                    icAttrs = null;
                    icObjects = null;
                }

                // All plot plan lookups are done once every sheet is written, so the cached
                // results are dropped here.
                if (!m_bNewOption && m_bExportPlotPlanResults)
                {
                    m_PlotPlanResults.Clear();
                    m_PlotPlanAreaResults.Clear();
                }

                // CONTENTS is built last so that it can list every sheet that now exists.
                CreateIndexSheet();
                m_nModelDictionary.Clear();
                m_nModelDictionary = null;
                m_nAttrDictionary.Clear();
                m_nAttrDictionary = null;
                m_nAreaCmpMap.Clear();
                m_nAreaCmpMap = null;
                if (m_Err.ErrorCount > 0 || m_Err.ExceptionCount > 0)
                {
                    nProgress = 100;
                    m_MainForm.ShowProgress(nProgress, "Error");
                    bRet = false;
                }
                // Warnings also make the result false and set the status to 'Warnings', but Exit
                // still saves because it checks only errors and exceptions.
                if (m_Err.WarningCount > 0)
                {
                    nProgress = 100;
                    m_MainForm.ShowProgress(nProgress, "Warnings");
                    bRet = false;
                }
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
                nProgress = 100;
                m_MainForm.ShowProgress(nProgress, "Error");
                return false;
            }
            return bRet;
        }

        /// <summary>
        /// Fills the data rows of the active sheet, one row per object or, for entry-set bulk
        /// classes, one row per entry through WriteBlkEntries. Columns are found by reading slot
        /// names along header row rg.Top from column 3 until the 'LAST COLUMN' marker, so it must
        /// run after WriteHeaderSlots has written those names.
        /// </summary>
        private void WriteSlotValueToWks(TXlsCellRange rg, String strModel, ref As icAttrs, ref ICObjects icObjects, Dictionary<string, string> m_nAreaCmpMap, int nObjects, int nProgress)
        {
            object objProject = m_Proj;
            object objModel = null; 
            object objCmpClass = null, objObjectName = null, objClassId = null, ParentObject = null;

            // Offset from rg.Top to the current data row; with rg.Top at 5 the first object lands
            // on row 11. WriteBlkEntries receives it by reference, so entry rows and object rows
            // follow one another.
            int nStartCellRow = 6;
            // Running entry count that WriteBlkEntries shows in its progress text.
            int nOffsetRows = 0;
            if (icObjects == null)
                return;

            int StartSheet = m_xlFile.ActiveSheet;

            int nRow = rg.Top;
            // Column 2 holds the action and is not read back, so reading starts at column 3.
            int nCol = rg.Left + 2;

            try
            {
                String strRefModel = strModel;
                // Spaces are removed to give the form passed to WriteBlkEntries; 'Duct bulk items'
                // becomes 'Ductbulkitems'.
                RemoveTokens(ref strRefModel, ' ');
                int nObjectCount = icObjects.Count;
                bool bIsAreasModel = string.Compare(strModel, "AREAS") == 0;
                // True for installation bulk sheets, whose names are the values of
                // m_nBulkDictionary.
                bool bIsInstallation = m_nBulkDictionary.Values.Contains(strModel);

                // Slots reused for every object and cleared at the start of each iteration, so no
                // value carries over from one object to the next.
                Slot icRefTagSlot = new Slot();
                Slot icUserTagSlot = new Slot();
                Slot icRptGroupSlot = new Slot();

				// Items are read with indexes 1 to Count; null or invalid items are skipped and
				// take no row.
				for (int i = 1; i <= nObjectCount; i++)
				{
                    ICObject icObject = ((ICObject)icObjects.Item(i));
                    if (icObject == null ||!icObject.IsValid)
                        continue;
                    
                    objObjectName = icObject.ObjectName;
                    objClassId = icObject.ClassId;

                    icRefTagSlot.Clear();
                    icUserTagSlot.Clear();
                    icRptGroupSlot.Clear();

                    // Plot plan keys; null means no plot plan lookup for this object.
                    int? nRefID = null;
                    int? nRptID = null;

                    // For a bulk object, the parent component is opened by the same object name so
                    // that its user tag can be copied into the parent-user-tag column; the
                    // component then becomes the parent used to reopen the bulk.
                    if (bIsInstallation)
                    {
                        ICObject icCmpObject = new ICObject();
                        objCmpClass = icObjectClassType.icClassProjectComponent;
                        icCmpObject.Open(ref objObjectName, ref objCmpClass, ref objProject, ref objModel);
                        icRefTagSlot.Value = icCmpObject[CConstants.FRZ_INST_COLS_NAMES[(int)EInstAttribCols.eParentCompUsertag]];
                        ParentObject = icCmpObject;
                    }
                    else if (bIsAreasModel)
                    {
                        ParentObject = objProject;
                        // The area reference number is the key for plot plan lookups; it is parsed
                        // only when the slot holds a valid value.
                        icUserTagSlot.Value = icObject["ArAreaReferenceNumber"];
                        if (icUserTagSlot.IsValid != 0)
                            nRefID = ParseInt32FromString(icUserTagSlot.Value.ToString());

                        icRptGroupSlot.Value = icObject["ArReportGroupNumber"];
                        if (icRptGroupSlot.IsValid != 0)
                            nRptID = ParseInt32FromString(icRptGroupSlot.Value.ToString());

                        // Areas are keyed by report group number times 100 plus area reference
                        // number, so report group 3 and area 12 give 312. Without a report group
                        // the key stays the bare area reference, and without an area reference
                        // there is no lookup.
                        if(nRptID.HasValue && nRefID.HasValue)
                        {
                            nRptID = nRptID * 100;
                            nRefID = nRptID + nRefID;
                        }
                    }
                    else
                    {
                        ParentObject = objProject;
                        // Components and other objects use their reference number as the plot plan
                        // key.
                        icUserTagSlot.Value = icObject["__ic__REFERENCE_NUMBER"];
                        if (icUserTagSlot.IsValid != 0)
                            nRefID = ParseInt32FromString(icUserTagSlot.Value.ToString());
                    }

                    // Objects that cannot be reopened under ParentObject are skipped and take no
                    // row.
                    if (icObject.Open(ref objObjectName, ref objClassId, ref ParentObject, ref objModel) == 0)
                        continue;

                    // Entry-set bulk classes write one row per entry instead of one row for the
                    // object.
                    if (IsEntrySetClass(objClassId))
                    {
                        WriteBlkEntries(rg, strRefModel, icObject, 
                                            icRefTagSlot, 
                                            ref nStartCellRow, 
                                            ref nOffsetRows,
                                            nObjects, 
                                            nProgress);
                    }
                    else
                    {
                        // The progress text counts objects here, while entry-set objects report
                        // entries from WriteBlkEntries.
                        m_MainForm.ShowProgress(nProgress, string.Format("Writing sheet: {0} ({1:D}/{2:D})", strModel, i, nObjectCount));
                        int nCellCol = nCol;
                        int nCellRow = nRow + nStartCellRow;
                        // Walks the header row written by WriteHeaderSlots. The comparison with
                        // 'LAST COLUMN' is case-sensitive, and the marker must be present for the
                        // loop to end.
                        String strSlotName = (String)m_xlFile.GetCellValue(nRow, nCellCol);
                        Slot icSlot = new Slot();
                        while (string.Compare(strSlotName, "LAST COLUMN", false) != 0)
                        {
                            icSlot.Clear();
                            // The area column comes from m_nAreaCmpMap, built in
                            // GetModelProjectObjects; the description column is the object name;
                            // installation sheets copy the parent's user tag. Every other column
                            // reads the slot named in the header.
                            if (string.Compare(strSlotName, CConstants.FRZ_COLS_NAMES[(int)EAttribCols.eArea], true) == 0)
                                icSlot.Value = m_nAreaCmpMap[icObject.ObjectName];
                            else if (string.Compare(strSlotName, CConstants.FRZ_COLS_NAMES[(int)EAttribCols.eDescription], true) == 0)
                                icSlot.Value = icObject.ObjectName;
                            else if (bIsInstallation && string.Compare(strSlotName, CConstants.FRZ_INST_COLS_NAMES[(int)EInstAttribCols.eParentCompUsertag], true) == 0)
                                icSlot.Value = icRefTagSlot.Value;
                            else
                                icSlot = icObject[strSlotName];
                            try
                            {
                                String sValue = string.Empty;
                                if (icSlot.IsValid != 0)
                                {
                                    // For list-valued slots, only the element at index 1 of the
                                    // returned array is written.
                                    if (icSlot.IsList > 0)
                                    {
                                        Array Values = (Array)icSlot.ValueAsArray;
                                        sValue = Values.GetValue(1).ToString();
                                        Values = null;
                                    }
                                    else
                                        sValue = icSlot.Value.ToString();


                                    // A blank value in a plot plan slot is replaced by the
                                    // evaluated result when result export is on and the object has
                                    // a reference number.
                                    if (string.IsNullOrWhiteSpace(sValue) && PLOT_PLAN_SLOTS.Contains(strSlotName) && m_bExportPlotPlanResults)
                                    {
                                        if (nRefID.HasValue)
                                        {
                                            sValue = GetPlotPlanResult(nRefID.Value, strSlotName, bIsAreasModel);
                                        }
                                    }

                                    // Text slots are stored as literal strings; everything else
                                    // goes through SetCellFromString, which lets FlexCel turn
                                    // numeric text into numbers.
                                    if(CConstants.IsTextSlot(strSlotName) )
                                    {
                                        m_xlFile.SetCellValue(nCellRow, nCellCol, sValue);
                                    }
                                        
                                    else
                                    {
                                        m_xlFile.SetCellFromString(nCellRow, nCellCol, sValue);
                                    }
                                        
                                }
                                else
                                {
                                    // An invalid slot leaves the cell empty unless a plot plan
                                    // result can be used for it.
                                    if (PLOT_PLAN_SLOTS.Contains(strSlotName) && m_bExportPlotPlanResults)
                                    {
                                        if (nRefID.HasValue)
                                        {
                                            sValue = GetPlotPlanResult(nRefID.Value, strSlotName, bIsAreasModel);
                                            m_xlFile.SetCellFromString(nCellRow, nCellCol, sValue);
                                        }
                                    }
                                }
                            }
                            catch (Exception eX)
                            {
                                // A failure on one cell is recorded and the loop moves on to the
                                // next column, so one bad slot does not stop the row.
                                m_Err.AddException(eX.Source, ("Failed writing  " + strSlotName + " Model  " + strModel + "object name  " + icObject.ObjectName + "\n" + eX.StackTrace));
                            }
                            // Moves to the next column; the header cell there names the next slot.
                            nCellCol++;
                            strSlotName = (String)m_xlFile.GetCellValue(nRow, nCellCol);
                        }
                        if (icSlot != null)
                        {
                            icSlot = null;
                        }

                        // Advances only after an object that is not an entry set; WriteBlkEntries
                        // advances the same counter itself.
                        nStartCellRow++;
                    }
                    if (icObject != null)
                    {
                        icObject = null;
                    }
                }
                if (icRefTagSlot != null)
                {
                    icRefTagSlot = null;
                }

                if (icUserTagSlot != null)
                {
                    icUserTagSlot = null;
                }

                if (icRptGroupSlot != null)
                {
                    icRptGroupSlot = null;
                }

                // Autofit covers the sheet's used columns, starting at column 2.
                int ColCount = m_xlFile.ColCount;
                m_xlFile.AutofitCol(2, ColCount, false, 1.1f);
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, (eX.Message + eX.StackTrace));
            }
        }

        /// <summary>
        /// Writes one row per entry of an entry-set bulk object, using the same header walk as
        /// WriteSlotValueToWks. nOffset is the shared row offset and nCurBulk the running entry
        /// count shown in progress. It returns true on every path.
        /// </summary>
        private bool WriteBlkEntries(TXlsCellRange rg, String strModel, ICObject icObject,
                                        Slot icUserTgSlot, 
                                        ref int nOffset, 
                                        ref int nCurBulk,
                                        int nObjects,
                                        int nProgress)
       {
            ExcelFile xls = (ExcelFile)m_xlFile;
            int iStartOff = xls.ActiveSheet;

            // Progress uses the real sheet name, which keeps its spaces.
            String sSheetName = xls.ActiveSheetByName;
            
            // Entries read from the parent object; their count decides how many rows are written.
            ICObjects icEntries = ((ICObjects)icObject.Entries);

            int nCol = rg.Left + 2;
            int nRow = rg.Top;

            object objEntryName = null, objModel = null, objClassId = null;
            object ParentObject = null;

            int EntryObjectCount = icEntries.Count;
            // An object with no entries adds no rows.
            if (EntryObjectCount == 0)
                return true;

            foreach (ICObject icEntryObj in icEntries)
            {
                objEntryName = icEntryObj.Name;
                objClassId = icEntryObj.ClassId;

                // Counted before Open, so an entry that cannot be opened still advances the
                // progress count but takes no row.
                nCurBulk = nCurBulk + 1;
                m_MainForm.ShowProgress(nProgress, string.Format("Writing sheet: {0} ({1:D}/{2:D})", sSheetName, nCurBulk, nObjects));
                // Entries are reopened with a null parent.
                if (icEntryObj.Open(ref objEntryName, ref objClassId, ref ParentObject, ref objModel) == 0)
                {
                    continue;
                }
                int cellCol = nCol;
                int cellRow = nRow + nOffset;
                String strSlotName = (String)xls.GetCellValue(nRow, cellCol);
                // One Slot is reused for the parent-tag column and replaced by the entry's own
                // slot for other columns.
                Slot icSlot = new Slot();
                while (string.Compare(strSlotName, "LAST COLUMN", false) != 0)
                {
                    icSlot.Clear();
                    // The parent-user-tag column gets the tag that WriteSlotValueToWks read from
                    // the parent component; every other column reads the entry's slot.
                    if (string.Compare(strSlotName, CConstants.FRZ_INST_COLS_NAMES[(int)EInstAttribCols.eParentCompUsertag], true) == 0)
                        icSlot.Value = icUserTgSlot.Value;
                    else
                        icSlot = icEntryObj[strSlotName];
                    try
                    {
                        if (icSlot.IsValid != 0)
                        {
                            String sValue = string.Empty;
                            if (icSlot.IsList > 0)
                            {
                                Array Values = (Array)icSlot.ValueAsArray;
                                sValue = Values.GetValue(1).ToString();
                            }
                            else
                                sValue = icSlot.Value.ToString();


                            if (CConstants.IsTextSlot(strSlotName))
                            {
                                xls.SetCellValue(cellRow, cellCol, sValue);
                            }
                            else
                            {
                                xls.SetCellFromString(cellRow, cellCol, sValue);
                            }
                        }
                    }
                    catch (Exception eX)
                    {
                        // Records the failure with the parent's user tag and moves on to the next
                        // column.
                        m_Err.AddException(eX.Source, ("Failed writing bulk  " + strSlotName + "  Usertag  " + icUserTgSlot.Value.ToString() + "\n" + eX.StackTrace));
                    }
                    cellCol++;
                    strSlotName = (String)xls.GetCellValue(nRow, cellCol);
                }
                // The row offset moves on once per opened entry, whether or not any cell was
                // written.
                nOffset = nOffset + 1;
                if (icSlot != null)
                {
                    icSlot = null;
                }
                if (icEntryObj != null)
                {
                    continue;
                }
            }
            if (icEntries != null)
            {
                icEntries = null;
            }
            return true;
        }

        /// <summary>
        /// Creates one sheet named strModel and fills it: default headers and frozen columns first,
        /// then attribute columns, then data rows. Returns false only when one of those three calls
        /// throws; problems caught inside them are reported through m_Err instead.
        /// </summary>
        private bool WriteWorksheet(String strModel,
                                    ref As icAttrs,
                                    ref ICObjects icObjects,
                                    Dictionary<string, string> m_nAreaCmpMap,
                                    int nObjects,
                                    int nProgress)
        {
            object missingValue = Missing.Value;

            string sNewString = string.Empty;
            string strInstClassName = string.Empty;
            string strRngName = string.Empty;
            string sWkName = strModel;
            string strModName = string.Empty;

            string strSheetCellName = string.Empty;
            bool bInstScroll = false;

            bool bRet = false;
            bool bHasCompObjs = false;
            // A model with zero objects still gets five empty, formatted rows.
            if (nObjects == 0)
                nObjects = 5;

            #region Valid Name itself
            //remove spaces in string name
            RemoveTokens(ref sWkName, ' ');
            #endregion

            // Picks the description for the 'Model :' header. AREAS uses its own name; a name
            // missing from m_nModelList is an installation bulk sheet and uses the sheet name; a
            // component uses its description from m_nModelList.
            if (string.Compare(strModel, "AREAS", true) == 0)
            {
                strModName = strModel;
            }
            else if (!m_nModelList.Keys.Contains(strModel))
            {
                bInstScroll = true;
                strModName = strModel;
            }
            else
            {
                strModName = m_nModelList[strModel];
            }

            XlsFile xl = m_xlFile;
            // Inserting one empty sheet at ScrollData's index pushes ScrollData to the right, so
            // model sheets appear before it in writing order; the new sheet takes that index and
            // becomes active.
            int iWrkSheetIdx = xl.GetSheetIndex("ScrollData");
            xl.InsertAndCopySheets(0, iWrkSheetIdx, 1);
            xl.ActiveSheet = iWrkSheetIdx;
            // The sheet name keeps its spaces; sWkName, with spaces removed, is used for named
            // ranges and name comparisons.
            xl.SheetName = strModel;

            // Rows 5 to 10 are the six header rows, and column A holds their labels; data starts
            // at nHeadRow, row 11.
            TXlsCellRange rg = new TXlsCellRange("A5"+ ":" + "A10");
            int nHeadRow = rg.Bottom + 1;

            if (icObjects != null)
            {
                // Bulk sheets never count as having component objects, so scroll defaults are not
                // pre-filled on them.
                bHasCompObjs = icObjects.Count > 0 && !bInstScroll;
            }
            else
                bHasCompObjs = false;

            try
            {
                // Order matters: WriteHeaderSlots writes the column names that WriteSlotValueToWks
                // reads back, and both place their columns after the frozen columns laid out by
                // WriteDefaultHeaders.
                WriteDefaultHeaders(rg, sWkName, strModName, nHeadRow, nObjects, bInstScroll);
                WriteHeaderSlots(rg, sWkName, ref icAttrs, nObjects, bInstScroll, bHasCompObjs);
                WriteSlotValueToWks(rg, strModel, ref icAttrs, ref icObjects, m_nAreaCmpMap, nObjects, nProgress);
                bRet = true;
            }//try
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
                bRet = false;
            }//catch

            return bRet;
        }

        /// <summary>
        /// Adds one column per editable attribute after the frozen columns. Each column gets six
        /// header rows, an optional description comment, number range validation, a border style
        /// for the Required code and a drop-down where the attribute has one. It ends with the
        /// 'LAST COLUMN' marker, where WriteSlotValueToWks stops, and the WHOLETABLE named range.
        /// Only COM exceptions are caught here; other exceptions reach WriteWorksheet.
        /// </summary>
        private void WriteHeaderSlots(TXlsCellRange rg, String strModel, ref As icAttrs, int nObjects, Boolean bInstallation, Boolean bHasCompObjs)
        {
            try
            {
                XlsFile xl = m_xlFile;
                int StartSheet = m_xlFile.ActiveSheet;

                string strRngName = string.Empty;
                string strSheetCellName = string.Empty;
                string strRefCellName = string.Empty;
                string strSensorElem = string.Empty;

                // Starts one column before the first attribute column because it is incremented
                // before each use. If FRZ_COLS had four names in columns B to E, the first
                // attribute would go to column 6.
                int FrzColCnt = CConstants.FRZ_COLS.Count() + 1;
                int iHeadRow = rg.Top;
                // Six, the number of header rows, so values start at iHeadRow + 6.
                int rngDefVals = rg.RowCount;
                string strListRef = string.Empty;

                // Ranges of earlier instrument columns, kept so that later instrument columns can
                // refer to them by relative offset.
                TXlsCellRange ProcVarRng = null;
                TXlsCellRange ClassNameRng = null;
                TXlsCellRange SensorTypeRng = null;

                // Bulk sheets and AREAS have their own frozen column sets, so counting starts
                // after those instead.
                if (bInstallation)
                    FrzColCnt = CConstants.FRZ_INST_COLS.Count() + 1;

                if(string.Compare(strModel, "AREAS", true) == 0)
                    FrzColCnt = CConstants.FRZ_AREA_COLS.Count() + 1;

                foreach (A icAttr in icAttrs)
                {
                    // Frozen columns, the reference and internal numbers and
                    // CpInstallationOptionQI are skipped; they get no attribute column.
                    if (CConstants.FRZ_COLS_NAMES.Contains(icAttr.Name)
                        || string.Compare(icAttr.Name, "__ic__REFERENCE_NUMBER", true) == 0
                        || string.Compare(icAttr.Name, "__ic__INTERNAL_NUMBER", true) == 0
                        || string.Compare(icAttr.Name, "CpInstallationOptionQI", true) == 0)
                    {
                        continue;
                    }

                    //editsize 0 means read-only
                    if (icAttr.EditSize == 0)
                    {
                        continue;
                    }

                    // AREAS shows only the slots listed in AREA_SLOTS.
                    if (String.Compare(strModel, "AREAS", true) == 0)
                    {
                        if (!AREA_SLOTS.Contains(icAttr.Name))
                        {
                            continue;
                        }
                    }

                    FrzColCnt++;
                    strRefCellName = string.Empty;
                    // Header rows 5 to 10 receive the slot name, display name, minimum, maximum,
                    // default and units, in the order of HEADERS.
                    m_xlFile.SetCellFromString(iHeadRow, FrzColCnt, icAttr.Name);
                    m_xlFile.SetCellFromString(iHeadRow + 1, FrzColCnt, icAttr.DisplayName);
                    m_xlFile.SetCellFromString(iHeadRow + 2, FrzColCnt, icAttr.Mi);
                    m_xlFile.SetCellFromString(iHeadRow + 3, FrzColCnt, icAttr.Ma);
                    m_xlFile.SetCellFromString(iHeadRow + 4, FrzColCnt, icAttr.Def);
                    m_xlFile.SetCellFromString(iHeadRow + 5, FrzColCnt, icAttr.Units);

                    if (icAttr.Description != null)
                    {
                        TImageProperties cImgProps = new TImageProperties();
                        // The description becomes a comment on the display-name cell. The comment
                        // spans three columns and four rows and does not move or resize with the
                        // cells.
                        cImgProps.Anchor = new TClientAnchor(TFlxAnchorType.DontMoveAndDontResize, iHeadRow + 1, 0, FrzColCnt + 1, 0, iHeadRow + 5, 0, FrzColCnt + 4, 0);
                        m_xlFile.SetComment(iHeadRow + 1, FrzColCnt, new TRichString(icAttr.Description), "", cImgProps);
                    }

                    // Data range for this column runs from row iHeadRow + 6 down nObjects rows
                    // plus one, so rows 11 to 14 for three objects; the blank row below the
                    // objects is validated and styled too. rgAttrScrVal stops one row earlier and
                    // covers exactly the object rows.
                    TXlsCellRange rgAttrVal = new TXlsCellRange(iHeadRow + rngDefVals, FrzColCnt, iHeadRow + rngDefVals + nObjects, FrzColCnt);
                    TXlsCellRange rgAttrScrVal = new TXlsCellRange(iHeadRow + rngDefVals, FrzColCnt, iHeadRow + rngDefVals + nObjects - 1, FrzColCnt);

                    // A minimum, a maximum or both become a decimal validation: 'between' when
                    // both are set, otherwise greater-or-equal or less-or-equal. Empty cells are
                    // allowed.
                    if (icAttr.Mi != null || icAttr.Ma != null)
                    {
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.Decimal,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            ShowInputBox = true,
                        };

                        if (icAttr.Mi != null && icAttr.Ma != null)
                        {
                            DataVal.Condition = TDataValidationConditionType.Between;
                            DataVal.FirstFormula = "=" + icAttr.Mi;
                            DataVal.SecondFormula = "=" + icAttr.Ma;
                        }
                        else if (icAttr.Mi != null)
                        {
                            DataVal.Condition = TDataValidationConditionType.GreaterThanOrEqualTo;
                            DataVal.FirstFormula = "=" + icAttr.Mi;
                        }
                        else if (icAttr.Ma != null)
                        {
                            DataVal.Condition = TDataValidationConditionType.LessThanOrEqualTo;
                            DataVal.FirstFormula = "=" + icAttr.Ma;
                        }
                        // The limits are inserted as formulas, '=' followed by the value.
                        xl.AddDataValidation(rgAttrVal, DataVal);
                    }

                    int styleCell = 0;
                    bool bHasStyle = true;
                    // Required codes 1 and 3 get red borders, 4 green, 5 yellow and 6 blue; any
                    // other code keeps the default format.
                    switch (icAttr.Required)
                    {
                        case 1:
                        case 3:
                            styleCell = m_ReqStyle;
                            break;
                        case 4:
                            styleCell = m_GreenStyle;
                            break;
                        case 5:
                            styleCell = m_YellowStyle;
                            break;
                        case 6:
                            styleCell = m_BlueStyle;
                            break;
                        default:
                            bHasStyle = false;
                            break;
                    }

                    if (bHasStyle)
                        xl.SetCellFormat(rgAttrVal.Top, rgAttrVal.Left, rgAttrVal.Bottom, rgAttrVal.Right, styleCell);

                    // All four currency unit slots use the SCROLL_CURRENCY list built in
                    // CreateActionListName.
                    if (string.Compare(icAttr.Name, "CpMaterialCurrencyUnit") == 0
                        || string.Compare(icAttr.Name, "CpMaterialCurrencyUnitSensor") == 0
                        || string.Compare(icAttr.Name, "CpMaterialCurrencyUnitCV") == 0
                        || string.Compare(icAttr.Name, "CpMaterialCurrencyUnitCV2") == 0)
                    {

                        strListRef = "=" + "SCROLL_CURRENCY";
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                    }
                    else if (string.Compare(icAttr.Name, "CpCustomPipeSpec") == 0)
                    {
                        // Without custom specs there is no SCROLL_CUSTOMSPEC name, so no drop-down
                        // is added.
                        if (bCustomSpecs)
                        {   
                            strListRef = "=" + "SCROLL_CUSTOMSPEC";
                            TDataValidationInfo DataVal = new TDataValidationInfo()
                            {
                                ValidationType = TDataValidationDataType.List,
                                FirstFormula = strListRef,
                                IgnoreEmptyCells = true,
                                ShowErrorBox = true,
                                InCellDropDown = true
                            };
                            xl.AddDataValidation(rgAttrVal, DataVal);
                        }
                    }
                    else if (string.Compare(icAttr.Name, "CpInstrumentProcessVariable") == 0)
                    {
                        // The column is remembered so that the sensor type column and the later
                        // instrument columns can point at it by relative offset.
                        strListRef = "=" + "SCROLL_INST_PROCVAR";
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                        ProcVarRng = rgAttrVal;
                    }
                    else if (string.Compare(icAttr.Name, "CpInstrumentSensorType") == 0)
                    {
                        // Precondition: CpInstrumentProcessVariable comes earlier in icAttrs, so
                        // ProcVarRng is set. RC[n] is an R1C1 reference to the cell n columns away
                        // on the same row. The formula maps the chosen code through
                        // SCROLL_PROCVAR_LKP to a variable name and uses that name as a range:
                        // choosing T gives TEMP, whose list holds element types 0, 1, 2, 3, 4 and
                        // 6.
                        int offsetCol = ProcVarRng.Left - rgAttrVal.Left;
                        strRefCellName = "RC[" + offsetCol + "]";
                        strListRef = "=INDIRECT(VLOOKUP(" + strRefCellName + "," + "SCROLL_PROCVAR_LKP" + ",2," + "0))";
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                        ClassNameRng = rgAttrVal;
                    }
                    else if (string.Compare(icAttr.Name, "CpSensorElementType") == 0)
                    {
                        // Needs both the process variable and sensor type columns to be set
                        // earlier. The looked-up variable name is joined with the chosen sensor
                        // type to name the list: T with type 2 gives TEMP2, which lists TC, FS,
                        // RT, WB and SM.
                        int offsetCol = ProcVarRng.Left - rgAttrVal.Left;
                        int offsetCol1 = ClassNameRng.Left - rgAttrVal.Left;
                        strRefCellName = "RC[" + offsetCol + "]";
                        strSensorElem = "RC[" + offsetCol1 + "]";
                        strListRef = "=INDIRECT(" + "VLOOKUP(" + strRefCellName + "," + "SCROLL_PROCVAR_LKP" + ",2,0)" + "&" + strSensorElem + ")";
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                        SensorTypeRng = rgAttrVal;
                    }
                    else if (string.Compare(icAttr.Name, "CpInstrumentSignalType") == 0)
                    {
                        // Uses the sensor type column. Its value is looked up in column 2 of
                        // SCROLL_SIGNAL_LOOKUP, which gives a name of the form SIGNAL_TYPEn whose
                        // range lists the arInstSignalLoc entries; type 2 gives ELEC and PNEU.
                        int offsetCol = ClassNameRng.Left - rgAttrVal.Left;
                        strRefCellName = "RC[" + offsetCol + "]";
                        strListRef = "=INDIRECT(" + "VLOOKUP(" + strRefCellName + "," + "SCROLL_SIGNAL_LOOKUP" + ",2,0)" + ")";
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                    }
                    else if (string.Compare(icAttr.Name, "CpInstrumentLocation") == 0)
                    {
                        //Operate in FOP --> output scroll
                        int offsetCol = ClassNameRng.Left - rgAttrVal.Left;
                        // eStrRef is the sensor type column, str1Ref the process variable column
                        // and str2Ref the sensor element column. For T with sensor type 1 and an
                        // element chosen, the element is looked up in TEMP_SIGNAL_LKP, so TM gives
                        // SIGNAL_LOC1, listing LC. Otherwise column 3 of SCROLL_SIGNAL_LOOKUP
                        // gives SIGNAL_LOCn; type 4 lists CC and LP.
                        string eStrRef = "RC[" + offsetCol + "]";
                        offsetCol = ProcVarRng.Left - rgAttrVal.Left;
                        string str1Ref = "RC[" + offsetCol + "]";
                        offsetCol = SensorTypeRng.Left - rgAttrVal.Left;
                        string str2Ref = "RC[" + offsetCol + "]";
                        string str3Ref = "INDIRECT(" + "VLOOKUP(" + eStrRef + "," + "SCROLL_SIGNAL_LOOKUP" + ",3,0)" + ")";
                        string str4Ref = "INDIRECT(" + "VLOOKUP(" + str2Ref + "," + "TEMP_SIGNAL_LKP" + ",2,0)" + ")";

                        strListRef = "=IF(AND(" + str1Ref + "=\"T\"," + eStrRef + "=1," + str2Ref + "<>\"\")," + str4Ref + "," + str3Ref + ")";
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                    }
                    else if (string.Compare(icAttr.Name, "CpInstrumentPanelAction") == 0)
                    {
                        //Operate in FOP --> output scroll
                        //Operate in both BOP and FOP --> local scroll
                        int offsetCol = ClassNameRng.Left - rgAttrVal.Left;
                        // Makes the same choice as the location column but reads the next lookup
                        // columns: TEMP_SIGNAL_LKP column 3 in the temperature case, where TC
                        // gives TEMP_SIGNAL_FOP1 listing CI, JI and JR. Otherwise
                        // SCROLL_SIGNAL_LOOKUP column 4 is used; type 2 gives SIGNAL_FOP2, listing
                        // I, IC, RC, R1, R2 and R3.
                        string eStrRef = "RC[" + offsetCol + "]";
                        offsetCol = ProcVarRng.Left - rgAttrVal.Left;
                        string str1Ref = "RC[" + offsetCol + "]";
                        offsetCol = SensorTypeRng.Left - rgAttrVal.Left;
                        string str2Ref = "RC[" + offsetCol + "]";
                        string str3Ref = "INDIRECT(" + "VLOOKUP(" + eStrRef + "," + "SCROLL_SIGNAL_LOOKUP" + ",4,0)" + ")";
                        string str4Ref = "INDIRECT(" + "VLOOKUP(" + str2Ref + "," + "TEMP_SIGNAL_LKP" + ",3,0)" + ")";

                        strListRef = "=IF(AND(" + str1Ref + "=\"T\"," + eStrRef + "=1," + str2Ref + "<>\"\")," + str4Ref + "," + str3Ref + ")";
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                    }
                    else if (string.Compare(icAttr.Name, "CpBackOfPanelOption") == 0)
                    {
                        //Operate in BOP -->input scroll 
                        int offsetCol = ClassNameRng.Left - rgAttrVal.Left;
                        // Column 5 of SCROLL_SIGNAL_LOOKUP gives SIGNAL_BOPn for the chosen sensor
                        // type. Type 3 gives a single empty entry; type 2 gives the nine-entry
                        // list that starts with an empty entry.
                        string eStrRef = "RC[" + offsetCol + "]";
                        strListRef = "=INDIRECT(" + "VLOOKUP(" + eStrRef + "," + "SCROLL_SIGNAL_LOOKUP" + ",5,0)" + ")";
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                    }
                    else if (icAttr.DefText != null && string.Compare(icAttr.DefText, "") != 0 || icAttr.HasScrollOptions == 1)
                    {
                        // Any other attribute with default text or scroll options gets a list
                        // drop-down. The default text is first written into every object row, but
                        // only when exporting existing data to a sheet that has component rows.
                        if (icAttr.DefText != null && string.Compare(icAttr.DefText, "") != 0)
                        {
                            if (!m_bNewOption && bHasCompObjs)
                                SetCellRangeValueFromString(rgAttrScrVal, icAttr.DefText);
                        }

                        // The name comes from the attribute's scroll number, so attributes with
                        // the same number share one list, which CreateScrollName writes only once.
                        // That call leaves ScrollData active, so the model sheet must be made
                        // active again before the validation is added.
                        GenerateScrollName(out strSheetCellName, icAttr.ScrollNumber);
                        CreateScrollName(icAttr, strSheetCellName);
                        xl.ActiveSheet = StartSheet;
                        strListRef = "=" + strSheetCellName;
                        TDataValidationInfo DataVal = new TDataValidationInfo()
                        {
                            ValidationType = TDataValidationDataType.List,
                            FirstFormula = strListRef,
                            IgnoreEmptyCells = true,
                            ShowErrorBox = true,
                            InCellDropDown = true
                        };
                        xl.AddDataValidation(rgAttrVal, DataVal);
                    }
                    else
                    {
                        //No default values
                    }
                }
                ///////////////////////////////////
                ///// area suppress bulks option
                ///////////////////////////////////
                if (String.Compare(strModel, "AREAS", true) ==  0)
                {
                    // AREAS gets one more column after the attributes for the suppress-bulks
                    // option. It has a fixed two-entry list under the name SCROLL_1103 and
                    // AREA_SUPPRESS_BULKS_NOTE as its comment.
                    FrzColCnt++;
                    xl.SetCellFromString(iHeadRow, FrzColCnt, "ArSuppressDefaultVolModBulks");
                    xl.SetCellFromString(iHeadRow + 1, FrzColCnt, "Suppress default eqp/area bulks");
                    // Data range of the option column, sized like the attribute columns.
                    TXlsCellRange rgAttrVal = new TXlsCellRange(iHeadRow + rngDefVals, FrzColCnt, iHeadRow + rngDefVals + nObjects, FrzColCnt);

                    GenerateScrollName(out strSheetCellName, 1103);
                    CreateScrollForSuppressDefaultSlot(strSheetCellName);
                    xl.ActiveSheet = StartSheet;
                    strListRef = "=" + strSheetCellName;
                    TDataValidationInfo DataVal = new TDataValidationInfo()
                    {
                        ValidationType = TDataValidationDataType.List,
                        FirstFormula = strListRef,
                        IgnoreEmptyCells = true,
                        ShowErrorBox = true,
                        InCellDropDown = true
                    };
                    xl.AddDataValidation(rgAttrVal, DataVal);
                    TImageProperties cImgProps = new TImageProperties();
                    // This comment is larger than the attribute comments, spanning seven columns
                    // and five rows.
                    cImgProps.Anchor = new TClientAnchor(TFlxAnchorType.DontMoveAndDontResize, iHeadRow + 1, 0, FrzColCnt + 1, 0, iHeadRow + 6, 0, FrzColCnt + 8, 0);
                    xl.SetComment(iHeadRow + 1, FrzColCnt, new TRichString(AREA_SUPPRESS_BULKS_NOTE), "", cImgProps);
                }

                // Marker that WriteSlotValueToWks and WriteBlkEntries read to end their column
                // walk; it is written in both the slot-name row and the display row.
                xl.SetCellFromString(iHeadRow, FrzColCnt + 1, "LAST COLUMN");
                xl.SetCellFromString(iHeadRow + 1, FrzColCnt + 1, "LAST COLUMN");
                // The bold note style runs down the marker column from row 6 through the last
                // validated row.
                xl.SetCellFormat(iHeadRow + 1, FrzColCnt + 1, iHeadRow + 6 + nObjects, FrzColCnt + 1, m_NoteStyleBold);
                // WHOLETABLE?<model> covers rows iHeadRow to the row after the last validated row
                // and columns 1 to the marker column; with three objects and the marker in column
                // 20, that is A5:T15.
                strRngName = "WHOLETABLE" + "?" + strModel;
                TXlsNamedRange rgName = new TXlsNamedRange(strRngName, 0, StartSheet, iHeadRow, 1, iHeadRow + rngDefVals + nObjects + 1, FrzColCnt + 1, 0);
                xl.SetNamedRange(rgName);
                xl.AutofitCol(2, FrzColCnt + 1, false, 1.1f);
            }
            catch (System.Runtime.InteropServices.COMException eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
            }
        }

        /// <summary>
        /// Lays out everything on a new sheet that does not depend on attributes: header labels in
        /// column A, the frozen key columns with their validations, the 'LAST ROW' marker, title
        /// rows 1 to 4, a merged instruction block, a link back to CONTENTS and frozen panes.
        /// nHeaderRow is the first data row, and the fill range runs from there to nHeaderRow +
        /// nObjects.
        /// </summary>
        private void WriteDefaultHeaders(TXlsCellRange rg, String strModel, String strModelDescr, int nHeaderRow, int nObjects, Boolean bInstallation)
        {
            // Active sheet index, used when AREA_NAMES_SCROLL is defined and when the sheet name
            // is checked for the pivot data.
            int sStartSheet = m_xlFile.ActiveSheet;

            int iHeadRow = rg.Top;
            int iLastRow = rg.Bottom;
            // Last filled row; with nHeaderRow 11 and three objects it is 14, and 'LAST ROW' goes
            // on row 15.
            int iRow = nHeaderRow + nObjects;

            // HEADERS must have at least rg.RowCount entries; with A5:A10 that is six.
            for (int iCellRow = 0; iCellRow < rg.RowCount; iCellRow++)
            {
                m_xlFile.SetCellFromString(rg.Top + iCellRow, 1, HEADERS[iCellRow]);
                if (iCellRow == 0)
                {
                    // Row 5 holds the internal slot names that the writer reads back, so it is
                    // hidden and given the black hidden style.
                    m_xlFile.SetRowHidden(rg.Top + iCellRow, true);
                    m_xlFile.SetRowFormat(rg.Top + iCellRow, m_HiddenStyle);
                }
                else
                {
                    m_xlFile.SetRowFormat(rg.Top + iCellRow, m_NoteStyleBold);
                }
            }

            String[] strCols = CConstants.FRZ_COLS;
            String[] strColNames = CConstants.FRZ_COLS_NAMES;
            // Installation is checked after AREAS, so its column set wins if both apply.
            if (string.Compare(strModel, "AREAS", true) == 0)
            {
                strCols = CConstants.FRZ_AREA_COLS;
                strColNames = CConstants.FRZ_AREA_COLS_NAMES;
            }
            if (bInstallation)
            {
                strCols = CConstants.FRZ_INST_COLS;
                strColNames = CConstants.FRZ_INST_COLS_NAMES;
            }

            for (int iCol = 0; iCol < strCols.Count(); iCol++)
            {
                // Frozen columns start at column 2 because column 1 holds the header labels.
                int iColumn = iCol + 2;

                string strListRef = strColNames[iCol] + "?" + strModel;
                m_xlFile.SetCellFromString(iHeadRow, iColumn, strColNames[iCol]);
                m_xlFile.SetCellFromString(iHeadRow + 1, iColumn, strCols[iCol]);
                TXlsCellRange rgHeadRange = new TXlsCellRange(iHeadRow, iColumn, nHeaderRow - 1, iColumn);

                // rgHeadFillRange covers the data rows; rgHeadScrollBarRange extends one row
                // further to include the 'LAST ROW' row.
                TXlsCellRange rgHeadFillRange = new TXlsCellRange(nHeaderRow, iColumn, iRow, iColumn);
                TXlsCellRange rgHeadScrollBarRange = new TXlsCellRange(nHeaderRow, iColumn, iRow + 1, iColumn);

                // The red-bordered text format makes entries in the key columns stay text.
                m_xlFile.SetCellFormat(rgHeadFillRange.Top, rgHeadFillRange.Left, rgHeadFillRange.Bottom, rgHeadFillRange.Right, m_ReqStyle1);

                // The first frozen column is the action column. Every row starts as IGNORE, the
                // last ACTION_MODE entry, and the drop-down is AREA_ACTION_SCROLL on AREAS and
                // ACTION_SCROLL elsewhere.
                if (iCol == 0)
                {
                    if (string.Compare(strModel, "AREAS", true) == 0)
                    {
                        strListRef = "=" + "AREA_ACTION_SCROLL";
                    }
                    else
                    {
                        strListRef = "=" + "ACTION_SCROLL";
                    }

                    SetCellRangeValueFromString(rgHeadFillRange, ACTION_MODE.Last());
                    TDataValidationInfo SIVByActionValue = new TDataValidationInfo()
                    {
                        ValidationType = TDataValidationDataType.List,
                        FirstFormula = strListRef,
                        IgnoreEmptyCells = true,
                        ShowErrorBox = true,
                        InCellDropDown = true
                    };
                    m_xlFile.AddDataValidation(rgHeadFillRange, SIVByActionValue);
                }
                // ParentArea cells pick from AREA_NAMES_SCROLL, the area title column defined on
                // the AREAS sheet below.
                if (string.Compare(strColNames[iCol], "ParentArea", true) == 0)
                {
                    strListRef = "=" + "AREA_NAMES_SCROLL";
                    TDataValidationInfo SIVByAreaTitle = new TDataValidationInfo()
                    {
                        ValidationType = TDataValidationDataType.List,
                        FirstFormula = strListRef,
                        IgnoreEmptyCells = true,
                        ShowErrorBox = true,
                        InCellDropDown = true
                    };
                    m_xlFile.AddDataValidation(rgHeadFillRange, SIVByAreaTitle);
                }
                // The length limit is enforced by a stop-style validation and also shown as a
                // comment and in the maximum row, iHeadRow + 3; the tag and title columns below
                // follow the same pattern.
                if (string.Compare(strColNames[iCol], "CpItemDescription", true) == 0)
                {
                    TDataValidationInfo SIVByDescrLen = new TDataValidationInfo()
                    {
                        ValidationType = TDataValidationDataType.TextLength,
                        Condition = TDataValidationConditionType.LessThanOrEqualTo,
                        FirstFormula = "=25",
                        IgnoreEmptyCells = true,
                        ShowErrorBox = true,
                        ErrorIcon = TDataValidationIcon.Stop,
                        ErrorBoxCaption = "Error",
                        ErrorBoxText = "Length of item description must be 25 characters or less."
                    };
                    m_xlFile.AddDataValidation(rgHeadFillRange, SIVByDescrLen);
                    TImageProperties cImgProps = new TImageProperties();
                    cImgProps.Anchor = new TClientAnchor(TFlxAnchorType.DontMoveAndDontResize, iHeadRow + 1, 0, iColumn + 1, 0, iHeadRow + 5, 0, iColumn + 4, 0);
                    m_xlFile.SetComment(iHeadRow + 1, iColumn, new TRichString("Length of item description must be 25 characters or less."), "", cImgProps);
                    m_xlFile.SetCellFromString(iHeadRow + 3, iColumn, "25 CHARACTERS");
                }
                // ObjectName stays on the sheet but is hidden.
                if (string.Compare(strColNames[iCol], "ObjectName", true) == 0)
                {
                    m_xlFile.SetColHidden(iColumn, true);
                }
                if (string.Compare(strColNames[iCol], "CpUserTag", true) == 0)
                {
                    // The autofilter sits on the row just above the data, the units row 10, and
                    // covers the user tag column only.
                    m_xlFile.SetAutoFilter(rgHeadFillRange.Top - 1, rgHeadFillRange.Left, rgHeadFillRange.Left);
                    TDataValidationInfo SIVByUserTagValue = new TDataValidationInfo()
                    {
                        ValidationType = TDataValidationDataType.TextLength,
                        Condition = TDataValidationConditionType.LessThanOrEqualTo,
                        FirstFormula = "=12",
                        IgnoreEmptyCells = true,
                        ShowErrorBox = true,
                        ErrorIcon = TDataValidationIcon.Stop,
                        ErrorBoxCaption = "Error",
                        ErrorBoxText = "Length of user tag must be 12 characters or less."
                    };
                    m_xlFile.AddDataValidation(rgHeadFillRange, SIVByUserTagValue);
                    TImageProperties cImgProps = new TImageProperties();
                    cImgProps.Anchor = new TClientAnchor(TFlxAnchorType.DontMoveAndDontResize, iHeadRow + 1, 0, iColumn + 1, 0, iHeadRow + 5, 0, iColumn + 4, 0);
                    m_xlFile.SetComment(iHeadRow + 1, iColumn, new TRichString("Length of user tag number must be 12 characters or less."), "", cImgProps);
                    m_xlFile.SetCellFromString(iHeadRow + 3, iColumn, "12 CHARACTERS");
                }
                if (string.Compare(strColNames[iCol], "ArAreaSubAreaTitle", true) == 0)
                {
                    // Defines AREA_NAMES_SCROLL over this sheet's area title column, including the
                    // 'LAST ROW' row, so ParentArea drop-downs on other sheets list the titles
                    // entered here.
                    TXlsNamedRange rgPrFzTg = new TXlsNamedRange("AREA_NAMES_SCROLL", 0, sStartSheet, rgHeadScrollBarRange.Top, rgHeadScrollBarRange.Left, rgHeadScrollBarRange.Bottom, rgHeadScrollBarRange.Right, 0);
                    m_xlFile.SetNamedRange(rgPrFzTg);
                    TDataValidationInfo SIVByUserTagValue = new TDataValidationInfo()
                    {
                        ValidationType = TDataValidationDataType.TextLength,
                        Condition = TDataValidationConditionType.LessThanOrEqualTo,
                        FirstFormula = "=24",
                        IgnoreEmptyCells = true,
                        ShowErrorBox = true,
                        ErrorIcon = TDataValidationIcon.Stop,
                        ErrorBoxCaption = "Error",
                        ErrorBoxText = "Length of area title must be 24 characters or less."
                    };
                    m_xlFile.AddDataValidation(rgHeadFillRange, SIVByUserTagValue);
                    TImageProperties cImgProps = new TImageProperties();
                    cImgProps.Anchor = new TClientAnchor(TFlxAnchorType.DontMoveAndDontResize, iHeadRow + 1, 0, iColumn + 1, 0, iHeadRow + 5, 0, iColumn + 4, 0);
                    m_xlFile.SetComment(iHeadRow + 1, iColumn, new TRichString("Length of area title must be 24 characters or less."), "", cImgProps);
                    m_xlFile.SetCellFromString(iHeadRow + 3, iColumn, "24 CHARACTERS");

                }
                if (string.Compare(strColNames[iCol], "ArReportGroupTitle", true) == 0)
                {
                    TDataValidationInfo SIVByReportGroupValue = new TDataValidationInfo()
                    {
                        ValidationType = TDataValidationDataType.TextLength,
                        Condition = TDataValidationConditionType.LessThanOrEqualTo,
                        FirstFormula = "=24",
                        IgnoreEmptyCells = true,
                        ShowErrorBox = true,
                        ErrorIcon = TDataValidationIcon.Stop,
                        ErrorBoxCaption = "Error",
                        ErrorBoxText = "Length of report group title must be 24 characters or less."
                    };
                    m_xlFile.AddDataValidation(rgHeadFillRange, SIVByReportGroupValue);
                    TImageProperties cImgProps = new TImageProperties();
                    cImgProps.Anchor = new TClientAnchor(TFlxAnchorType.DontMoveAndDontResize, iHeadRow + 1, 0, iColumn + 1, 0, iHeadRow + 5, 0, iColumn + 4, 0);
                    m_xlFile.SetComment(iHeadRow + 1, iColumn, new TRichString("Length of report group title must be 24 characters or less."), "", cImgProps);
                    m_xlFile.SetCellFromString(iHeadRow + 3, iColumn, "24 CHARACTERS");

                }
            }
            // Autofit covers the frozen columns, which start at column 2.
            m_xlFile.AutofitCol(2, strCols.Count() + 2, false, 1.1f);

            // End-of-data marker in column A, just below the fill range.
            m_xlFile.SetCellFromString(iRow + 1, 1, "LAST ROW");
            m_xlFile.SetRowFormat(iRow + 1, m_NoteStyleBold);
            m_xlFile.SetRowFormat(1, m_HeaderStyle1);
            // Row 4 ends with the model description after 'Model :'; CreateIndexSheet reads that
            // cell back and strips those first seven characters.
            m_xlFile.SetCellFromString(1, 1, "Economic Evaluation" + " " + m_strProductVer);
            m_xlFile.SetCellFromString(2, 1, "Project: " + m_strProject);
            m_xlFile.SetCellFromString(3, 1, "Scenario: " + m_strScenario);
            m_xlFile.SetCellFromString(4, 1, "Model :" + strModelDescr);
            m_xlFile.SetCellFormat(2, 1, 4, 1, m_HeaderStyle2);

            // Height of the merged instruction block: 20 rows, 15 for bulk sheets and 25 for
            // AREAS.
            int nInterval = 20;
            if (bInstallation)
                nInterval = 15;

            if (string.Compare(strModel, "AREAS", true) == 0)
                nInterval = 25;

            // The block starts four rows below 'LAST ROW' and spans columns A to F; with iRow 14
            // it covers rows 19 to 38, and the CONTENTS link lands on row 40.
            int nInstrCounter = iRow + 5;
            int nStartRow = nInstrCounter;
            int nEndRow = nStartRow + nInterval - 1;
            int nNumCols = 6;
            // The range is merged before the text is written, so only its top-left cell holds the
            // instructions.
            m_xlFile.MergeCells(nStartRow, 1, nEndRow, nNumCols);
            String sInstMessage = string.Empty;
            if (bInstallation)
            {
                sInstMessage = "GENERAL INSTRUCTIONS: \n1. DO NOT DELETE ROWS 1-10 OR THE LAST ROW \n2. DO NOT DELETE COLUMNS A-C OR THE LAST COLUMN" +
                    "\n \n TO ADD NEW INSTALLATION BULKS: \n1. INSERT A ROW ABOVE THE \"LAST ROW\" " +
                    "\n2. SET THE ACTION FIELD FOR THE NEW ROW TO \"NEW\"\n3. SPECIFY THE USERTAG NUMBER OF ASSOCIATED EQUIPMENT OR PLANT BULK" +
                    "\n4. ENTER THE DATA FOR THE INSTALLATION BULK\n\nCopyright (c) 2001-2020 by Example Corp. All rights reserved.";
            }
            else if (string.Compare(strModel, "AREAS", true) == 0)
            {
                sInstMessage = "GENERAL INSTRUCTIONS: \n1. DO NOT DELETE ROWS 1-10 OR THE LAST ROW \n2. DO NOT DELETE ANY COLUMNS " +
                                "\n \n TO ADD NEW AREAS: \n1. INSERT A ROW ABOVE THE \"LAST ROW\"" +
                                "\n2. SET THE ACTION FIELD FOR THE NEW ROW TO \"NEW\"" +
                                "\n3. SPECIFY THE AREA NAME AND PARENT REPORT GROUP" +
                                "\n4. ENTER OTHER AREA DATA" +
                                "\n\n" +
                                "TO CHANGE AREA DIMENSIONS OR COORDINATES:" +
                                "\n1. SET THE ACTION FIELD FOR THE AREA TO \"CHANGE\"" +
                                "\n2. CHANGE THE VALUES IN THE AREA DIMENSIONS OR COORDINATES COLUMNS" +
                                "\n\n**NOTE**:" + 
                                "\nTHE \"CHANGE\" ACTION IS APPLICABLE ONLY TO THE AREA DIMENSIONS AND COORDINATES. IT CANNOT BE USED TO CHANGE THE AREA TITLE, REPORT GROUP, OR AREA TYPE." +
                                "\n\nCopyright (c) 2001-2020 by Example Corp. All rights reserved.";
            }
            else
            {
                sInstMessage = "GENERAL INSTRUCTIONS: \n1. DO NOT DELETE ROWS 1-10 OR THE LAST ROW" +
                    "\n2. DO NOT DELETE COLUMNS A-F OR THE LAST COLUMN" +
                    "\n \n TO ADD NEW ITEMS: \n1. INSERT A ROW ABOVE THE \"LAST ROW\" " +
                    "\n2. SET THE ACTION FIELD FOR THE NEW ROW TO \"NEW\" \n3. SPECIFY ITEM DESCRIPTION AND PARENT AREA " +
                    "\n4. SPECIFY OTHER INPUT DATA FOR THE NEW ITEM" +
                    "\n\nTO MODIFY INPUT FIELDS TO SUIT USER NEEDS: " +
                    "\n1. USER MAY DELETE, HIDE OR MOVE ANY COLUMN AFTER COLUMN F" +
                    "\n2. WHEN MOVING COLUMNS, INSERT COLUMNS BEFORE THE \"LAST COLUMN\"" +
                    "\n\nCopyright (c) 2001-2020 by Example Corp. All rights reserved.";
            }
            m_xlFile.SetCellFromString(nStartRow, 1, sInstMessage);
            m_xlFile.SetCellFormat(nStartRow, 1, nEndRow, nNumCols, m_InstructStyle);

            // A link back to CONTENTS!A1, two rows below the instructions.
            m_xlFile.SetCellFromString(nEndRow + 2, 1, "CONTENTS");
            m_xlFile.SetCellFormat(nEndRow + 2, 1, nEndRow + 2, 2, m_HyperLink);
            THyperLink hLinkWksht = new THyperLink(THyperLinkType.CurrentWorkbook, "", "Back to contents", "", "'CONTENTS'!A1");
            m_xlFile.AddHyperLink(new TXlsCellRange(nEndRow + 2, 1, nEndRow + 2, 1), hLinkWksht);

            if (bInstallation)
            {
                // Only the instrumentation bulk sheet gets pivot data; the pivot anchor is placed
                // beside the instruction block, at its first row in column H.
                if (string.Compare(m_xlFile.GetSheetName(sStartSheet), "Instrumentation bulk items", true) == 0)
                {
                    CreatePivotData();
                    m_nPivotRow = nStartRow;
                    m_nPivotCol = nNumCols + 2;
                }
            }


            // Panes freeze above the first data row and to the left of the column after the frozen
            // set; AREAS freezes rows only.
            int nFrozenColIdx = strCols.Length + 2;
            if (string.Compare(strModel, "AREAS", true) == 0)
                nFrozenColIdx = 1;

            m_xlFile.FreezePanes(new TCellAddress( nHeaderRow, nFrozenColIdx));
        }

        /// <summary>
        /// Builds the object lists for each sheet. All areas, or only the selected ones, go under
        /// 'AREAS'; unless m_bNewOption is set, each component of those areas goes under its model
        /// name and its installation bulks under their sheet names. It also fills m_nAreaCmpMap and
        /// reports missing or duplicate user tags through m_Err. It returns true on every path.
        /// </summary>
        private bool GetModelProjectObjects(ref Dictionary<String, ICObjects> m_nModelDictionary, ref Dictionary<String, String> m_nAreaCmpMap)
        {
            string strModelName = string.Empty;
            int bValid = 0;
            Boolean bHasUserTag = false;
            object objModel = null, objObjectName = null, objProject = m_Proj;
            object clAreaClass = icObjectClassType.icClassProjectArea, clClassId = icObjectClassType.icClassProjectComponent;

            ICObjects icAreaObjects = new ICObjects();
            // Holds each user tag already seen, so later components with the same tag are flagged
            // as duplicates.
            List<string> missingUsertagList = new List<string>();

            Slot icSlot = new Slot();

            ICObjects icAllAreaObjects = ((ICObjects)m_Proj.Areas);
            // When whole models are exported every area goes on the AREAS sheet; in selected-area
            // mode only the chosen areas are added, at the end.
            if (!m_bImportSelectedAreas)
            {
                m_nModelDictionary.Add("AREAS", icAllAreaObjects);
            }

            // Every project area is visited; in selected-area mode those not chosen are skipped.
            foreach (ICObject icAreaObject in icAllAreaObjects)
            {
                objObjectName = icAreaObject.ObjectName;

                if (m_bImportSelectedAreas)
                {
                    if (!m_nAreaList.Keys.Contains((string)icAreaObject.ObjectName))
                        continue;
                    icAreaObjects.Add(icAreaObject);
                }
                // The area is opened so its components can be read below and so it can serve as
                // their parent.
                icAreaObject.Open(ref objObjectName, ref clAreaClass, ref objProject, ref objModel);

                if (m_bNewOption)
                {
                    //nothing
                }
                else
                {
                    ICObjects icCompObjects = ((ICObjects)icAreaObject.ProjectComponents);
                    // Components are read with indexes 1 to Count and reopened with their area as
                    // parent.
                    for (int i = 1; i <= icCompObjects.Count; i++)
                    {
                        ICObject icProjCompObject = ((ICObject)icCompObjects.Item(i));
                        icSlot.Clear();

                        object ParentArea = icAreaObject;

                        bHasUserTag = false;
                        ICObjects icUserTagObjs = null;
                        objObjectName = icProjCompObject.ObjectName;
                        icProjCompObject.Open(ref objObjectName, ref clClassId, ref ParentArea, ref objModel);
                        strModelName = (String)icProjCompObject.Model;

                        // Yard pipe components only get a warning; they get no row, no area
                        // mapping and no user tag check.
                        if (strModelName == "BPIPYARD PIPE" || strModelName == "BCIVYARD PIPE")
                        {
                            icSlot.Value = icProjCompObject["CpUserTag"];
                            m_Err.AddWarning(icProjCompObject.Name, strModelName, icAreaObject.Name, icSlot.Value.ToString(), "The yard piping component is deprecated. No data will be exported.");
                            icSlot.Clear();
                            continue;
                        }
						if (m_bImportSelectedAreas)
						{
							// Any model name starting with C and longer than one letter is grouped
							// under the single sheet C.
							if (strModelName.StartsWith("C") && strModelName.Length > 1)
								strModelName = "C";
							// In selected-area mode each new model found is added with its
							// description from the main form's model list, unless CanAddModel
							// rejects it. Otherwise, components of models not in the caller's list
							// are skipped.
							if (!m_nModelList.ContainsKey(strModelName) && CanAddModel(strModelName))
							{
								m_nModelList.Add(strModelName, m_MainForm.IcarusModels[strModelName]);
							}
						}
						else
						{
							if (strModelName.StartsWith("C") && strModelName.Length > 1)
								strModelName = "C";
							if (!m_nModelList.Keys.Contains(strModelName))
								continue;
						}

                        // In selected-area mode, components of rejected models are skipped.
                        if ((m_bImportSelectedAreas && CanAddModel(strModelName)) || !m_bImportSelectedAreas)
                        {

                            // Maps the component object name to its area's name, which fills the
                            // area column of every component row.
                            m_nAreaCmpMap[icProjCompObject.ObjectName] = icAreaObject.Name;

                            // User tags are compared as strings.
                            icSlot.Value = icProjCompObject["CpUserTag"];
                            bValid = icSlot.IsValid;
                            if (bValid != 0)
                            {
                                bHasUserTag = true;
                            }
                            bool bDupUserTag = false;
                            if (bHasUserTag)
                            {
                                if (missingUsertagList.Contains(icSlot.Value.ToString()))
                                {
                                    bDupUserTag = true;
                                }
                            }

                            // Called for every component; outside installation mode
                            // m_nBulkDictionary is empty and the call returns false.
                            bool bHasBulks = GetAsscInstallationBulks(icProjCompObject, ref m_nModelDictionary);
                            // In installation mode, a duplicate or missing user tag is an error,
                            // which blocks saving, when the component has bulks, and a warning
                            // otherwise. Outside installation mode, only duplicates are warned
                            // about.
                            if (m_bInstallation)
                            {
                                if (bHasUserTag)
                                {
                                    if (bDupUserTag)
                                    {
                                        if (bHasBulks)
                                            m_Err.AddError(icProjCompObject.Name, strModelName, icAreaObject.Name, icSlot.Value.ToString(), "Duplicate Usertag found. Component and Installation bulks cannot be exported.");
                                        else
                                            m_Err.AddWarning(icProjCompObject.Name, strModelName, icAreaObject.Name, icSlot.Value.ToString(), "Duplicate Usertag found. Fix Usertag in spreadsheet before import.");
                                    }
                                    else
                                    {
                                        missingUsertagList.Add(icSlot.Value.ToString());
                                    }
                                }
                                else
                                {
                                    if (bHasBulks)
                                        m_Err.AddError(icProjCompObject.Name, strModelName, icAreaObject.Name, "", "No Usertag found. Component and Installation bulks cannot be exported.");
                                    else
                                        m_Err.AddWarning(icProjCompObject.Name, strModelName, icAreaObject.Name, "", "No Usertag found. Add Usertag in spreadsheet before import.");
                                }
                            }
                            else
                            {
                                if (bHasUserTag)
                                {
                                    if (bDupUserTag)
                                        m_Err.AddWarning(icProjCompObject.Name, strModelName, icAreaObject.Name, "", "Duplicate Usertag found. Fix usertag in spreadsheet before import.");
                                    else
                                        missingUsertagList.Add(icSlot.Value.ToString());
                                }
                            }
                            // The component is added to its model's list even when a tag problem
                            // was reported.
                            if (m_nModelDictionary.ContainsKey(strModelName))
                            {
                                m_nModelDictionary.TryGetValue(strModelName, out icUserTagObjs);

                                icUserTagObjs.Add(icProjCompObject);
                                m_nModelDictionary[strModelName] = icUserTagObjs;
                            }
                            else
                            {
                                icUserTagObjs = new ICObjects();
                                icUserTagObjs.Add(icProjCompObject);
                                m_nModelDictionary.Add(strModelName, icUserTagObjs);
                            }
                        }
                    }
                }
            }

            if (m_bImportSelectedAreas)
                m_nModelDictionary.Add("AREAS", icAreaObjects);

            return true;
        }

        /// <summary>
        /// For each bulk class, opens the bulk object of that class under icParent by the parent's
        /// object name and appends it to the list of the matching sheet. Objects that fail to open
        /// and entry-set objects with no entries are left out. Returns true when at least one bulk
        /// was added.
        /// </summary>
        private bool GetAsscInstallationBulks(ICObject icParent, ref Dictionary<string, ICObjects> m_nIBDictionary)
        {
            object objModel = null;
            object objObjectName = null;
            object objClassType = null;
            object objParent = icParent;
            ICObjects icIBObjects;
            String sSheetName = string.Empty;

            Boolean IsIBExists = false;
            // Every bulk class is tried for each component; classes the component does not have
            // fail to open and are skipped.
            foreach (icObjectClassType icBulkObjs in m_nBulkDictionary.Keys)
            {
                icIBObjects = null;
                objObjectName = icParent.ObjectName;
                objClassType = icBulkObjs;
                sSheetName = m_nBulkDictionary[icBulkObjs];
                ICObject icIBObj = new ICObject();
                if (icIBObj.Open(ref objObjectName, ref objClassType, ref objParent, ref objModel) == 0)
                    continue;

                if (IsEntrySetClass(objClassType))
                {
                    ICObjects Entries = (ICObjects)(icIBObj.Entries);
                    if (Entries.Count == 0)
                    {
                        continue;
                    }
                }

                if (m_nIBDictionary.ContainsKey(sSheetName))
                {
                    m_nIBDictionary.TryGetValue(sSheetName, out icIBObjects);
                    icIBObjects.Add(icIBObj);
                    m_nIBDictionary[sSheetName] = icIBObjects;
                }
                else
                {
                    icIBObjects = new ICObjects();
                    icIBObjects.Add(icIBObj);
                    m_nIBDictionary.Add(sSheetName, icIBObjects);
                }
                IsIBExists = true;
            }
            return IsIBExists;
        }

        /// <summary>
        /// Reads attribute sets from temporary objects: a 'DUMMY AREA' in the project for AREAS,
        /// and a 'DUMMY COMP' of each listed model inside it. In installation mode it also creates
        /// one dummy bulk per bulk class under a dummy component of the first model. Each temporary
        /// object is deleted after its attributes are read, and the dummy area at the end.
        /// </summary>
        private void GetModelAttributes(ref Dictionary<String, As> m_nAttrDictionary)
        {
            object objCmpClass = icObjectClassType.icClassProjectComponent;
            object objAreaClass = icObjectClassType.icClassProjectArea;
            object objProject = m_Proj;
            // Names of the temporary area and component.
            object sDummyArea = "DUMMY AREA", sDummyModel = "DUMMY COMP";
            object objModel = null;
            object objArea = null;

            As icAttrs = null;
            ICObject icTempICObj = new ICObject();
            ICObject icTempAreaObj = new ICObject();

            //Get AREAS attributes
            icTempAreaObj.Create(ref sDummyArea, ref objAreaClass, ref objProject, ref objModel);
            // The AREAS attribute set is always added, even when no models are listed.
            icAttrs = ((As)icTempAreaObj.As);

            m_nAttrDictionary.Add("AREAS", icAttrs);

            //Get  component  attributes
            if (m_nModelList.Count() > 0)
            {
                objArea = icTempAreaObj;
                foreach (String strModel in m_nModelList.Keys)
                {
                    objModel = strModel;
                    // A model whose dummy cannot be created gets no attribute entry and therefore
                    // no sheet.
                    if (icTempICObj.Create(ref sDummyModel, ref objCmpClass, ref objArea, ref objModel) == 0)
                        continue;

                    icAttrs = ((As)icTempICObj.As);

					m_nAttrDictionary.Add(strModel, icAttrs);

                    // Deleted right after reading, so the next model starts with a new dummy.
                    icTempICObj.Delete();
                }

                //Get installation attributes
                objModel = m_nModelList.First().Key;
                // The first listed model hosts the dummy component under which the dummy bulks are
                // created.
                if (m_bInstallation)
                {
                    if (icTempICObj.Create(ref sDummyModel, ref objCmpClass, ref objArea, ref objModel) == 0)
                    {
                        icTempAreaObj.Delete();
                        return;
                    }

                    object objCmp = icTempICObj;
                    object objBulkClass = null;
                    object objBulkModel = null;
                    object objBulkName = null;
                    ICObject icDummy = new ICObject();
                    // Each bulk's attributes are stored under its sheet name, the same key
                    // GetAsscInstallationBulks uses for the objects.
                    foreach (icObjectClassType BulkClass in m_nBulkDictionary.Keys)
                    {
                        objBulkClass = BulkClass;
                        objBulkName = m_nBulkDictionary[BulkClass];
                        icDummy.Create(ref objBulkName, ref objBulkClass, ref objCmp, ref objBulkModel);
                        icAttrs = ((As)icDummy.As);
                        m_nAttrDictionary.Add(m_nBulkDictionary[BulkClass], icAttrs);
                        icDummy.Delete();
                    }
                    icDummy = null;
                    icTempICObj.Delete();
                }
            }
            else
            {
                m_Err.AddWarning("", "", "", "", "No project components in the selected area(s) could be exported. Only 'AREAS' worksheet was be created.");
            }
            icTempICObj = null;
            icTempAreaObj.Delete();
            icTempAreaObj = null;
        }

        /// <summary>
        /// Maps each installation bulk class to its worksheet name; the names also serve as keys in
        /// the object and attribute dictionaries and are matched by IsNBEntrySet.
        /// </summary>
        private void GetInstallBulkList()
        {
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkAdjustment] = "Material and Manhour Adj";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkSetAddition] = "Material and Manhour additions";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkPipeGeneral] = "Pipe bulk general specs";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkSetPipeItem] = "Pipe bulk item details";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkSetDuct] = "Duct bulk items";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkCivil] = "Civil bulk items";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkSteel] = "Steel bulk items";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkElectrical] = "Electrical bulk items";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkSetInstrumentation] = "Instrumentation bulk items";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkInsulation] = "Insulation bulk items";
            m_nBulkDictionary[icObjectClassType.icClassInstallBulkPaint] = "Paint bulk items";
        }
        /// <summary>
        /// The four entry-set classes, whose objects hold entries that are written one per row;
        /// IsNBEntrySet checks the same four by sheet name.
        /// </summary>
        private bool IsEntrySetClass(object objClassId)
        {
            icObjectClassType ObjClassId = (icObjectClassType)objClassId;
            if (ObjClassId == icObjectClassType.icClassInstallBulkSetDuct)
                return true;
            else if (ObjClassId == icObjectClassType.icClassInstallBulkSetInstrumentation)
                return true;
            else if (ObjClassId == icObjectClassType.icClassInstallBulkSetPipeItem)
                return true;
            else if (ObjClassId == icObjectClassType.icClassInstallBulkSetAddition)
                return true;

            return false;
        }
        /// <summary>
        /// Creates a two-sheet workbook, CONTENTS and a hidden ScrollData, and sets R1C1 formula
        /// style so that validation formulas with RC[n] references parse. The fixed scroll lists
        /// and all styles are made here, so every field they read must already have been set by
        /// Write.
        /// </summary>
        private bool Flexcel_Initialize()
        {
            try
            {
                m_xlFile = new XlsFile();
                // Sheet 1 becomes CONTENTS and sheet 2 ScrollData; model sheets are later inserted
                // before ScrollData.
                m_xlFile.NewFile(2, TExcelFileFormat.v2010);

                m_xlFile.AllowOverwritingFiles = true;
                m_xlFile.OptionsCheckCompatibility = false;

                m_xlFile.ActiveSheet = 1;
                m_xlFile.SheetName = "CONTENTS";
                m_xlFile.ActiveSheet = 2;
                m_xlFile.SheetName = "ScrollData";
                m_xlFile.SheetVisible = TXlsSheetVisible.Hidden;

                m_xlFile.FormulaReferenceStyle = TReferenceStyle.R1C1;
                m_xlFile.OptionsR1C1 = true;

                CreateActionListName("ACTION_SCROLL");
                CreateStyles();
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens m_strFilePath in the Excel instance held in m_App, keeps Excel hidden, and stores
        /// the workbook in m_Wbk for xl_Exit. m_App must be set first, as IsExcelPresent does.
        /// </summary>
        private bool xl_Initialize()
        {
            // ExcelApplication
            try
            {
                Application xlApp = (Application)m_App;
                Workbook workbooks = xlApp.Workbooks.Open(
                    m_strFilePath,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing);

                m_Wbk = workbooks;
                xlApp.Visible = false;
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves m_Wbk to strFile as .xlsx when a path is given and closes it without saving again.
        /// It then shows Excel if other workbooks remain open, or quits Excel. Alerts are turned
        /// off first so SaveAs overwrites without a prompt, and the collect and finalizer wait let
        /// the released interop wrappers be freed.
        /// </summary>
        private void xl_Exit(string strFile)
        {
            object Missing = Type.Missing;
            Application xlApp = (Application)m_App;
            Workbook xlWork = (Workbook)m_Wbk;

            try
            {
                xlApp.DisplayAlerts = false;
                if (xlWork != null)
                {

                    // An empty path closes the workbook without SaveAs.
                    if (string.Compare(strFile, "", true) != 0)
                        xlWork.SaveAs(strFile, Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook,
                                        Missing, Missing, false, Missing,
                                        Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                                        Missing, Missing, Missing, Missing, Missing);
                    xlWork.Close(false, Missing, Missing);
                    xlWork = null;
                }

                if (xlApp.Workbooks.Count > 0)
                    xlApp.Visible = true;
                else
                    xlApp.Quit();
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
                if (xlApp != null)
                    xlApp.Quit();
                return;
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();

            xlWork = null;
            xlApp = null;
            m_DefWSh = null;
            m_Wbk = null;
            m_App = null;
        }

        /// <summary>
        /// Makes the current product in the current user's registry key match
        /// MainForm.m_strProductName, then starts the COM system, logs in and opens the project and
        /// scenario given to the constructor. A registry failure only shows a message box; a COM
        /// failure is recorded and returns false.
        /// </summary>
        private bool ic_Initialize()
        {
            try
            {
                Object vLocation = null, vName = m_strProject, vScenario = m_strScenario, vSaveLog = false;
                Int32 LoginStatus = 0;
                // Determine if the Icarus registry key exits and then check for the correct current product
                Microsoft.Win32.RegistryKey IcarusKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\BelneLia\\Aspen Icarus Products\\40.0\\", true);

                if (IcarusKey != null)
                {
                    try
                    {
                        string str = (string)IcarusKey.GetValue("Current Product");
                        // The value is written only when the stored one differs.
                        if (MainForm.m_strProductName != str)
                        {
                            IcarusKey.SetValue("Current Product", MainForm.m_strProductName);
                        }
                        IcarusKey.Close();
                        IcarusKey = null;
                    }
                    catch (Exception err)
                    {
                        System.Windows.Forms.MessageBox.Show(err.Message);
                    }
                }

                m_Sys     = new icSystem();
                m_Proj    = new Project();
                m_Sys.Initialize();
                m_Sys.Login("ExampleUser", out LoginStatus);
                m_Sys.KeyCode = "YOUR-KEY-CODE";
                vLocation = m_Sys;
                // Units are loaded once the project is open.
                m_Proj.Open(ref vLocation, ref vName, ref vScenario, ref vSaveLog);
                m_Proj.LoadUnits();
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
                return false;
            }
            return true;
        }

        private bool PreCheck(List<string> strList)
        {
            return true;
        }
        
        /// <summary>
        /// Fills the leftmost ScrollData columns with fixed lists and names each range:
        /// ACTION_SCROLL in column 1, AREA_ACTION_SCROLL in 2, SCROLL_CURRENCY in 3,
        /// SCROLL_CUSTOMSPEC in 4 when there are custom specs, and then the instrument lists in
        /// installation mode. Lists made later by CreateScrollName go in the first column past
        /// these.
        /// </summary>
        private void CreateActionListName(string strName)
        {
            // Scroll lists must be written on ScrollData, so it is made active first.
            m_xlFile.ActiveSheetByName = "ScrollData";
            int iWrkSheetIdx = m_xlFile.GetSheetIndex("ScrollData");
            int iCol = 0;
            try
            {
                int col = 1;
                String[] rowVal = ACTION_MODE;

                for (iCol = 0; iCol < rowVal.Length; iCol++)
                    m_xlFile.SetCellFromString(iCol + 1, col, rowVal[iCol]);

                // The named range runs from row 1 to the list length in one column; four action
                // modes give rows 1 to 4.
                TXlsNamedRange rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, 1, col, rowVal.Length , col, 0);
                m_xlFile.SetNamedRange(rgName);

                col++;
                for (iCol = 0; iCol < AREA_ACTION_MODE.Count(); iCol++)
                    m_xlFile.SetCellFromString(iCol + 1, col, AREA_ACTION_MODE[iCol]);

                strName = "AREA_ACTION_SCROLL";
                rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, 1, col, AREA_ACTION_MODE.Count(), col, 0);
                m_xlFile.SetNamedRange(rgName);

                col++;
                int iRow = 0;
                // One currency code per row in the third column.
                foreach (string currencyUnit in m_CurrencyList)
                {
                    m_xlFile.SetCellFromString(iRow + 1, col, currencyUnit);
                    iRow++;
                }

                strName = "SCROLL_CURRENCY";
                rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, 1, col, m_CurrencyList.Count, col, 0);
                m_xlFile.SetNamedRange(rgName);

                col++;
                if (bCustomSpecs)
                {
                    iRow = 0;
                    foreach (string customSpec in m_CustomSpecsList)
                    {
                        m_xlFile.SetCellFromString(iRow + 1, col, customSpec);
                        iRow++;
                    }

                    strName = "SCROLL_CUSTOMSPEC";
                    rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, 1, col, m_CustomSpecsList.Count, col, 0);
                    m_xlFile.SetNamedRange(rgName);
                    col++;
                }

                if (m_bInstallation)
                    CreateInstrScrolls(col);
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
            }
        }

        /// <summary>
        /// Attaches to a running Excel instance, or starts one if none is found; if neither works,
        /// both exceptions are recorded.
        /// </summary>
        private bool IsExcelPresent()
        {
            try
            {
                this.m_App = (Application)Marshal.GetActiveObject("Excel.Application");
            }
            catch (Exception eX)
            {
                try
                {
                    this.m_App = new Application();
                }
                catch (Exception eXx)
                {
                    m_Err.AddException(eX.Source, eX.Message);
                    m_Err.AddException(eXx.Source, eXx.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes an attribute's drop-down list into the next empty column of ScrollData and names
        /// it strScroll, unless that name already exists. ArAreaType uses AREA_TYPES, an attribute
        /// with default text gets that text as its only entry, and any other attribute gets its
        /// scroll options flattened by GetScrollList. It leaves ScrollData active.
        /// </summary>
        private bool CreateScrollName(IAttribute icAttr, String strScroll)
        {
            String scrNm = strScroll;
            bool bExists = false;
            int iFstCol = 0;

            XlsFile xlsFl = this.m_xlFile;
            xlsFl.ActiveSheetByName = "ScrollData";
            int iWrkSheetIdx = xlsFl.GetSheetIndex("ScrollData");
            // A name already in the workbook means the list was written for an earlier attribute
            // with the same scroll number.
            int iNameIdx = xlsFl.FindNamedRange(scrNm, 0);

            if (iNameIdx >= 0)
            {
                bExists = true;
            }
            // Next free column on ScrollData, so each new list sits to the right of all earlier
            // ones.
            iFstCol = xlsFl.GetColCount(iWrkSheetIdx);
            iFstCol = iFstCol + 1;

            if (!bExists)
            {
                int iRow = 1;
                // ArAreaType has a fixed list that replaces its own scroll options.
                if (String.Compare(icAttr.Name, "ArAreaType", true) == 0)
                {
                    do
                    {
                        xlsFl.SetCellFromString(iRow, iFstCol, AREA_TYPES[iRow - 1]);
                        iRow++;
                    }
                    while (iRow <= AREA_TYPES.Count());
                }
                else if (icAttr.DefText != null && string.Compare(icAttr.DefText, "") != 0)
                {
                    xlsFl.SetCellFromString(iRow, iFstCol, icAttr.DefText);
                }
                else
                {
                    SOs Scrolls = ((SOs)icAttr.SOs);
                    GetScrollList(Scrolls, iFstCol, ref iRow);
                }

                // iRow ends one past the last entry, so it is stepped back: six area types leave
                // iRow at 7, and the range covers rows 1 to 6. With no entries it stays 1 and
                // names a single empty cell.
                if (iRow > 1)
                    iRow = iRow - 1;

                TXlsNamedRange rgName = new TXlsNamedRange(scrNm, 0, iWrkSheetIdx, 1, iFstCol, iRow, iFstCol, 0);
                xlsFl.SetNamedRange(rgName);
            }
            return true;
        }

        /// <summary>
        /// Works like CreateScrollName but writes the fixed AREA_SUPPRESS_BULKS_OPTIONS entries,
        /// giving a two-row range.
        /// </summary>
        private bool CreateScrollForSuppressDefaultSlot(String strScroll)
        {
            String scrNm = strScroll;
            bool bExists = false;
            int iFstCol = 0;

            XlsFile xlsFl = this.m_xlFile;
            xlsFl.ActiveSheetByName = "ScrollData";
            int iWrkSheetIdx = xlsFl.GetSheetIndex("ScrollData");
            int iNameIdx = xlsFl.FindNamedRange(scrNm, 0);

            if (iNameIdx >= 0)
            {
                bExists = true;
            }
            iFstCol = xlsFl.GetColCount(iWrkSheetIdx);
            iFstCol = iFstCol + 1;

            if (!bExists)
            {
                int iRow = 1;
                
                do
                {
                    xlsFl.SetCellFromString(iRow, iFstCol, AREA_SUPPRESS_BULKS_OPTIONS[iRow - 1]);
                    iRow++;
                }
                while (iRow <= AREA_SUPPRESS_BULKS_OPTIONS.Count());


                if (iRow > 1)
                    iRow = iRow - 1;

                TXlsNamedRange rgName = new TXlsNamedRange(scrNm, 0, iWrkSheetIdx, 1, iFstCol, iRow, iFstCol, 0);
                xlsFl.SetNamedRange(rgName);
            }
            return true;
        }

        /// <summary>
        /// Writes the entries of icScrolls down column nLastCol, starting at nRow, and descends
        /// into sub-scrolls depth first so nested options come out as one flat list. A scroll with
        /// a sub-scroll adds only its sub-entries. nRow ends one past the last entry. Reassigning
        /// icScrolls does not change the collection the loop is enumerating.
        /// </summary>
        private void GetScrollList(SOs icScrolls, int nLastCol, ref int nRow)
        {
            m_xlFile.ActiveSheetByName = "ScrollData";
            foreach (SO icScroll in icScrolls)
            {
                if (icScroll.HasSubScroll == 1)
                {
                    icScrolls = ((SOs)icScroll.SubScroll);
                    GetScrollList(icScrolls, nLastCol, ref nRow);
                }
                else
                {
                    m_xlFile.SetCellValue(nRow, nLastCol, icScroll.Entry);
                    nRow = nRow + 1;
                    continue;
                }
            }
        }


        /// <summary>
        /// A positive number gives SCROLL_&lt;number&gt;, so 57 gives SCROLL_57. Zero or less draws
        /// from a counter that starts at 10001, so the first such attribute gets SCROLL_10001, the
        /// next SCROLL_10002, and each gets its own list.
        /// </summary>
        private void GenerateScrollName(out String strScroll, int nNumber)
        {
            if (nNumber > 0)
            {
                strScroll = "SCROLL" + "_" + nNumber;
            }
            else
            {
                if (nUserNumber == -1)
                    nUserNumber = 10000;
                nUserNumber++;
                strScroll = "SCROLL" + "_" + nUserNumber;
            }
        }

        /// <summary>
        /// Builds the lookup tables behind the instrument drop-downs in WriteHeaderSlots, starting
        /// at column nStartCol of ScrollData. Process variable codes and names come first, then the
        /// allowed sensor types per variable, then the sensor elements per variable and sensor
        /// type, then a table from sensor type to four list names, and finally a temperature
        /// lookup. Every list gets a named range so that INDIRECT can reach it by a name computed
        /// in the cell formula.
        /// </summary>
        private void CreateInstrScrolls(int nStartCol)
        {
            string strName = string.Empty;
            string strOffsetRef = string.Empty;
            string strOffsetRef1 = string.Empty;
            object missingVal = Missing.Value;

            XlsFile xlsFl = this.m_xlFile;
            int iWrkSheetIdx = xlsFl.GetSheetIndex("ScrollData");

            // The two arrays run in parallel: code P at index 0 goes with PRESS, and T at index 2
            // with TEMP.
            string[] arInstPrcVar = new string[] { "PRESS", "DPRES", "TEMP", "FLOW", "LEVEL", "ANALY", "SPEED", "SOLEN", "XMOTION", "POSN", "WEIGHT", "CONDUCTIVE", "HANDAC", "BURNER" };
            string[] arInstLookUp = new string[] { "P", "DP", "T", "F", "L", "A", "S", "SL", "X", "PN", "W", "C", "H", "B" };

            // arInstElemType[i] lists the sensor types allowed for variable i, and
            // arInstClassName[i][j] the sensor elements for its j-th sensor type; the loop below
            // indexes one by the other, so their lengths must keep matching.
            string[][] arInstElemType = new string[][] {new string[] {"1", "2", "3", "4","6"},
                                                        new string[] {"1", "2", "4", "6"},
                                                        new string[] {"0", "1", "2", "3", "4", "6"},
                                                        new string[] {"1", "2", "3", "4", "6"},
                                                        new string[] {"1", "2", "3", "4", "6"},
                                                        new string[] {"2", "6"},
                                                        new string[] {"2", "4"},
                                                        new string[] {"6"},
                                                        new string[] {"2", "4"},
                                                        new string[] {"2", "4"},
                                                        new string[] {"2"},
                                                        new string[] {"2"},
                                                        new string[] {"3", "4", "6"},
                                                        new string[] {"4"}};

            string[][][] arInstClassName = new string[][][] {new string[][]{ new string[] {"ST", "FT", "DG"},
                                                                            new string[] {"TN", "TS"},
                                                                            new string[] {""},
                                                                            new string[] { "NS", "CS"},
                                                                            new string[] {""} },

                                                              new string[][]{ new string[] {"NS", "CS"},
                                                                            new string[] {"TN", "TS"},
                                                                            new string[] {"NS", "CS"},
                                                                            new string[] {""} },

                                                              new string[][]{ new string[] {""},
                                                                            new string[] {"TM", "TC"},
                                                                            new string[] {"TC", "FS", "RT", "WB", "SM"},
                                                                            new string[] {""},
                                                                            new string[] {""},
                                                                            new string[] {""} },

                                                              new string[][]{ new string[] {"FG", "RT", "OP"},
                                                                            new string[] {"OP", "NS", "TS", "VX", "MG", "MS", "MR", "UM", "TM", "OS", "RS"},
                                                                            new string[] {""},
                                                                            new string[] {"FS", "TS"},
                                                                            new string[] {""} },

                                                              new string[][]{ new string[] {"LG", "RF", "SP", "BB"},
                                                                            new string[] {"DP", "TF", "DS", "UL", "NL", "RD", "PS"},
                                                                            new string[] {""},
                                                                            new string[] {"DS", "PD", "VS", "CD", "CS"},
                                                                            new string[] {""} },

                                                              new string[][]{ new string[] {"PH", "OH", "O2", "BT", "DN", "CS", "PL", "HD", "C2", "VS", "CL", "FP", "CP", "SD", "FL", "SG", "HV", "GC", "HC", "HS", "H2", "HR", "SO"},
                                                                            new string[] {""} },

                                                              new string[][]{ new string[] { "" },
                                                                            new string[] {  "" } },

                                                              new string[][]{ new string[] {""} },

                                                              new string[][]{ new string[] {  "AX", "RD"},
                                                                            new string[] {"" } },

                                                              new string[][]{new string[]{"VP", "NF"},
                                                                            new string[]{"" } },

                                                              new string[][]{new string[]{"4C", "3C", "6C"}},

                                                              new string[][]{new string[]{""}},

                                                              new string[][]{new string[]{""},
                                                                            new string[]{""},
                                                                            new string[]{""} },

                                                              new string[][]{new string[]{""}}
                                                            };

            // Sensor types that have signal lists; the four arrays below are indexed in parallel
            // with it.
            String[] arInstSignalType = new string[] { "0", "1", "2", "3", "4", "6" };

            string[][] arInstSignalLoc = new string[][] { new string[] { "" },
                                            new string[] { "" },
                                            new string[] {"ELEC", "PNEU" },
                                            new string[] {"PNEU"},
                                            new string[] {""},
                                            new string[] {"ELEC", "PNEU" } };

            string[][] arInstSignalFop = new string[][] { new string[] { "LC" },
                                            new string[] { "LC" },
                                            new string[] { "CC", "LP" },
                                            new string[] { "LC" },
                                            new string[] { "CC", "LP" },
                                            new string[] { "CC", "LP" } };

            string[][] arInstSignalBop = new string[][] { new string[] { "" },
                                            new string[] { "I" },
                                            new string[] { "I", "IC", "RC", "R1", "R2", "R3" },
                                            new string[] { "IC" },
                                            new string[] { "A" },
                                            new string[] { "IC" } };

            string[][] arInstSignalPanAction = new string[][] { new string[] { "" },
                                            new string[] { "" },
                                            new string[] { "", "A1", "A2", "CR", "SQ", "FX", "LR", "ES", "BS" },
                                            new string[] { "" },
                                            new string[] { "", "A1", "A2", "CR", "SQ", "FX", "LR", "ES", "BS" },
                                            new string[] { "", "A1", "A2", "CR", "SQ", "FX", "LR", "ES", "BS" } };

            // Rows of TEMP_SIGNAL_LKP: TM maps to SIGNAL_LOC1 and SIGNAL_FOP1, and TC to
            // SIGNAL_LOC2 and TEMP_SIGNAL_FOP1. The last name is also given to the arExSignalTypes
            // list.
            string[][] arInstTempSigRng = new string[][] { new string[] { "TM", "TC" }, new string[] { "SIGNAL_LOC1", "SIGNAL_LOC2" }, new string[] { "SIGNAL_FOP1", "TEMP_SIGNAL_FOP1" } };
            string[] arExSignalTypes = new string[] { "CI", "JI", "JR" };


            TXlsNamedRange rgName = null;

            // Codes P, DP, T and the rest fill rows 1 to 14 of the first column and form
            // SCROLL_INST_PROCVAR, the process variable drop-down.
            for (int iRow = 0; iRow < arInstLookUp.Count(); iRow++)
                xlsFl.SetCellFromString(iRow + 1, nStartCol, arInstLookUp[iRow]);

            strName = "SCROLL_INST_PROCVAR";
            rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, 1, nStartCol, arInstLookUp.Count(), nStartCol, 0);
            xlsFl.SetNamedRange(rgName);

            // Holds the code column, the first column of the two-column SCROLL_PROCVAR_LKP.
            int nValRow = nStartCol;

            nStartCol = nStartCol + 1;
            for (int iRow = 0; iRow < arInstPrcVar.Count(); iRow++)
                xlsFl.SetCellFromString(iRow + 1, nStartCol, arInstPrcVar[iRow]);

            strName = "SCROLL_PROCVAR_LKP";
            // Two columns wide, so VLOOKUP column 2 gives the variable name for a code.
            rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, 1, nValRow, arInstPrcVar.Count(), nStartCol, 0);
            xlsFl.SetNamedRange(rgName);

            int nElmValRow = 0;
            int iSgnlRow = 0;
            int iFopRow = 0;
            int jRow = 0;

            nStartCol = nStartCol + 1;
            // Sensor types go in one column, one block per variable with a blank row between
            // blocks, each named after its variable: PRESS takes rows 1 to 5 and DPRES rows 7 to
            // 10. Sensor elements go the same way in the next column, named by variable plus
            // sensor type: PRESS1 takes rows 1 to 3 and PRESS2 rows 5 and 6.
            for (int i = 0; i < arInstPrcVar.Count(); i++)
            {
                jRow = 0;
                for (; jRow < arInstElemType[i].Count(); jRow++)
                {
                    xlsFl.SetCellFromString(nElmValRow + jRow + 1, nStartCol, arInstElemType[i][jRow]);
                    iSgnlRow = 0;
                    for (; iSgnlRow < arInstClassName[i][jRow].Count(); iSgnlRow++)
                    {
                        xlsFl.SetCellFromString(iFopRow + iSgnlRow + 1, nStartCol + 1, arInstClassName[i][jRow][iSgnlRow]);
                    }

                    strName = arInstPrcVar[i] + arInstElemType[i][jRow];
                    // Range of this variable's elements for this sensor type; it is a single empty
                    // string where none apply.
                    rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, iFopRow + 1, nStartCol + 1, iFopRow + arInstClassName[i][jRow].Count(), nStartCol + 1, 0);
                    xlsFl.SetNamedRange(rgName);

                    iFopRow = iFopRow + iSgnlRow + 1;
                }
                strName = arInstPrcVar[i];
                rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, nElmValRow + 1, nStartCol, nElmValRow + arInstElemType[i].Count(), nStartCol, 0);
                xlsFl.SetNamedRange(rgName);

                // Leaves one blank row before the next variable's block.
                nElmValRow = nElmValRow + jRow + 1;
            }

            // Skips past the two columns just written; the signal table starts here.
            nStartCol = nStartCol + 2;
            int jFopRow = 0;
            int iLocRow = 0;
            int iBopRow = 0;
            int jPanRow = 0;

            // Each sensor type row holds the type and four names, SIGNAL_TYPEn, SIGNAL_LOCn,
            // SIGNAL_FOPn and SIGNAL_BOPn, which columns 2 to 5 of SCROLL_SIGNAL_LOOKUP return.
            // The names are bound in that order to the lists in the next four columns:
            // arInstSignalLoc, arInstSignalFop, arInstSignalBop and arInstSignalPanAction, with a
            // blank row between blocks.
            for (int i = 0; i < arInstSignalType.Count(); i++)
            {
                xlsFl.SetCellFromString(i + 1, nStartCol, arInstSignalType[i]);
                xlsFl.SetCellFromString(i + 1, nStartCol + 1, "SIGNAL_TYPE" + arInstSignalType[i]);
                xlsFl.SetCellFromString(i + 1, nStartCol + 2, "SIGNAL_LOC" + arInstSignalType[i]);
                xlsFl.SetCellFromString(i + 1, nStartCol + 3, "SIGNAL_FOP" + arInstSignalType[i]);
                xlsFl.SetCellFromString(i + 1, nStartCol + 4, "SIGNAL_BOP" + arInstSignalType[i]);

                jRow = 0;
                for (; jRow < arInstSignalLoc[i].Count(); jRow++)
                    xlsFl.SetCellFromString(jFopRow + jRow + 1, nStartCol + 5, arInstSignalLoc[i][jRow]);
                strName = "SIGNAL_TYPE" + arInstSignalType[i];
                rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, jFopRow + 1, nStartCol + 5, jFopRow + arInstSignalLoc[i].Count(), nStartCol + 5, 0);
                xlsFl.SetNamedRange(rgName);
                jFopRow = jFopRow + jRow + 1;

                jRow = 0;
                for (; jRow < arInstSignalFop[i].Count(); jRow++)
                    xlsFl.SetCellFromString(iLocRow + jRow + 1, nStartCol + 6, arInstSignalFop[i][jRow]);
                strName = "SIGNAL_LOC" + arInstSignalType[i];
                rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, iLocRow + 1, nStartCol + 6, iLocRow + arInstSignalFop[i].Count(), nStartCol + 6, 0);
                xlsFl.SetNamedRange(rgName);
                iLocRow = iLocRow + jRow + 1;

                jRow = 0;
                for (; jRow < arInstSignalBop[i].Count(); jRow++)
                    xlsFl.SetCellFromString(iBopRow + jRow + 1, nStartCol + 7, arInstSignalBop[i][jRow]);
                strName = "SIGNAL_FOP" + arInstSignalType[i];
                rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, iBopRow + 1, nStartCol + 7, iBopRow + arInstSignalBop[i].Count(), nStartCol + 7, 0);
                xlsFl.SetNamedRange(rgName);
                iBopRow = iBopRow + jRow + 1;

                jRow = 0;
                for (; jRow < arInstSignalPanAction[i].Count(); jRow++)
                    xlsFl.SetCellFromString(jPanRow + jRow + 1, nStartCol + 8, arInstSignalPanAction[i][jRow]);
                strName = "SIGNAL_BOP" + arInstSignalType[i];
                rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, jPanRow + 1, nStartCol + 8, jPanRow + arInstSignalPanAction[i].Count(), nStartCol + 8, 0);
                xlsFl.SetNamedRange(rgName);
                jPanRow = jPanRow + jRow + 1;
            }

            strName = "SCROLL_SIGNAL_LOOKUP";
            // Five columns: the type, then the four list names.
            rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, 1, nStartCol, arInstSignalType.Count(), nStartCol + 4, 0);
            xlsFl.SetNamedRange(rgName);
            // The temperature table starts two rows below the six signal rows, at row 8; the extra
            // signal list starts three rows below it and takes rows 11 to 13.
            int i2 = arInstSignalType.Count() + 2;
            for (int k = 0; k < arInstTempSigRng[0].Count(); k++)
            {
                xlsFl.SetCellFromString(i2 + k, nStartCol, arInstTempSigRng[0][k]);
                xlsFl.SetCellFromString(i2 + k, nStartCol + 1, arInstTempSigRng[1][k]);
                xlsFl.SetCellFromString(i2 + k, nStartCol + 2, arInstTempSigRng[2][k]);
            }

            strName = "TEMP_SIGNAL_LKP";
            rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, i2, nStartCol, i2 + arInstTempSigRng[0].Count() - 1, nStartCol + 2, 0);
            xlsFl.SetNamedRange(rgName);

            i2 = i2 + arInstTempSigRng[0].Count() + 1;
            for (int k = 0; k < arExSignalTypes.Count(); k++)
            {
                xlsFl.SetCellFromString(i2 + k, nStartCol, arExSignalTypes[k]);
            }

            // Named TEMP_SIGNAL_FOP1, the last name in arInstTempSigRng, so the temperature lookup
            // can reach this list.
            strName = arInstTempSigRng.Last().Last();
            rgName = new TXlsNamedRange(strName, 0, iWrkSheetIdx, i2, nStartCol, i2 + arExSignalTypes.Count() - 1, nStartCol, 0);
            xlsFl.SetNamedRange(rgName);


        }

        /// <summary>
        /// Removes every occurrence of token, one per recursive call; 'Civil bulk items' becomes
        /// 'Civilbulkitems'.
        /// </summary>
        private void RemoveTokens(ref string str, char token)
        {
            int x = str.IndexOf(token);
            if (x != -1)
            {
                str = str.Remove(x, 1);
                RemoveTokens(ref str, token);
            }
            else
            { }
        }

        /// <summary>
        /// Rejects empty model names and names that, after trimming, start with SD, P, BLDG, Y or
        /// LIB; in selected-area mode such models get no sheet.
        /// </summary>
        private bool CanAddModel(string Model)
        {
            if (Model.Trim().StartsWith("SD") || Model.Trim().StartsWith("P") ||
                 Model.Trim().StartsWith("BLDG") || Model.Trim().StartsWith("Y") || Model.Trim().StartsWith("LIB") || Model.Length == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Lists every model sheet on CONTENTS from row 4, with a running number, the model
        /// description and a link to the sheet's A1, skipping ScrollData, CONTENTS and
        /// Instrument_Scroll_Data. The description is cell A4 of each sheet minus its first seven
        /// characters, the 'Model :' prefix written by WriteDefaultHeaders, so 'Model :Pumps' gives
        /// 'Pumps'.
        /// </summary>
        private void CreateIndexSheet()
        {
            string strScroll = string.Empty;
            string nmWrkSht = string.Empty;
            string strHyperLink = string.Empty;
            int iContentRow = 3;


            int intSheet = m_xlFile.GetSheetIndex("CONTENTS");
            int intAreasSheet = m_xlFile.GetSheetIndex("AREAS");
            m_xlFile.ActiveSheet = intSheet;
            m_xlFile.SetCellFromString(iContentRow, 3, "S.NO");
            m_xlFile.SetCellFromString(iContentRow, 4, "MODELS");
            m_xlFile.SetCellFromString(iContentRow, 5, "LINKS");

            // Widths are in 1/256 of a character, so 11520 is 45 characters.
            m_xlFile.SetColWidth(4, 11520);
            m_xlFile.SetColWidth(5, 11520);

            m_xlFile.SetCellFormat(iContentRow, 3, iContentRow, 5, m_NoteStyleBold);
            // Formats are applied to as many rows as there are sheets, which is a few more than
            // the rows actually listed.
            m_xlFile.SetCellFormat(iContentRow + 1, 3, iContentRow + m_xlFile.SheetCount, 5, m_NoteStyle);
            m_xlFile.SetCellFormat(iContentRow + 1, 5, iContentRow + m_xlFile.SheetCount, 5, m_HyperLink);

            int iRow = 1;

            int iErr = 0;
            object objValue;
            // Sheet indexes run from 1 to SheetCount, and the row counter advances only for listed
            // sheets.
            for (int iSheet = 1; iSheet <= m_xlFile.SheetCount; iSheet++)
            {
                nmWrkSht = m_xlFile.GetSheetName(iSheet);

                if (string.Compare(nmWrkSht, "ScrollData") == 0 ||
                    string.Compare(nmWrkSht, "CONTENTS") == 0 ||
                    string.Compare(nmWrkSht, "Instrument_Scroll_Data") == 0)
                    continue;

                // Reads row 4, column 1 of the sheet with index iSheet.
                objValue = m_xlFile.GetCellValue(iSheet, 4, 1, ref iErr);
                if (objValue != null)
                {
                    strScroll = objValue.ToString();
                    strScroll = strScroll.Remove(0, 7);
                }
                m_xlFile.SetCellFromString(iContentRow + iRow, 3, iRow.ToString());
                m_xlFile.SetCellFromString(iContentRow + iRow, 4, strScroll);
                m_xlFile.SetCellFromString(iContentRow + iRow, 5, nmWrkSht);

                // The sheet name is quoted in the link target, which names with spaces require.
                strHyperLink = "'" + nmWrkSht + "'!A1";
                THyperLink hLink = new THyperLink(THyperLinkType.CurrentWorkbook, "", strScroll, "", strHyperLink);
                m_xlFile.AddHyperLink(new TXlsCellRange(iContentRow + iRow, 5, iContentRow + iRow, 5), hLink);

                hLink = null;
                iRow++;

            }
        }

        /// <summary>
        /// Copies the Instrument_Scroll_Data sheet from the workbook embedded as a resource into a
        /// new hidden last sheet, names its used range INS_PIVOT_DATA, and makes the caller's sheet
        /// active again by name. It is called while the instrumentation bulk sheet is being
        /// written, and that sheet must stay active for the rest of WriteDefaultHeaders.
        /// </summary>
        private void CreatePivotData()
        {
            XlsFile xlsFile = m_xlFile;
            int startSheet = xlsFile.ActiveSheet;
            string sheetName = xlsFile.SheetName;
            string fileName = xlsFile.ActiveFileName;
            Assembly assembly = Assembly.GetExecutingAssembly();

            // The embedded workbook is read from the assembly's manifest resource stream, which is
            // closed at the end.
            Stream stream = assembly.GetManifestResourceStream("SpreadsheetApp.InstrumentationData.xlsx"); 
            XlsFile insDataSheet = new XlsFile();
            insDataSheet.Open(stream);
            int wsIdx = insDataSheet.GetSheetIndex("Instrument_Scroll_Data");
            int finalSheetIdx = xlsFile.SheetCount + 1;

            // An empty sheet is appended after all others and then filled with the source sheet's
            // whole used range, formats included.
            xlsFile.InsertAndCopySheets(0, finalSheetIdx, 1);
            xlsFile.ActiveSheet = finalSheetIdx;

            TXlsCellRange source_range = new TXlsCellRange(1, 1, insDataSheet.GetRowCount(wsIdx), insDataSheet.GetColCount(wsIdx));
            xlsFile.InsertAndCopyRange(source_range, 1, 1, 1, TFlxInsertMode.NoneDown, TRangeCopyMode.All, insDataSheet, wsIdx);
            xlsFile.SheetName = "Instrument_Scroll_Data";
            xlsFile.SheetVisible = TXlsSheetVisible.Hidden;
            TXlsNamedRange rgName = new TXlsNamedRange("INS_PIVOT_DATA", 0, finalSheetIdx, 1, 1, xlsFile.GetRowCount(finalSheetIdx), xlsFile.GetColCount(finalSheetIdx), 0);
            xlsFile.SetNamedRange(rgName);
            xlsFile.AutofitCol(1, 3, false, 1.1f);
            xlsFile.ActiveSheetByName = sheetName;
            insDataSheet = null;
            stream.Close();
       }

        /// <summary>
        /// Releases the COM object until its reference count reaches zero; any failure is ignored.
        /// </summary>
        private void Clean(Object obj)
        {
            try
            {
                for ( int rc = Marshal.ReleaseComObject(obj); rc != 0; rc = Marshal.ReleaseComObject(obj))
                {}
                obj = null;
            }
             catch (Exception)
            {
                obj = null;
            }
        }

        /// <summary>
        /// Adds the formats used on every sheet and stores their indexes: the note style with light
        /// yellow fill and grey borders, its bold and wrapped variants, a hyperlink style, two
        /// heading styles, red, green, yellow and blue border styles for Required codes, a
        /// red-border text style and a black-on-black style for the hidden slot-name row. f is
        /// reused between some formats, so each AddFormat keeps the changes made so far.
        /// </summary>
        private void CreateStyles()
        {

            TFlxFont xf = m_xlFile.GetDefaultFontNormalStyle;
            xf.Name = "Calibri";
            // Size20 is in twentieths of a point, so 200 is 10 point.
            xf.Size20 = 200;
            m_xlFile.SetFont(0, xf);

            TFlxFormat f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Normal, 0), true);

            f.Borders.SetAllBorders(TFlxBorderStyle.Thin, TExcelColor.FromArgb(0xB2B2B2));
            f.Font.Name = "Calibri";
            f.Font.Color = TExcelColor.FromIndex(1);
            f.HAlignment = THFlxAlignment.general;
            f.VAlignment = TVFlxAlignment.bottom;
            f.Indent = 0;
            f.FillPattern.Pattern = TFlxPatternStyle.Solid;
            f.FillPattern.FgColor = TExcelColor.FromArgb(0xFFFFCC);
            m_NoteStyle = m_xlFile.AddFormat(f);

            // Bold variant of the note style; the next format starts from it and turns bold off
            // again.
            f.Font.Style = TFlxFontStyles.Bold;
            m_NoteStyleBold = m_xlFile.AddFormat(f);

            f.Font.Style = TFlxFontStyles.None;
            f.HAlignment = THFlxAlignment.left;
            f.VAlignment = TVFlxAlignment.top;
            f.WrapText = true;
            m_InstructStyle = m_xlFile.AddFormat(f);


            f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Hyperlink, 0), true);

            f.Borders.SetAllBorders(TFlxBorderStyle.Thin, TExcelColor.FromArgb(0xB2B2B2));
            f.HAlignment = THFlxAlignment.general;
            f.VAlignment = TVFlxAlignment.bottom;
            f.Indent = 0;
            f.FillPattern.Pattern = TFlxPatternStyle.Solid;
            f.FillPattern.FgColor = TExcelColor.FromArgb(0xFFFFCC);
            m_HyperLink = m_xlFile.AddFormat(f);

            f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Heading2, 0), true);
            m_HeaderStyle1 = m_xlFile.AddFormat(f);

            f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Heading4, 0), true);
            m_HeaderStyle2 = m_xlFile.AddFormat(f);

            //add red borders
            f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Normal, 0), true);
            f.Borders.SetAllBorders(TFlxBorderStyle.Thin, TExcelColor.FromArgb(0xFF0000));
            f.Font.Name = "Calibri";
            f.Font.Size20 = 200;
            m_ReqStyle = m_xlFile.AddFormat(f);
            // The '@' number format makes cells text; this variant is used for the frozen key
            // columns.
            f.Format = "@";
            m_ReqStyle1 = m_xlFile.AddFormat(f);

            //add green borders
            f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Normal, 0), true);
            f.Borders.SetAllBorders(TFlxBorderStyle.Thin, TExcelColor.FromArgb(0x00FF00));
            f.Font.Name = "Calibri";
            f.Font.Size20 = 200;
            m_GreenStyle = m_xlFile.AddFormat(f);

            //add yellow borders
            f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Normal, 0), true);
            f.Borders.SetAllBorders(TFlxBorderStyle.Thin, TExcelColor.FromArgb(0xFFFF00));
            f.Font.Name = "Calibri";
            f.Font.Size20 = 200;
            m_YellowStyle = m_xlFile.AddFormat(f);

            //add blue borders
            f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Normal, 0), true);
            f.Borders.SetAllBorders(TFlxBorderStyle.Thin, TExcelColor.FromArgb(0x0000FF));
            f.Font.Name = "Calibri";
            f.Font.Size20 = 200;
            m_BlueStyle = m_xlFile.AddFormat(f);

            // hidden row style
            f = m_xlFile.GetStyle(
            m_xlFile.GetBuiltInStyleName(TBuiltInStyle.Normal, 0), true);
            f.Font.Color = TExcelColor.FromArgb(0x000000);
            f.FillPattern.Pattern = TFlxPatternStyle.Solid;
            f.FillPattern.FgColor = TExcelColor.FromArgb(0x000000);
            // Black font on black fill keeps the slot-name row unreadable even if it is unhidden.
            m_HiddenStyle = m_xlFile.AddFormat(f);
        }

        /// <summary>
        /// Calls a public method by name through reflection, using the form's current culture; any
        /// failure is recorded as a validation error and returns false.
        /// </summary>
        private bool InvokeMethodInternational(object target, string name, params object[] args)
        {
            try
            {
                target.GetType().InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.Public, null, target, args, m_MainForm.m_CurCulture);
                return true;
            }
            catch (Exception)
            {
                m_Err.AddException("Range.Validation", "Validation is not added for the range");
                return false;
            }
        }

        /// <param name="range">Range of cells to which value has to be set</param>
        /// <param name="value">Value that needs to be set</param>
        private void SetCellRangeValueFromString(TXlsCellRange range, string value)
        {
            // Both bounds are inclusive, so every cell of the range gets the value.
            for (int row = range.Top; row <= range.Bottom; row++)
            {
                for (int col = range.Left; col <= range.Right; col++)
                {
                    m_xlFile.SetCellFromString(row, col, value);
                }
            }
        }

        /// <summary>
        /// Matches the sheet names of the four entry-set classes from GetInstallBulkList, so that
        /// those sheets count rows per entry rather than per object.
        /// </summary>
        private bool IsNBEntrySet(string strModel)
        {
            bool isSet = false;
            if ( string.Compare(strModel, "Material and Manhour additions") == 0 ||
                    string.Compare(strModel, "Pipe bulk item details") == 0 ||
                    string.Compare(strModel, "Duct bulk items") == 0 ||
                    string.Compare(strModel, "Instrumentation bulk items") == 0)
                isSet = true;

            return isSet;
        }

        /// <summary>
        /// Reads the BPROJID file in the project cache directory, one pipe-separated record per
        /// line, and keeps plot plan slots from records with a numeric reference in field 13.
        /// Reading stops at the first line that does not have exactly 16 fields; a missing file
        /// leaves both dictionaries empty.
        /// </summary>
        private void LoadPlotPlanResults()
        {
            String dataDir = m_MainForm.ProjectCacheDir;
            // A backslash is added only when missing, so the path joins correctly either way.
            if (!dataDir.EndsWith(@"\"))
                dataDir += @"\";
            dataDir += "BPROJID";
            m_PlotPlanResults = new Dictionary<int, Dictionary<string, string>>();
            m_PlotPlanAreaResults = new Dictionary<int, Dictionary<string, string>>();
            if (File.Exists(dataDir))
            {
                using (StreamReader rdr = new StreamReader(dataDir))
                {
                    string line = String.Empty;
                    while ((line = rdr.ReadLine()) != null)
                    {
                        string[] split = line.Split('|');
                        bool bIsArea = false;
                        // Fields used: 2 is the component name, 4 the value, 12 the slot name and
                        // 13 the reference number.
                        if (split.Length == 16)
                        {
                            string strSlotName = split[12].Trim();
                            // Non-numeric references are ignored.
                            int? nReferenceID = ParseInt32FromString(split[13]);
                            if (PLOT_PLAN_SLOTS.Contains(strSlotName) && nReferenceID.HasValue)
                            {
                                String sPropVal = split[4].Trim();
                                // A reference of 0 marks an area record when the component name is
                                // AR followed by a positive number, so 'AR312' gives area 312.
                                // WriteSlotValueToWks looks areas up by report group times 100
                                // plus area reference.
                                if (nReferenceID == 0)
                                {
                                    String strComp = split[2].Trim();
                                    // Substring(2) drops the AR prefix.
                                    if(strComp.StartsWith("AR"))
                                    {
                                        String ss = strComp.Substring(2);
                                        nReferenceID = ParseInt32FromString(ss);
                                        if(nReferenceID.HasValue)
                                        {
                                            if(nReferenceID > 0)
                                                bIsArea = true;
                                        }
                                    }
                                }
                                // Records with reference 0 that are not areas are dropped, and a
                                // later line for the same reference and slot overwrites the
                                // earlier value.
                                if(nReferenceID > 0)
                                {
                                    if(bIsArea)
                                    {
                                        // Area results: adds or overwrites the slot value for this
                                        // area number.
                                        if (m_PlotPlanAreaResults.ContainsKey(nReferenceID.Value))
                                        {
                                            if (m_PlotPlanAreaResults[nReferenceID.Value].ContainsKey(strSlotName))
                                            {
                                                m_PlotPlanAreaResults[nReferenceID.Value][strSlotName] = sPropVal;
                                            }
                                            else
                                            {
                                                m_PlotPlanAreaResults[nReferenceID.Value].Add(strSlotName, sPropVal);
                                            }
                                        }
                                        else
                                        {
                                            Dictionary<string, string> propList = new Dictionary<string, string>();
                                            propList.Add(strSlotName, sPropVal);
                                            m_PlotPlanAreaResults.Add(nReferenceID.Value, propList);
                                        }
                                    }
                                    else
                                    {
                                        if (m_PlotPlanResults.ContainsKey(nReferenceID.Value))
                                        {
                                            if (m_PlotPlanResults[nReferenceID.Value].ContainsKey(strSlotName))
                                            {
                                                m_PlotPlanResults[nReferenceID.Value][strSlotName] = sPropVal;
                                            }
                                            else
                                            {
                                                m_PlotPlanResults[nReferenceID.Value].Add(strSlotName, sPropVal);
                                            }
                                        }
                                        else
                                        {
                                            Dictionary<string, string> propList = new Dictionary<string, string>();
                                            propList.Add(strSlotName, sPropVal);
                                            m_PlotPlanResults.Add(nReferenceID.Value, propList);
                                        }
                                        // Counts footprint rows, which CreateModelWorksheets uses
                                        // to tell whether any results were found.
                                        if (string.Compare(strSlotName, "CpEqpFootPrintX") == 0)
                                            m_nPlotPlanResults++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the reference or the slot is not in the chosen dictionary.
        /// </summary>
        private String GetPlotPlanResult(int nRefID, String strPropName, bool bIsArea = false)
        {
            String strRet = null;
            if(bIsArea)
            {
                if (m_PlotPlanAreaResults.ContainsKey(nRefID))
                {
                    if(strPropName != null)
                        if (m_PlotPlanAreaResults[nRefID].ContainsKey(strPropName))
                            strRet = m_PlotPlanAreaResults[nRefID][strPropName];
                }
            }
            else
            {
                if (m_PlotPlanResults.ContainsKey(nRefID))
                {
                    if (strPropName != null)
                        if (m_PlotPlanResults[nRefID].ContainsKey(strPropName))
                            strRet = m_PlotPlanResults[nRefID][strPropName];
                }
            }

            return strRet;
        }

        /// <summary>
        /// Returns null instead of throwing when the text is null or is not an integer.
        /// </summary>
        Int32? ParseInt32FromString(String input)
        {
            Int32? retVal = null;
            Int32 number;
            if (Int32.TryParse(input, out number))
            {
                retVal = number;
            }

            return retVal;
        }
    }
}
