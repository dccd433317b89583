/*
 * Drives the monitor form from tests by reaching its private fields and methods through
 * reflection, and closes the modal boxes it opens with timers so that blocking calls can return.
 * NewForm presets the connection fields. The login test then logs on and off, logs on again with
 * an SSL mode set, and finally tries a wrong password, checking the status label and the error
 * text shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TorraTra.Helper;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The monitor's own form, driven through its private handlers as the program runs them.
    /// </summary>
    public class FormTests
    {
        internal static void Set(Form1 form, string field, object value)
        {
            // GetField returns null for an unknown name, so a misspelled field fails here with a
            // null reference.
            typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
        }

        internal static object Call(Form1 form, string method, params object[] args)
        {
            // Invoke boxes the result (null for void methods) and wraps any exception the method
            // throws in a TargetInvocationException.
            return typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        internal static T Get<T>(Form1 form, string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// While the returned timer runs, each modal box of type T the form opens goes to answer,
        /// which closes it or sets its result.
        /// </summary>
        internal static Timer Answer<T>(Action<T> answer) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread, and a modal box's own message loop
            // keeps pumping ticks, so answers arrive while ShowDialog is still blocking.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList takes a copy first, because closing a box changes Application.OpenForms
                // during the loop.
                foreach (T box in Application.OpenForms.OfType<T>().Where(f => f.Modal).ToList())
                    answer(box);
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Answers the message boxes the form opens while the returned timer runs: each box's texts
        /// are added to shown and the box is closed.
        /// </summary>
        internal static Timer AnswerMessageBoxes(List<string> shown)
        {
            return Answer<MessageBoxEx>(box =>
            {
                // Joins every child control's text with "|", so a test can search one string, for
                // example for "Error: 451".
                shown.Add(string.Join("|", box.Controls.Cast<Control>().Select(c => c.Text)));
                box.Close();
            });
        }

        internal static Form1 NewForm(string user, string password)
        {
            Form1 form = new Form1();
            Set(form, "serverName", "TESTSERVER");
            Set(form, "machineName", "");
            Set(form, "userName", user);
            Set(form, "userPassword", new StringBuilder(password));
            Set(form, "showInfoCombo", false);
            return form;
        }

        [Fact]
        public void LoginConnectsAndAWrongPasswordShowsTheConnectionError()
        {
            using (Form1 form = NewForm("ADMIN", "secret"))
            {
                Assert.True((bool)Call(form, "Login", false));
                Assert.True(form.IsLogged);
                Assert.Equal("Connected as : ADMIN", Get<ToolStripStatusLabel>(form, "connToolStripStatusLabel").Text);
                Call(form, "Logoff");
                Assert.Equal("Disconnected", Get<ToolStripStatusLabel>(form, "connToolStripStatusLabel").Text);

                Set(form, "sslIsamMode", 1);
                // Disposing the timer at the end of the using stops it, so later boxes go
                // unanswered.
                using (AnswerMessageBoxes(new List<string>()))
                    Assert.True((bool)Call(form, "Login", false));
                Assert.Equal("Connected with \"Basic\" SSL protocol", Get<ToolStripStatusLabel>(form, "connToolStripStatusLabel").ToolTipText);
                Call(form, "Logoff");

                Set(form, "userPassword", new StringBuilder("wrong"));
                List<string> shown = new List<string>();
                using (AnswerMessageBoxes(shown))
                    Assert.False((bool)Call(form, "Login", false));
                Assert.False(form.IsLogged);
                Assert.Contains(shown, text => text.Contains("Error: 451"));
            }
        }
    }
}
