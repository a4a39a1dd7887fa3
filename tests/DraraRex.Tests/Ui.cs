using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraraRex.Tests
{
    /// <summary>
    /// One UI thread with its own message loop, as Program's Application.Run gives the program:
    /// the tests hand their steps to it and wait on the results from their own thread.
    /// </summary>
    static class Ui
    {
        private static readonly Control loop = StartLoop();

        private static Control StartLoop()
        {
            Control control = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                control = new Control();
                IntPtr handle = control.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        }

        public static T Do<T>(Func<T> step)
        {
            return (T)loop.Invoke(step);
        }

        public static void Do(Action step)
        {
            loop.Invoke(step);
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Do(condition))
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20)) throw new TimeoutException("Waited for " + what);
                Thread.Sleep(50);
            }
        }

        public static MainForm OpenMainForm()
        {
            return Do(() =>
            {
                MainForm form = new MainForm();
                form.Show();
                return form;
            });
        }

        /// <summary>The first control of type T under root whose Text is text (any Text when null).</summary>
        public static T Find<T>(Control root, string text = null) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T && (text == null || child.Text == text)) return (T)child;
                T found = Find<T>(child, text);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>A control that MainForm or the viewer keeps in a field of its own.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Clicks a button without waiting for its handler, which may open a modal box.</summary>
        public static void Click(Control root, string text)
        {
            loop.BeginInvoke(new Action(() => Find<Button>(root, text).PerformClick()));
        }

        /// <summary>Waits for an open window (a message box too) with this caption and returns it.</summary>
        public static Form WaitForWindow(string caption)
        {
            Form window = null;
            WaitFor(() => (window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption && f.Visible)) != null, caption);
            return window;
        }

        public static RemoteViewerForm WaitForViewer()
        {
            RemoteViewerForm viewer = null;
            WaitFor(() => (viewer = Application.OpenForms.OfType<RemoteViewerForm>().FirstOrDefault(v => v.Visible)) != null, "the viewer");
            return viewer;
        }

        /// <summary>Answers a message box, as a click on its button would.</summary>
        public static void Answer(Form messageBox, DialogResult answer)
        {
            Do(() => messageBox.DialogResult = answer);
        }
    }
}
