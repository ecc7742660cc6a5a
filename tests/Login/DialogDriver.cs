using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Daltetec.Pelriro.Sys.Login.Common.View;

namespace Backend.Tests.Login
{
    /// <summary>
    /// Drives the modal dialogs of a login job from a WinForms timer, as a user would: each step waits until the topmost
    /// form is of its kind, then fills boxes and clicks buttons or answers a message box. Message texts are recorded.
    /// A form that no step expects is closed after a few seconds and recorded as "unexpected".
    /// </summary>
    sealed class DialogDriver : IDisposable
    {
        readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> _Steps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread's message loop, so it keeps running while
        /// ShowDialog's modal loop pumps messages.
        /// </summary>
        readonly Timer _Timer = new Timer { Interval = 50 };
        int _IdleTicks;
        public readonly List<string> Messages = new List<string>();

        public DialogDriver()
        {
            _Timer.Tick += OnTick;
            _Timer.Start();
        }

        /// <summary>
        /// This counts steps not yet run. Tests check for 0 to prove every expected dialog
        /// appeared.
        /// </summary>
        public int Pending { get { return _Steps.Count; } }

        /// <summary>Fills the login form (null leaves a box as it is) and clicks OK.</summary>
        public DialogDriver Ok(string userName, string password, string newPassword = null, string confirmation = null, bool unlock = false)
        {
            return Step(f => f is LoginForm, f => {
                Set(f, "_UserName", userName);
                Set(f, "_Password", password);
                if (newPassword != null)
                {
                    ((CheckBox)Find(f, "_Expand")).Checked = true;
                    Set(f, "_NewPassword", newPassword);
                    Set(f, "_ConfirmPassword", confirmation ?? newPassword);
                }
                ((CheckBox)Find(f, "_Clearing")).Checked = unlock;
                ((Button)Find(f, "_Ok")).PerformClick();
            });
        }

        public DialogDriver Cancel()
        {
            return Step(f => f is LoginForm, f => ((Button)Find(f, "_Cancel")).PerformClick());
        }

        /// <summary>Records the text of a control of the login form.</summary>
        public DialogDriver Read(string controlName)
        {
            return Step(f => f is LoginForm, f => Messages.Add(Find(f, controlName).Text));
        }

        /// <summary>Records the text of a message box and answers it.</summary>
        public DialogDriver Answer(DialogResult answer = DialogResult.OK)
        {
            return Step(IsMessageBox, f => {
                // The text is read by reflection from the message box form's private field
                // msgbox_text. The field name must match the WinForms implementation in use.
                Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                // Setting DialogResult closes the modal message box with that answer.
                f.DialogResult = answer;
            });
        }

        public DialogDriver LicenceNotice()
        {
            return Step(f => f is Lizenzhinweis, f => {
                Messages.Add(Find(f, "_Text").Text);
                ((Button)Find(f, "_Ok")).PerformClick();
            });
        }

        DialogDriver Step(Func<Form, bool> kind, Action<Form> action)
        {
            _Steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(kind, action));
            return this;
        }

        static bool IsMessageBox(Form form)
        {
            return form.GetType().Name == "MessageBoxForm";
        }

        static Control Find(Form form, string name)
        {
            // Single throws unless exactly one control, nested ones included, has the name.
            return form.Controls.Find(name, true).Single();
        }

        static void Set(Form form, string name, string text)
        {
            if (text != null)
            {
                Find(form, name).Text = text;
            }
        }

        void OnTick(object sender, EventArgs e)
        {
            // The last visible open form is the newest one and is taken as the topmost.
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (top == null)
            {
                return;
            }
            if (_Steps.Count == 0 || !_Steps.Peek().Key(top))
            {
                // 100 ticks of 50 ms is about 5 seconds before an unmatched form is closed. The
                // same applies when no steps are left.
                if (++_IdleTicks > 100)
                {
                    Messages.Add("unexpected: " + top.GetType().Name);
                    _IdleTicks = 0;
                    top.Close();
                }
                return;
            }
            _IdleTicks = 0;
            Action<Form> action = _Steps.Dequeue().Value;
            // The step is dequeued first so the next tick cannot repeat it. BeginInvoke runs the
            // action after this tick returns, so a modal dialog the click opens does not block the
            // timer.
            top.BeginInvoke((MethodInvoker)(() => action(top)));
        }

        public void Dispose()
        {
            // Steps still queued are never run once the timer is gone.
            _Timer.Dispose();
        }
    }
}
