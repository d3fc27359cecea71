/*
 * Runs window code on a single-threaded-apartment background thread. A Windows Forms timer on that
 * thread answers dialogs, but its Tick only fires while the thread pumps messages, which happens
 * inside the modal loops that message boxes and ShowDialog start. Run returns the Ui with the
 * collected texts, and it turns a timeout or a failure of the body into an exception that lists
 * those texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Security.Tests.Console
{
    /// <summary>
    /// Runs window code on a thread of its own and answers the dialogs it opens: message boxes are
    /// read (Messages) and closed; other dialogs go to the test's handler, which fills them in and
    /// closes them. Everything is bounded in time.
    /// </summary>
    internal sealed class Ui
    {
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// The default returns false, so any dialog that is not a message box is closed unanswered
        /// unless the test supplies a handler.
        /// </summary>
        public Func<Form, bool> OnDialog = delegate { return false; };
        /// <summary>
        /// Forms already handled, which later ticks skip while a dialog being closed is still
        /// listed as open.
        /// </summary>
        private readonly HashSet<Form> seen = new HashSet<Form>();

        public static Ui Run(Action<Ui> body, Func<Form, bool> onDialog = null, int timeoutMs = 60000)
        {
            Ui ui = new Ui();
            if (onDialog != null)
                ui.OnDialog = onDialog;
            Exception error = null;
            Thread thread = new Thread(delegate ()
            {
                // Tick is raised through the message queue of the thread that creates the timer,
                // so it is created here and not on the caller's thread.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate { ui.Answer(); };
                timer.Start();
                try
                {
                    body(ui);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    timer.Stop();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // On timeout the thread is left running; as a background thread it does not keep the
            // process alive.
            if (!thread.Join(timeoutMs))
                throw new TimeoutException("The window code did not finish; messages: " + string.Join(" | ", ui.Messages));
            if (error != null)
                throw new Exception("Window code failed; messages: " + string.Join(" | ", ui.Messages), error);
            return ui;
        }

        private void Answer()
        {
            // Copied to a list first because closing a form removes it from OpenForms during the
            // loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || !form.Modal || seen.Contains(form))
                    continue;
                seen.Add(form);
                // Only message-box forms have this private field, and its value is the text they
                // show.
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(form));
                    form.Close();
                }
                else if (!OnDialog(form))
                {
                    form.Close();
                }
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            // GetMethod by name alone needs the name to match one method; overloads raise
            // AmbiguousMatchException.
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(owner, args);
        }

        /// <summary>All controls of the form, nested ones included.</summary>
        public static IEnumerable<Control> All(Control parent)
        {
            // Depth-first, each control before its children; the parent itself is not returned.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in All(c))
                    yield return inner;
            }
        }
    }
}
