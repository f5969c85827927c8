/*
 * Gives each test its own copy of the sample data and project store, builds the main window over
 * that copy, and offers reflection access to the window's private members along with a way to
 * answer message boxes. The constructor copies the sample and Projects folders from beside the
 * test assembly into a new temporary folder and points ICAPI_PROJECTS at the copy. Form passes the
 * copy's paths as arguments, and Dispose deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SpreadsheetApp.Tests
{
    /// <summary>
    /// A copy of the sample host data and project store in a folder of its own, and the program's window over it.
    /// </summary>
    internal class TestHost : IDisposable
    {
        public readonly string Dir;
        public readonly string Cache;
        public readonly string UserData;
        public readonly string Help;

        public TestHost()
        {
            string bin = Path.GetDirectoryName(typeof(TestHost).Assembly.Location);
            // The N format gives 32 hex digits with no hyphens, so every host gets a separate
            // folder.
            Dir = Path.Combine(Path.GetTempPath(), "sstest_" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(bin, "sample"), Dir);
            Copy(Path.Combine(bin, "Projects"), Path.Combine(Dir, "Projects"));
            // The environment variable applies to the whole process, so it holds the Projects
            // folder of the most recently built host.
            Environment.SetEnvironmentVariable("ICAPI_PROJECTS", Path.Combine(Dir, "Projects"));
            Cache = Path.Combine(Dir, "cache");
            UserData = Path.Combine(Dir, "userdata");
            Help = Path.Combine(Dir, "help");
        }

        /// <summary>
        /// Copies the folder tree recursively. File.Copy is called without overwrite, which works
        /// because the target folder is always new.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                System.IO.File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Returns the nine positional arguments in the order the form reads them. Project and plot
        /// plan flag are the only ones that can be changed.
        /// </summary>
        public string[] Args(string project = "Sample", string plotPlan = "Y")
        {
            return new string[] { project, "Base", Cache, UserData, Help, "40.0", "USD", "Aspen Capital Cost Estimator", plotPlan };
        }

        public MainForm Form(string plotPlan = "Y")
        {
            return new MainForm(Args("Sample", plotPlan));
        }

        public string File(string name)
        {
            return Path.Combine(Dir, name);
        }

        public void Dispose()
        {
            // Deletes the folder recursively, removing the copy together with anything the form
            // wrote into it.
            Directory.Delete(Dir, true);
        }

        public static T Get<T>(object obj, string name)
        {
            // Reads a private instance field by name. A wrong name makes GetField return null, so
            // the test fails with a NullReferenceException.
            return (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        public static void Call(object obj, string name, params object[] args)
        {
            // Any exception thrown by the handler reaches the test wrapped in a
            // TargetInvocationException.
            obj.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);
        }

        /// <summary>
        /// Runs the action and answers each message box it shows; gives the messages' texts.
        /// </summary>
        public static List<string> Answer(Action action, DialogResult answer = DialogResult.OK)
        {
            List<string> texts = new List<string>();
            // A Windows Forms timer ticks on the UI thread, and the modal loop of an open message
            // box keeps processing messages, so ticks keep firing while the action is blocked.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    // Message boxes are found by type name, and their text is read from a private
                    // field.
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.DialogResult = answer;
                        form.Close();
                        // Only one box is closed per tick. The loop exits at once because closing
                        // a form removes it from the collection being enumerated.
                        break;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // The timer is stopped even if the action throws, so it never answers a box shown
                // later.
                timer.Stop();
                timer.Dispose();
            }
            return texts;
        }
    }
}
