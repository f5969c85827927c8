/*
 * Drives the main window through its constructor arguments, its private controls and its private
 * event handlers, with TestHost supplying a throwaway data folder and reflection access. Each test
 * builds a fresh host and form, acts on named controls or calls a handler directly, then checks
 * what is shown, the files in the host's cache folder, or the registry. Message boxes raised by a
 * handler are answered by TestHost.Answer while the handler runs, and their texts are compared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SpreadsheetApp.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Menu text for the tree test: the count of leading colons gives the depth, and the text
        /// after *1 is the item's code. The test expects the level-three Pipeline line with no
        /// level-two parent and the whole Site development branch to leave no node, and
        /// Demolition's code to stay out of IcarusModels.
        /// </summary>
        const string CODEMENU =
            ":Equipment\n" +
            "::Pumps\n" +
            ":::Centrifugal pump *1 DCP CENTRIF\n" +
            ":::Gear pump *1 DCP GEAR\n" +
            "::Vessels\n" +
            "  \n" +
            ":::Horizontal drum *1 DHT HORIZ DRUM\n" +
            ":Plant bulks\n" +
            ":::Pipeline *1 PIPELINE SEG - pipeline segment\n" +
            "::Piping *1 PIPE\n" +
            ":Site development\n" +
            "::Demolition *1 DEMOLITION\n";

        [Fact]
        public void StartsWithNineArgumentsAndExitsWithFewer()
        {
            // The host's nine arguments name the Sample project and the Base scenario, so the
            // status bar is expected to show both.
            using (TestHost host = new TestHost())
            using (MainForm form = host.Form())
            {
                Assert.Equal("Aspen Economic Evaluation 40.0: Spreadsheet Import/Export", form.Text);
                Assert.Equal("Project:Sample", TestHost.Get<ToolStripStatusLabel>(form, "status_project").Text);
                Assert.Equal("Scenario:Base", TestHost.Get<ToolStripStatusLabel>(form, "status_scenario").Text);

                // The program is started as a separate process under mono from the assembly that
                // holds MainForm.
                string exe = typeof(MainForm).Assembly.Location;
                // Each argument is quoted so that paths containing spaces stay single arguments.
                List<string> args = host.Args().Select(a => "\"" + a + "\"").ToList();
                // There are two runs, one with only the first eight arguments and one with a ninth
                // that is a single space. Each run must end with exit code 0.
                foreach (string arguments in new string[] { string.Join(" ", args.Take(8)), string.Join(" ", args.Take(8)) + " \" \"" })
                {
                    Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false });
                    // WaitForExit returns false once 60 seconds pass, so a program that keeps
                    // running fails here and does not hang the test.
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(0, process.ExitCode);
                }
            }
        }

        [Fact]
        public void ComponentTreeFollowsCodeMenuAndCheckRules()
        {
            using (TestHost host = new TestHost())
            {
                // The menu file has to be in the user data folder before the form is built,
                // because the tree is already filled when the form is constructed.
                File.WriteAllText(Path.Combine(host.UserData, "codemenu.txt"), CODEMENU);
                using (MainForm form = host.Form())
                {
                    TreeView tree = TestHost.Get<TreeView>(form, "treeSelectModels");
                    TreeNode root = tree.Nodes[0];
                    Assert.Equal("All Items", root.Text);
                    // The two menu branches that are kept come first, followed by two branches the
                    // form adds on its own.
                    Assert.Equal(new[] { "Equipment", "Plant bulks", "Installation Bulks", "Quoted equipment" },
                                 root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    TreeNode pumps = root.Nodes[0].Nodes[0];
                    Assert.Equal(new[] { "Pumps", "Vessels" }, root.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                    // A leaf's Name and its tool tip both carry the item code, not the display
                    // text.
                    Assert.Equal("DCP GEAR", pumps.Nodes[1].Name);
                    Assert.Equal("DCP GEAR", pumps.Nodes[1].ToolTipText);
                    Assert.Equal(new[] { "PIPE" }, root.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Name));
                    // The installation bulks branch is named NB, and the export test finds it by
                    // that name.
                    Assert.Equal("NB", root.Nodes[2].Name);
                    Assert.Equal("Quoted equipment", form.IcarusModels["C"]);
                    Assert.False(form.IcarusModels.ContainsKey("DEMOLITION"));

                    // checking a node checks its children; the last unchecked child checks the parent; unchecking a child unchecks the parent
                    Action<TreeNode, bool> click = (node, state) =>
                    {
                        // Setting Checked alone does not run the tree rules here, so the handler
                        // is called explicitly with a mouse action to stand in for a click.
                        node.Checked = state;
                        TestHost.Call(form, "treeSelectModels_AfterCheck", tree, new TreeViewEventArgs(node, TreeViewAction.ByMouse));
                    };
                    click(root.Nodes[0], true);
                    Assert.True(pumps.Nodes[1].Checked);
                    // Pumps has two children. Unchecking Centrifugal leaves Gear checked but must
                    // still clear Pumps, and checking Centrifugal again makes it the last
                    // unchecked child, which sets Pumps.
                    click(pumps.Nodes[0], false);
                    Assert.False(pumps.Checked);
                    click(pumps.Nodes[0], true);
                    Assert.True(pumps.Checked);
                }
            }
        }

        [Fact]
        public void RemembersSelectionsAcrossStarts()
        {
            using (TestHost host = new TestHost())
            {
                // The selections file lives in the cache folder, which the host passes as the
                // third argument.
                string selections = Path.Combine(host.Cache, "SS_selections.dat");
                using (MainForm form = host.Form())
                {
                    TestHost.Get<CheckBox>(form, "chk_bx_RemSelections").Checked = true;
                    TreeView tree = TestHost.Get<TreeView>(form, "treeSelectModels");
                    tree.Nodes[0].Nodes[0].Checked = true;
                    // Selections are saved by the closing handler, and disposing the form does not
                    // run it, so the handler is called directly.
                    TestHost.Call(form, "MainForm_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
                }
                Assert.True(File.Exists(selections));
                using (MainForm form = host.Form())
                {
                    CheckBox remember = TestHost.Get<CheckBox>(form, "chk_bx_RemSelections");
                    Assert.True(remember.Checked);
                    Assert.True(TestHost.Get<TreeView>(form, "treeSelectModels").Nodes[0].Nodes[0].Checked);
                    // Clearing the remember box deletes the saved file at once, without waiting
                    // for the form to close.
                    remember.Checked = false;
                    Assert.False(File.Exists(selections));
                }
            }
        }

        [Fact]
        public void ExportChecksBeforeWriting()
        {
            using (TestHost host = new TestHost())
            using (MainForm form = host.Form())
            {
                TreeView tree = TestHost.Get<TreeView>(form, "treeSelectModels");
                // Every attempt runs the same create handler under Answer, which collects the
                // message each step shows.
                Action create = () => TestHost.Call(form, "btn_Create_Click", form, EventArgs.Empty);
                Assert.Equal(new[] { "Please select a file name and location." }, TestHost.Answer(create));

                TestHost.Get<TextBox>(form, "tb_FileLocation").Text = host.File("out");
                Assert.Equal(new[] { "No items have been selected for export" }, TestHost.Answer(create));
                // A location given without an extension gets .xlsx added, even when the export is
                // then refused.
                Assert.Equal(host.File("out.xlsx"), TestHost.Get<TextBox>(form, "tb_FileLocation").Text);

                tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Name == "NB").Checked = true;
                // Checking installation bulks alone is refused, and neither an output file nor a
                // log is left behind.
                Assert.StartsWith("Selecting installation bulks only is not a valid selection.", TestHost.Answer(create).Single());
                Assert.False(File.Exists(host.File("out.xlsx")));
                Assert.False(File.Exists(Path.Combine(host.Cache, "SS_App.log")));
            }
        }

        [Fact]
        public void HelpShowsTheTopicOfEachTab()
        {
            using (TestHost host = new TestHost())
            using (MainForm form = host.Form())
            {
                TabControl tabs = TestHost.Get<TabControl>(form, "maintabcontrol");
                // The error tab is added to the tab control here so that tab index 2 exists for
                // the loop.
                tabs.TabPages.Add(TestHost.Get<TabPage>(form, "tab_Error"));
                TextWriter stdout = Console.Out;
                StringWriter output = new StringWriter();
                // Help links are read from standard output, which is redirected for the loop and
                // restored in finally so later tests still write to the console.
                Console.SetOut(output);
                try
                {
                    for (int tab = 0; tab < 3; tab++)
                    {
                        tabs.SelectedIndex = tab;
                        TestHost.Call(form, "btn_Help_Click", form, EventArgs.Empty);
                    }
                }
                finally
                {
                    Console.SetOut(stdout);
                }
                // The help path is joined with backslashes, and each tab must produce its own
                // cshid anchor in the output.
                string acce = host.Help + @"\Subsystems\ACCE\ACCE.htm";
                Assert.Contains("file:///" + acce + "#cshid=4", output.ToString());
                Assert.Contains("file:///" + acce + "#cshid=3", output.ToString());
                Assert.Contains("file:///" + acce + "#cshid=5", output.ToString());
            }
        }

        [Fact]
        public void ShowSpreadsheetSettingIsReadAndSaved()
        {
            const string KEY = @"Software\BelneLia\Aspen Icarus Products\40.0\Settings";
            using (TestHost host = new TestHost())
            {
                // The setting is read from and saved to this per-user key, and the test writes
                // False first so the starting state is known.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY);
                try
                {
                    key.SetValue("ShowSpreadsheet", "False");
                    using (MainForm form = host.Form())
                    {
                        CheckBox show = TestHost.Get<CheckBox>(form, "checkBox_showSpreadsheet");
                        Assert.False(show.Checked);
                        show.Checked = true;
                        TestHost.Call(form, "MainForm_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
                    }
                    // After closing with the box checked, the stored value is the string True.
                    Assert.Equal("True", Registry.CurrentUser.OpenSubKey(KEY).GetValue("ShowSpreadsheet"));
                }
                finally
                {
                    // The whole vendor subtree is removed even when an assertion fails, so no
                    // setting carries over to later runs.
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\BelneLia");
                }
            }
        }
    }
}
