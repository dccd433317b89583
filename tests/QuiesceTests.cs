/*
 * Quiesces the server through the Quiesce dialog with a custom setting that blocks logons. A logon
 * from a second registered instance must fail while the block holds and succeed after resume, and
 * the message box each button shows is captured.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TorraTra.Isam;
using TorraTra.ServerMonitor;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The Quiesce dialog: a block the server obeys until it is lifted.
    /// </summary>
    public class QuiesceTests
    {
        [Fact]
        public void BlockedLogonsAreRefusedAndAcceptedAfterResume()
        {
            ServerTabsTests.LoggedOn(form =>
            {
                Quiesce dialog = new Quiesce(Get<Timer>(form, "timer1"));
                // The dialog's option controls are private, so they are reached by reflection and
                // set as a user would set them.
                T Field<T>(string name) => (T)typeof(Quiesce).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                Field<RadioButton>("customRB").Checked = true;
                Field<RadioButton>("noFileBlockRB").Checked = true;
                Field<CheckBox>("blockLogFilesCB").Checked = false;
                Field<RadioButton>("noneRB").Checked = true;
                Field<CheckBox>("blockLogonsCB").Checked = true;
                Field<CheckBox>("noActTranCB").Checked = true;
                dialog.customTimeoutUpDown.Value = 1;

                List<string> shown = new List<string>();
                using (Answer<Form>(box => { shown.Add(box.Text); box.Close(); }))
                {
                    Call<Quiesce>(dialog, "quiesceButton_Click");
                    Assert.Equal(0, mCtree.RegisterCtree("QuiescedLogon"));
                    Assert.Equal(827, ctmon.Logon("GUEST", "guest", "TESTSERVER"));

                    // The resume runs on CtId's connection; the second instance then logs on again
                    // and is removed.
                    mCtree.SwitchCtree("CtId");
                    Call<Quiesce>(dialog, "resumeButton_Click");
                    mCtree.SwitchCtree("QuiescedLogon");
                    Assert.Equal(0, ctmon.Logon("GUEST", "guest", "TESTSERVER"));
                    mCtree.UnRegisterCtree("QuiescedLogon");
                    mCtree.SwitchCtree("CtId");
                }
                // Each of the two buttons shows one box titled Quiesce.
                Assert.Equal(new[] { "Quiesce", "Quiesce" }, shown);
                dialog.Dispose();
            });
        }

        /// <summary>
        /// Invokes a private instance handler of T with a null sender and EventArgs.Empty.
        /// </summary>
        private static void Call<T>(T dialog, string handler)
        {
            typeof(T).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
        }
    }
}
