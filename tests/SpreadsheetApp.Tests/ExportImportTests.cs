/*
 * Drives the main window the way a user would: each test sets its private controls by field name,
 * calls the create or import click handler, and collects the texts of the message boxes that come
 * up. The workbooks written are opened with ClosedXML, checked, edited and imported; a change
 * reaching the project is shown by exporting again and reading that new workbook. Each test gets
 * its own host, so its own copy of the sample project store under host.Dir and its own cache
 * folder with the log. It also gets one window, whose checked nodes and chosen options carry over
 * between the calls within that test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ClosedXML.Excel;
using Xunit;

namespace SpreadsheetApp.Tests
{
    // Export (CWriterFC) and import (CReader) through the window's handlers, as a user works them, on a copy of the sample project.
    // A sheet: row 5 slot names, rows 6-10 Name/Min/Max/Default/Units, data from row 11 to "LAST ROW" (column A).
    public class ExportImportTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test, so every test starts with a
        /// fresh host and window.
        /// </summary>
        readonly TestHost host = new TestHost();
        readonly MainForm form;

        public ExportImportTests()
        {
            form = host.Form();
        }

        public void Dispose()
        {
            // The window is disposed before the host that created it; xUnit calls this after each
            // test, whether it passed or not.
            form.Dispose();
            host.Dispose();
        }

        [Fact]
        public void ComponentsByAreaTreeShowsTheProjectAreas()
        {
            // AreaTree turns on the by-area selection, so the root lists each area with its title
            // as Text and its object name from the store as Name.
            TreeNode root = AreaTree(form);
            Assert.Equal("All Areas", root.Text);
            Assert.Equal(new[] { "REACTION AREA", "SEPARATION AREA" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "AREA-1", "AREA-2" }, root.Nodes.Cast<TreeNode>().Select(n => n.Name));
        }

        [Fact]
        public void EmptySpreadsheetHasContentsAreasModelAndBulkSheets()
        {
            string path = host.File("empty.xlsx");
            // "NB" adds all eleven installation bulk sheets; with the empty option the message is
            // the plain success with no warning.
            Assert.Equal(new[] { "Spreadsheet was created." }, Export(path, new[] { "DCP CENTRIF", "DVT CYLINDER", "PIPE", "C", "NB" }, empty: true));
            string[] bulks = { "Material and Manhour Adj", "Material and Manhour additions", "Pipe bulk general specs", "Pipe bulk item details",
                "Duct bulk items", "Civil bulk items", "Steel bulk items", "Electrical bulk items", "Instrumentation bulk items",
                "Insulation bulk items", "Paint bulk items" };
            string[] sheets = new[] { "AREAS", "DCP CENTRIF", "DVT CYLINDER", "PIPE", "C" }.Concat(bulks).ToArray();
            using (XLWorkbook book = Open(path))
            {
                Assert.Equal(XLWorksheetVisibility.Hidden, book.Worksheet("ScrollData").Visibility);
                // CONTENTS holds one hyperlinked cell per data sheet in column E, keyed here by
                // its text, and the key order must match the sheet order checked next.
                Dictionary<string, string> links = book.Worksheet("CONTENTS").Column("E").CellsUsed().Where(c => c.HasHyperlink)
                    .ToDictionary(c => c.GetString(), c => c.GetHyperlink().InternalAddress);
                Assert.Equal(sheets, links.Keys);
                foreach (string sheet in links.Keys)
                {
                    Assert.Equal("'" + sheet + "'!A1", links[sheet]);
                    IXLWorksheet ws = book.Worksheet(sheet);
                    Assert.Equal(new[] { "SlotNames", "Name", "Min", "Max", "Default", "Units" }, Enumerable.Range(5, 6).Select(r => ws.Cell(r, 1).GetString()));
                    // The frozen slot names start in column B, and their count sets how far right
                    // the range goes: a bulk sheet's two names fill B5:C5, a component sheet's
                    // five fill B5:F5.
                    string frozen = sheet == "AREAS" ? "Action ArAreaSubAreaTitle ArReportGroupTitle ObjectName"
                                  : bulks.Contains(sheet) ? "Action CpUserTag" : "Action CpItemDescription ParentArea CpUserTag ObjectName";
                    Assert.Equal(frozen, string.Join(" ", ws.Range(5, 2, 5, 1 + frozen.Split(' ').Length).Cells().Select(c => c.GetString())));
                    // Row 11 is the first data row, so its Action cell carries the action list;
                    // AREAS has a list of its own.
                    Assert.Equal(sheet == "AREAS" ? "AREA_ACTION_SCROLL" : "ACTION_SCROLL", ListAt(ws, "B11"));
                }
                // G11 is the casing-material column of the component sheet; its list is a defined
                // name whose range must include SS316.
                Assert.Equal("SCROLL_201", ListAt(book.Worksheet("DCP CENTRIF"), "G11"));     // CpCasingMaterial
                Assert.Contains("SS316", book.DefinedName("SCROLL_201").Ranges.Single().Cells().Select(c => c.GetString()));
            }
            Sheets s = Read(path);
            // CONTENTS and ScrollData have no "LAST ROW", so Read leaves them out of the keys and
            // only the data sheets remain.
            Assert.Equal(sheets, s.Keys);                                                    // each a table to "LAST ROW"
            Assert.Equal(new[] { "REACTION AREA", "SEPARATION AREA" }, s.Col("AREAS", "ArAreaSubAreaTitle"));
            // AREAS still lists the project's two areas, while every other sheet has no row beyond
            // its action.
            Assert.All(s.Keys.Skip(1), sheet => Assert.Empty(s[sheet]));
        }

        [Fact]
        public void ExportsProjectDataByArea()
        {
            string byArea = host.File("area.xlsx");
            // Selecting AREA-2 by area: the sheets then follow what that area holds rather than
            // tree nodes picked by component type.
            Assert.Equal(new[] { "Spreadsheet was created." }, Export(byArea, new[] { "AREA-2" }, byArea: true));
            Sheets s = Read(byArea);
            // Skip(1) passes over CONTENTS.
            Assert.Equal(new[] { "AREAS", "DTW TRAYED", "DCP CENTRIF", "DVT CYLINDER", "C" }, s.Names.Skip(1).Take(5));
            Assert.Equal(new[] { "SEPARATION AREA" }, s.Col("AREAS", "ArAreaSubAreaTitle"));
            Assert.Equal(new[] { "P-201" }, s.Col("DCP CENTRIF", "CpUserTag"));
            Assert.Equal(new[] { "8" }, s.Col("DTW TRAYED", "CpFeedTrayNumbers"));               // a list: its first value
            // Bulks come along with the area's components: the steel bulk row belongs to T-201,
            // and the area has no civil bulks.
            Assert.Equal(new[] { "T-201" }, s.Col("Steel bulk items", "CpUserTag"));
            Assert.Empty(s["Civil bulk items"]);
        }

        [Fact]
        public void PlotPlanResultsFillEmptyCellsOrWarnWhenMissing()
        {
            string path = host.File("plot.xlsx");
            Assert.Equal(new[] { "Spreadsheet was created." }, Export(path, new[] { "DCP CENTRIF" }, plotPlan: true));
            Sheets s = Read(path);
            // Get joins the asked slots with "|": the footprint 1.2 comes from the plot plan
            // results into a cell the project left empty.
            Assert.Equal("5|1.2", s.Get("DCP CENTRIF", "P-101", "CpEqpCoordinateX", "CpEqpFootPrintX"));    // X set in the project: kept
            // P-201 has no X in the project, so the result 30 fills the cell.
            Assert.Equal("30", s.Get("DCP CENTRIF", "P-201", "CpEqpCoordinateX"));
            // Areas take results too: length 25 and X 35 for SEPARATION AREA.
            Assert.Equal("25|35", s.Get("AREAS", "SEPARATION AREA", "ArAreaLength", "ArAreaLocationX"));

            // Without BPROJID in the cache the export finds no results, as the warning below
            // shows; the first workbook is removed so the export writes a new file.
            File.Delete(Path.Combine(host.Cache, "BPROJID"));
            File.Delete(path);
            Assert.Equal(new[] { "Spreadsheet was created. Please check the Errors/Exceptions tab for warnings." },
                         Export(path, new[] { "DCP CENTRIF" }, plotPlan: true));
            // Warnings go to table 1 of the error data set, not table 0.
            Assert.Equal(new[] { "Plot plan results were not found. Evaluate project before exporting the spreadsheet to export plot plan results." },
                         Messages(1));
            // The cell the results filled before now stays empty.
            Assert.Equal("", Read(path).Get("DCP CENTRIF", "P-101", "CpEqpFootPrintX"));
        }

        [Fact]
        public void ImportNewChangeAndDeleteRowsChangeTheProject()
        {
            string path = host.File("edit.xlsx"), after = host.File("after.xlsx");
            string[] selection = { "DCP CENTRIF", "DVT CYLINDER", "NB" };
            // The empty area must be in the store before the export so that it is on the AREAS
            // sheet, where the edits below change it and use it as a parent area.
            AddEmptyArea();
            Export(path, selection);
            // Edit opens the workbook, applies these cell changes and saves it over the same path
            // before Import reads it.
            Edit(path, book =>
            {
                Put(book, "AREAS", "EMPTY AREA", "Action", "CHANGE", "ArAreaLength", "15");
                // Each NEW here is the only one on its sheet, since Put with no key always writes
                // the one row just above "LAST ROW".
                Put(book, "DCP CENTRIF", null, "Action", "NEW", "CpItemDescription", "WATER PUMP", "ParentArea", "EMPTY AREA", "CpUserTag", "P-301");
                Put(book, "AREAS", null, "Action", "NEW", "ArAreaSubAreaTitle", "UTILITY AREA", "ArReportGroupTitle", "UTILITIES", "ArAreaType", "PAD", "ArAreaLength", "10");
                Put(book, "AREAS", "REACTION AREA", "Action", "CHANGE", "ArAreaLength", "40");
                Put(book, "DCP CENTRIF", "P-201", "Action", "DELETE");
                Put(book, "Civil bulk items", "P-101", "Action", "CHANGE", "CpConcreteVolume", "3.5");
                Put(book, "Civil bulk items", null, "Action", "NEW", "CpUserTag", "R-101", "CpFoundationType", "PILE");
                Put(book, "Electrical bulk items", "P-101", "Action", "DELETE");
                Put(book, "Pipe bulk item details", "P-101", "Action", "DELETE");                  // line 1
                // The key is a line number here: Put finds the row whose C-E cells hold the text
                // "2".
                Put(book, "Pipe bulk item details", "2", "Action", "CHANGE", "CpPipeDiameter", "60");
                Put(book, "Pipe bulk item details", null, "Action", "NEW", "CpUserTag", "P-101", "CpPipingLineNumber", "3", "CpPipeDiameter", "80");
            });

            Assert.Equal(new[] { "Spreadsheet was imported." }, Import(path));
            // The import writes back to the same workbook, so reading it again gives the name the
            // project gave the new area.
            string newArea = Read(path).Get("AREAS", "UTILITY AREA", "ObjectName");               // a new object's name written back
            Assert.NotEqual("", newArea);
            // A second window, made after the import, lists the new area under that name, so the
            // change reached the store and not only the first window.
            using (MainForm again = host.Form())
                Assert.Contains(AreaTree(again).Nodes.Cast<TreeNode>(), n => n.Text == "UTILITY AREA" && n.Name == newArea);

            Export(after, selection);
            Sheets s = Read(after);
            Assert.Equal(new[] { "P-101", "P-301" }, s.Col("DCP CENTRIF", "CpUserTag"));             // P-301 in an area that had no components
            Assert.Equal("40", s.Get("AREAS", "REACTION AREA", "ArAreaLength"));
            // The new area kept every value set on its NEW row.
            Assert.Equal("UTILITIES|PAD|10", s.Get("AREAS", "UTILITY AREA", "ArReportGroupTitle", "ArAreaType", "ArAreaLength"));
            Assert.Equal("3.5", s.Get("Civil bulk items", "P-101", "CpConcreteVolume"));
            Assert.Equal("PILE", s.Get("Civil bulk items", "R-101", "CpFoundationType"));
            Assert.Empty(s["Electrical bulk items"]);
            Assert.Empty(s["Paint bulk items"]);                                              // went with P-201
            Assert.Equal(new[] { "2:60", "3:80" }, s["Pipe bulk item details"].Select(r => r["CpPipingLineNumber"] + ":" + r["CpPipeDiameter"]));
        }

        [Fact]
        public void ImportPreCheckErrorsLeaveTheProjectUnchanged()
        {
            // One workbook with a sheet that can't be read, one with rule breaks, and one exported
            // afterwards to see what the project holds.
            string path = host.File("bad.xlsx"), after = host.File("after.xlsx"), unread = host.File("unread.xlsx");
            Export(unread, new[] { "DCP CENTRIF" });
            Edit(unread, book =>
            {
                Put(book, "AREAS", "REACTION AREA", "Action", "CHANGE", "ArAreaLength", "40");
                book.Worksheet("DCP CENTRIF").Cell("H5").Value = "CpUserTag";                  // a sheet that can't be read: a slot twice
            });
            // A sheet that can't be read fails the whole import, so the AREAS change in the same
            // workbook is not applied either: REACTION AREA stays at 30 below.
            Assert.Equal(new[] { "Spreadsheet import failed. Check the Errors/Exceptions tab for error messages." }, Import(unread));

            Export(path, new[] { "DCP CENTRIF", "NB" });
            Edit(path, book =>
            {
                Put(book, "AREAS", "SEPARATION AREA", "Action", "CHANGE", "ArAreaType", "PAD");
                // This NEW area has no ArAreaSubAreaTitle, which brings the second message.
                Put(book, "AREAS", null, "Action", "NEW", "ArReportGroupTitle", "UTILITIES", "ArAreaType", "PAD");
                Put(book, "DCP CENTRIF", "P-101", "Action", "CHANGE", "CpLiquidFlowRate", "99");
                // "P-2010000000000" has 15 characters, over the limit of 12.
                Put(book, "DCP CENTRIF", "P-201", "Action", "CHANGE", "CpUserTag", "P-2010000000000");
                // A NEW component with P-101's tag clashes with the existing one.
                Put(book, "DCP CENTRIF", null, "Action", "NEW", "CpItemDescription", "DUP PUMP", "ParentArea", "REACTION AREA", "CpUserTag", "P-101");
                // X-999 belongs to no component, which brings the last message.
                Put(book, "Civil bulk items", null, "Action", "NEW", "CpUserTag", "X-999", "CpConcreteVolume", "1");
            });

            Assert.Equal(new[] { "Spreadsheet import failed. Check the Errors/Exceptions tab for error messages." }, Import(path));
            // Table 0 holds only this import's five errors, in this order, so the errors of the
            // failed import before are not kept.
            Assert.Equal(new[] {
                "Area Type cannot be changed using \"CHANGE\" action. Use ACCE UI to change Area Type.",
                "Area title is not specified.",
                "User tag number is longer than 12 characters.",
                "Duplicate user tag number found.",
                "User tag number is not associated with any component." }, Messages(0));

            Export(after, new[] { "DCP CENTRIF" });
            Sheets s = Read(after);
            // None of the rows were applied, not even the valid flow-rate change on P-101: these
            // checks stop the import as a whole.
            Assert.Equal(new[] { "GRADE", "OPEN" }, s.Col("AREAS", "ArAreaType"));
            Assert.Equal("30", s.Get("AREAS", "REACTION AREA", "ArAreaLength"));
            Assert.Equal(new[] { "P-101:12.5", "P-201:8" }, s["DCP CENTRIF"].Select(r => r["CpUserTag"] + ":" + r["CpLiquidFlowRate"]));
        }

        [Fact]
        public void ImportThroughTheWindowRejectsBadPathsOtherProjectsAndForeignWorkbooks()
        {
            // A relative path and a missing file are each turned back with a message of their own.
            Assert.Equal(new[] { "Path is not valid. Check the file name and location" }, Import("relative.xlsx"));
            Assert.Equal(new[] { "File does not exist. Check the file name and location" }, Import(host.File("missing.xlsx")));

            // made from another project (AREAS!A2, as CheckSourceTargetProject reads it): No stops the import
            string other = host.File("other.xlsx"), after = host.File("after.xlsx");
            Export(other, new[] { "DCP CENTRIF" });
            Edit(other, book =>
            {
                // Apart from A2 the workbook is still a valid export, so only the project check
                // can stop it.
                book.Worksheet("AREAS").Cell("A2").Value = "Project: Other";
                Put(book, "DCP CENTRIF", "P-101", "Action", "CHANGE", "CpLiquidFlowRate", "99");
            });
            // The question about the project is answered No; the box's text starts with this
            // sentence.
            Assert.StartsWith("The project/scenario from which spreadsheet was created is not the same as the target project/scenario.",
                              Import(other, DialogResult.No).Single());
            Export(after, new[] { "DCP CENTRIF" });
            // Answering No left P-101's flow rate at 12.5.
            Assert.Equal("12.5", Read(after).Get("DCP CENTRIF", "P-101", "CpLiquidFlowRate"));

            // a workbook this program did not make
            string foreign = host.File("foreign.xlsx");
            using (XLWorkbook book = new XLWorkbook())
            {
                book.Worksheets.Add("Foreign");
                book.SaveAs(foreign);
            }
            // A workbook without the program's sheets fails like any import error, and the window
            // then shows the Errors/Exceptions tab on its errors view (index 0).
            Assert.Equal(new[] { "Spreadsheet import failed. Check the Errors/Exceptions tab for error messages." }, Import(foreign));
            Assert.Same(Get<TabPage>("tab_Error"), Get<TabControl>("maintabcontrol").SelectedTab);
            ComboBox view = Get<ComboBox>("cb_Error");
            Assert.Equal(0, view.SelectedIndex);
            // Log lines are "time|action|status|path"; only the declined import and the foreign
            // workbook are Import ERROR entries, so the two path checks write no such line.
            Assert.Equal(new[] { other, foreign }, File.ReadAllLines(Path.Combine(host.Cache, "SS_App.log"))
                .Select(l => l.Split('|')).Where(p => p[1] == "Import" && p[2] == "ERROR").Select(p => p[3]));

            // the three views, and printing the one shown
            DataGridView grid = Get<DataGridView>("dv_Error");
            string[] columns = { "Error Message", "Warning Message", "Exception" };
            // The loop ends on index 0, so the grid is left on the errors view that Print and
            // GridMessages then read.
            for (int index = 2; index >= 0; index--)
            {
                view.SelectedIndex = index;
                Assert.True(grid.Columns.Contains(columns[index]), columns[index]);
            }
            // Letter holds the single error row, so no page follows.
            Assert.False(Print(new PaperSize("Letter", 850, 1100)));
            Assert.True(Print(new PaperSize("Tiny", 300, 60)));                  // no room for a row: another page
            Assert.Equal(new[] { "File is corrupted or file has not been created using this application." }, GridMessages(grid));

            // a second failure, the view unchanged: the grid shows its rows, not the first one's
            Edit(other, book =>
            {
                // A2 is put back so the project check passes, and the tag on P-101's row, still
                // marked CHANGE from before, is made too long.
                book.Worksheet("AREAS").Cell("A2").Value = "Project: Sample";
                Put(book, "DCP CENTRIF", "P-101", "CpUserTag", "P-1010000000000");
            });
            Assert.Equal(new[] { "Spreadsheet import failed. Check the Errors/Exceptions tab for error messages." }, Import(other));
            Assert.Equal(new[] { "User tag number is longer than 12 characters." }, GridMessages(grid));
        }

        [Fact]
        public void RoundTripThroughTheWindowShowsChangedValueAndInsertedRow()
        {
            string path = host.File("trip.xlsx"), after = host.File("after.xlsx");
            string[] selection = { "DVT CYLINDER", "PIPE", "C" };
            Assert.Equal(new[] { "Spreadsheet was created." }, Export(path, selection));
            Sheets s = Read(path);
            // Get joins the values in slot order: description, parent area, diameter, length,
            // material and custom spec of L-101.
            Assert.Equal("CW LINE|REACTION AREA|150|120|CS|A150CS",
                         s.Get("PIPE", "L-101", "CpItemDescription", "ParentArea", "CpPipeDiameter", "CpPipeLength", "CpPipeMaterial", "CpCustomPipeSpec"));
            Assert.Equal("FLARE STACK|SEPARATION AREA|250000|400|USD",
                         s.Get("C", "Q-201", "CpItemDescription", "ParentArea", "CpQuotedCost", "CpQuotedManhours", "CpMaterialCurrencyUnit"));

            Edit(path, book =>
            {
                Put(book, "AREAS", "SEPARATION AREA", "Action", "CHANGE", "ArSuppressDefaultVolModBulks", "N");
                Put(book, "DVT CYLINDER", "R-101", "Action", "CHANGE", "CpVesselDiameter", "2.8");
                Put(book, "DVT CYLINDER", "V-201", "CpLiquidVolume", "99");                       // an IGNORE row: not imported
                IXLWorksheet ws = book.Worksheet("DVT CYLINDER");
                // InsertRowsAbove on the "LAST ROW" row adds an empty row right above it, so the
                // NEW row below goes into a row a user inserted, and LastRow moves down by one.
                ws.Row(LastRow(ws)).InsertRowsAbove(1);
                Put(book, "DVT CYLINDER", null, "Action", "NEW", "CpItemDescription", "SURGE DRUM", "ParentArea", "SEPARATION AREA", "CpUserTag", "V-202", "CpLiquidVolume", "4");
                Put(book, "PIPE", null, "Action", "NEW", "CpItemDescription", "CW RETURN", "ParentArea", "REACTION AREA", "CpUserTag", "L-102", "CpPipeDiameter", "100", "CpPipeLength", "80");
                Put(book, "C", "Q-201", "Action", "CHANGE", "CpQuotedCost", "275000");
            });
            Assert.Equal(new[] { "Spreadsheet was imported." }, Import(path));
            Assert.Equal(new[] { "Spreadsheet was created." }, Export(after, selection));

            s = Read(after);
            Assert.Equal("N", s.Get("AREAS", "SEPARATION AREA", "ArSuppressDefaultVolModBulks"));
            Assert.Equal("2.8", s.Get("DVT CYLINDER", "R-101", "CpVesselDiameter"));
            // The ignored row's 99 did not reach the project: V-201 keeps 6.
            Assert.Equal("6", s.Get("DVT CYLINDER", "V-201", "CpLiquidVolume"));
            // The new component's ObjectName comes back equal to its user tag, V-202.
            Assert.Equal("SURGE DRUM|SEPARATION AREA|V-202|4", s.Get("DVT CYLINDER", "V-202", "CpItemDescription", "ParentArea", "ObjectName", "CpLiquidVolume"));
            Assert.Equal("CW RETURN|REACTION AREA|100|80", s.Get("PIPE", "L-102", "CpItemDescription", "ParentArea", "CpPipeDiameter", "CpPipeLength"));
            Assert.Equal("275000", s.Get("C", "Q-201", "CpQuotedCost"));
            // The three lines here are all the log holds, so it starts empty for each host; the
            // first field of every line must parse as a date and time.
            string[][] log = File.ReadAllLines(Path.Combine(host.Cache, "SS_App.log")).Select(l => l.Split('|')).ToArray();
            Assert.Equal(new[] { "Create|SUCESS|" + path, "Import|SUCESS|" + path, "Create|SUCESS|" + after }, log.Select(p => string.Join("|", p.Skip(1))));
            DateTime time;
            Assert.All(log, p => Assert.True(DateTime.TryParse(p[0], out time), p[0]));
        }

        [Fact]
        public void InstrumentationSheetGetsAPivotTableOfTheInstrumentData()
        {
            string path = host.File("pivot.xlsx");
            Assert.Equal(new[] { "Spreadsheet was created." }, Export(path, new[] { "DCP CENTRIF", "NB" }));
            using (XLWorkbook book = Open(path))
            {
                // The instrument data sit on a hidden sheet of their own, the pivot table's
                // source.
                IXLWorksheet data = book.Worksheet("Instrument_Scroll_Data"), ws = book.Worksheet("Instrumentation bulk items");
                Assert.Equal(XLWorksheetVisibility.Hidden, data.Visibility);
                IXLPivotTable pivot = ws.PivotTables.Single();
                // The pivot cache's fields are the headers in row 1 of the data sheet, and every
                // one of them is a row label, in that order.
                Assert.Equal(data.Row(1).CellsUsed().Select(c => c.GetString()), pivot.PivotCache.FieldNames);
                Assert.Equal(pivot.PivotCache.FieldNames, pivot.RowLabels.Select(f => f.SourceName));
                Assert.True(pivot.TargetCell.Address.RowNumber > LastRow(ws));                    // below the table, not over it
            }
            // Read stops at "LAST ROW", so the pivot table below it adds no rows here.
            Assert.Equal(new[] { "P-101" }, Read(path).Col("Instrumentation bulk items", "CpUserTag"));
        }

        [Fact]
        public void ExportUserTagRulesAndEmptyAreaSelection()
        {
            // The store file of the sample project, edited here before the first export.
            string store = Path.Combine(host.Dir, "Projects", "Sample", "Base.xml");
            XDocument project = XDocument.Load(store);
            // tag finds the single ProjectComponent object of that name and its CpUserTag value;
            // Single throws if either is missing or doubled.
            Func<string, XElement> tag = name => project.Descendants("O").Single(o => (string)o.Attribute("N") == name && (string)o.Attribute("C") == "ProjectComponent")
                                                        .Elements("V").Single(v => (string)v.Attribute("N") == "CpUserTag");
            tag("FEED PUMP").Remove();                                                           // it has installation bulks
            tag("REACTOR").Value = "V-201";                                                      // as REFLUX DRUM's
            project.Save(store);
            AddEmptyArea();

            string withBulks = host.File("bulks.xlsx"), without = host.File("nobulks.xlsx"), empty = host.File("emptyarea.xlsx");
            // FEED PUMP now has no tag and installation bulks are selected, so the export stops
            // and writes no file.
            Assert.Equal(new[] { "Spreadsheet create failed." }, Export(withBulks, new[] { "DCP CENTRIF", "DVT CYLINDER", "NB" }));
            Assert.Equal(new[] { "No Usertag found. Component and Installation bulks cannot be exported." }, Messages(0));
            Assert.False(File.Exists(withBulks));

            // Without installation bulks the untagged FEED PUMP does not stop the export; the two
            // V-201 tags only bring a warning.
            Assert.Equal(new[] { "Spreadsheet was created. Please check the Errors/Exceptions tab for warnings." },
                         Export(without, new[] { "DCP CENTRIF", "DVT CYLINDER" }));
            Assert.Equal(new[] { "Duplicate Usertag found. Fix usertag in spreadsheet before import." }, Messages(1));
            Assert.True(File.Exists(without));

            // AREA-3, added by AddEmptyArea, has no components.
            Export(empty, new[] { "AREA-3" }, byArea: true);
            Assert.Equal(new[] { "No project components in the selected area(s) could be exported. Only 'AREAS' worksheet was be created." },
                         Messages(1));
            Sheets s = Read(empty);
            // Only these three sheets are written; Read keeps every sheet name in Names, not just
            // those with data.
            Assert.Equal(new[] { "CONTENTS", "AREAS", "ScrollData" }, s.Names);
            Assert.Equal(new[] { "EMPTY AREA" }, s.Col("AREAS", "ArAreaSubAreaTitle"));
        }

        [Fact]
        public void ImportReportsRowsItCannotApplyAndKeepsTheOthers()
        {
            string path = host.File("partial.xlsx"), after = host.File("after.xlsx");
            Export(path, new[] { "DCP CENTRIF", "NB" });
            Edit(path, book =>
            {
                // NOWHERE is no area on the AREAS sheet.
                Put(book, "DCP CENTRIF", null, "Action", "NEW", "CpItemDescription", "LOST PUMP", "ParentArea", "NOWHERE", "CpUserTag", "P-999");
                // Line number 99 is one above the highest the import creates.
                Put(book, "Pipe bulk item details", null, "Action", "NEW", "CpUserTag", "P-101", "CpPipingLineNumber", "99", "CpPipeDiameter", "80");
            });

            // The import still reports failure for these two rows.
            Assert.Equal(new[] { "Spreadsheet import failed. Check the Errors/Exceptions tab for error messages." }, Import(path));
            List<string> errors = Messages(0);
            Assert.Contains("Area is not specified in Area Spreadsheet. Component and associated Installation bulks will not be imported.", errors);
            Assert.Contains("Pipe Line Number should not exceed 98. Not created.", errors);

            Export(after, new[] { "DCP CENTRIF", "NB" });
            Sheets s = Read(after);
            Assert.Null(s.Row("DCP CENTRIF", "P-999"));
            Assert.Equal(new[] { "1", "2" }, s.Col("Pipe bulk item details", "CpPipingLineNumber"));
        }

        // adds to the project store an area with no components
        void AddEmptyArea()
        {
            // The area is an O element of class ProjectArea directly under the project root, named
            // AREA-3, with three values; the change goes into the store file only.
            string store = Path.Combine(host.Dir, "Projects", "Sample", "Base.xml");
            XDocument project = XDocument.Load(store);
            project.Root.Add(new XElement("O", new XAttribute("N", "AREA-3"), new XAttribute("C", "ProjectArea"),
                new XElement("V", new XAttribute("N", "ArAreaSubAreaTitle"), "EMPTY AREA"), new XElement("V", new XAttribute("N", "ArReportGroupTitle"), "PROCESS UNITS"),
                new XElement("V", new XAttribute("N", "ArAreaType"), "PAD")));
            project.Save(store);
        }

        // --- the window, as a user works it ---

        // exports with the option, selection type and tree nodes (by name; "NB": installation bulks) a user picks,
        // answering each message box; gives their texts
        List<string> Export(string path, string[] nodes, bool empty = false, bool byArea = false, bool plotPlan = false)
        {
            // The empty option wins over plotPlan when both are set; with neither the data option
            // is used.
            Get<RadioButton>(empty ? "radiobtn_OptEmptySS" : plotPlan ? "radiobtn_OptExportResultData" : "radiobtn_OptExportData").Checked = true;
            Get<RadioButton>(byArea ? "radioBtn_SelectProjAreas" : "radioBtn_SelectCompType").Checked = true;
            TreeView tree = Get<TreeView>("treeSelectModels");
            // The window keeps its checks between calls, so every node is cleared from the first
            // root down before the new ones are checked.
            Uncheck(tree.Nodes[0]);
            foreach (string node in nodes)
                tree.Nodes.Find(node, true).Single().Checked = true;
            Get<TextBox>("tb_FileLocation").Text = path;
            // The click handler is invoked by name with the window as sender, as a click would.
            return TestHost.Answer(() => TestHost.Call(form, "btn_Create_Click", form, EventArgs.Empty));
        }

        static void Uncheck(TreeNode node)
        {
            node.Checked = false;
            foreach (TreeNode child in node.Nodes)
                Uncheck(child);
        }

        List<string> Import(string path, DialogResult answer = DialogResult.OK)
        {
            Get<TextBox>("tb_FileNameImport").Text = path;
            // The given answer goes to the message boxes the import opens, so a test can decline a
            // question with No.
            return TestHost.Answer(() => TestHost.Call(form, "btn_Import_Click", form, EventArgs.Empty), answer);
        }

        static TreeNode AreaTree(MainForm form)
        {
            // AreaTree is static so it can set up a second window too; switching the options must
            // open no message box.
            Assert.Empty(TestHost.Answer(() =>
            {
                TestHost.Get<RadioButton>(form, "radiobtn_OptExportData").Checked = true;
                TestHost.Get<RadioButton>(form, "radioBtn_SelectProjAreas").Checked = true;
            }));
            return TestHost.Get<TreeView>(form, "treeSelectModels").Nodes[0];
        }

        T Get<T>(string field)
        {
            return TestHost.Get<T>(form, field);
        }

        // the messages of the Errors/Exceptions tab's errors (0), warnings (1) or exceptions (2)
        List<string> Messages(int table)
        {
            // Each message is read from the last column of its table's rows.
            return Get<DataSet>("m_ErrDS").Tables[table].Rows.Cast<DataRow>().Select(r => (string)r[r.Table.Columns.Count - 1]).ToList();
        }

        // the messages the tab's grid shows
        static List<string> GridMessages(DataGridView grid)
        {
            // The grid's placeholder row for new entries holds no message, so it is left out.
            return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (string)r.Cells["Error Message"].Value).ToList();
        }

        // prints a page of the Errors/Exceptions tab; whether another page follows
        bool Print(PaperSize paper)
        {
            // The page is drawn on a bitmap as wide and high as the paper's size in hundredths of
            // an inch, one pixel per unit.
            using (Bitmap bitmap = new Bitmap(paper.Width, paper.Height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                PageSettings page = new PageSettings();
                // PrinterSettings.IsValid is false when no printer is installed.
                if (!page.PrinterSettings.IsValid)
                {
                    // Mono gives a page's paper only for a printer that CUPS lists: list one where none is
                    Type unix = typeof(PageSettings).Assembly.GetType("System.Drawing.Printing.PrintingServicesUnix");
                    unix.GetField("cups_installed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
                    ((Hashtable)unix.GetField("installed_printers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))["none"] = null;
                    typeof(PrinterSettings).GetField("printer_name", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page.PrinterSettings, "none");
                }
                page.PaperSize = paper;
                Rectangle bounds = new Rectangle(0, 0, paper.Width, paper.Height);
                // Margins and page both cover the whole sheet; the window's print handler draws
                // into it and sets HasMorePages.
                PrintPageEventArgs e = new PrintPageEventArgs(graphics, bounds, bounds, page);
                TestHost.Call(form, "printErrorDataGrid_PrintPage", form, e);
                return e.HasMorePages;
            }
        }

        // --- the workbook, read back and edited as a user would ---

        static XLWorkbook Open(string path)
        {
            // Loading from a copy in memory keeps the workbook from holding the file, so Edit can
            // save over the same path while it is open.
            return new XLWorkbook(new MemoryStream(File.ReadAllBytes(path)));
        }

        static void Edit(string path, Action<XLWorkbook> edit)
        {
            using (XLWorkbook book = Open(path))
            {
                edit(book);
                book.SaveAs(path);
            }
        }

        static int LastRow(IXLWorksheet ws)
        {
            // First throws when column A has no "LAST ROW".
            return ws.Column(1).CellsUsed().First(c => c.GetString() == "LAST ROW").Address.RowNumber;
        }

        // sets cells by slot name on the first row holding key in columns C-E (user tag, area title, line number),
        // or with key null on the empty row just above "LAST ROW": Put(book, sheet, key, slot, value, slot, value...)
        static void Put(XLWorkbook book, string sheet, string key, params string[] slotValues)
        {
            IXLWorksheet ws = book.Worksheet(sheet);
            // With a key, the search covers columns C-E from row 11 to "LAST ROW" and takes the
            // first cell whose text equals key; a key not found throws.
            int row = key == null ? LastRow(ws) - 1 : ws.Range(11, 3, LastRow(ws), 5).CellsUsed().First(c => c.GetString() == key).Address.RowNumber;
            for (int i = 0; i < slotValues.Length; i += 2)
            {
                // Row 5 holds the slot names; Single throws when the slot is missing or named
                // twice.
                IXLCell cell = ws.Cell(row, ws.Row(5).CellsUsed().Single(c => c.GetString() == slotValues[i]).Address.ColumnNumber);
                double number;
                // A value that parses as a number is stored as a number, as a typed number would
                // be: "15" becomes 15 and "P-301" stays text.
                if (double.TryParse(slotValues[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    cell.Value = number;
                else
                    cell.Value = slotValues[i + 1];
            }
        }

        static string ListAt(IXLWorksheet ws, string address)
        {
            // Only list validations count; the one covering the cell gives its source, such as
            // "SCROLL_201", and none gives null.
            return ws.DataValidations.Where(v => v.AllowedValues == XLAllowedValues.List && v.Ranges.Any(r => r.Contains(ws.Cell(address))))
                     .Select(v => v.Value).SingleOrDefault();
        }

        // each sheet with a "LAST ROW": its data rows (from row 11) holding more than an action, as slot name -> text
        static Sheets Read(string path)
        {
            Sheets sheets = new Sheets();
            using (XLWorkbook book = Open(path))
            {
                foreach (IXLWorksheet ws in book.Worksheets)
                {
                    sheets.Names.Add(ws.Name);
                    // Sheets without "LAST ROW", such as CONTENTS and ScrollData, are named but
                    // hold no rows.
                    if (!ws.Column(1).CellsUsed().Any(c => c.GetString() == "LAST ROW"))
                        continue;
                    // Column number to slot name from row 5, column A's "SlotNames" included.
                    Dictionary<int, string> slots = ws.Row(5).CellsUsed().ToDictionary(c => c.Address.ColumnNumber, c => c.GetString());
                    // Rows 11 up to the one above "LAST ROW": with "LAST ROW" at 14 that is rows
                    // 11 to 13. A row counts only if a slot other than Action and SlotNames holds
                    // text, so a row with just an action drops out. Values are read in the
                    // invariant culture, so 2.8 reads "2.8".
                    sheets[ws.Name] = Enumerable.Range(11, LastRow(ws) - 11)
                        .Select(r => slots.ToDictionary(s => s.Value, s => ws.Cell(r, s.Key).Value.ToString(CultureInfo.InvariantCulture)))
                        .Where(row => row.Any(v => v.Key != "Action" && v.Key != "SlotNames" && v.Value != ""))
                        .ToList();
                }
            }
            return sheets;
        }

        class Sheets : Dictionary<string, List<Dictionary<string, string>>>
        {
            public readonly List<string> Names = new List<string>();

            // the row of a user tag (AREAS: of an area title)
            public Dictionary<string, string> Row(string sheet, string key)
            {
                // The first row whose key slot equals key, or null; Get on a missing row then
                // throws.
                return this[sheet].FirstOrDefault(r => r[sheet == "AREAS" ? "ArAreaSubAreaTitle" : "CpUserTag"] == key);
            }

            public string Get(string sheet, string key, params string[] slots)
            {
                // The slots' values are joined by "|", e.g. "25|35".
                return string.Join("|", slots.Select(slot => Row(sheet, key)[slot]));
            }

            public IEnumerable<string> Col(string sheet, string slot)
            {
                // One value per data row; a slot the sheet lacks throws.
                return this[sheet].Select(r => r[slot]);
            }
        }
    }
}
