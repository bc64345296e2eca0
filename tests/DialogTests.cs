/*
 * xUnit tests for the alarm dialogs, HandleAlarm and the control helpers, run one at a time
 * because one test swaps the process-wide console output and OkPresser scans every open form.
 * OkPresser plays the user: a 50 ms WinForms timer, which ticks only while a message loop on its
 * thread runs, such as the one a modal dialog pumps, finds each newly visible AlarmForm, records
 * its title and label text, notes whether it was reached without cross-thread invocation, and
 * clicks its accept button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VelteRex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Presses OK on each alarm dialog that opens, as a user would, and notes what it showed.
sealed class OkPresser : IDisposable
{
    public readonly List<string> Titles = new List<string>();
    public readonly List<string> Texts = new List<string>();
    public bool OnOwnersThread = true;
    /// <summary>
    /// Forms already handled, so a dialog still visible on the next tick is neither recorded nor
    /// clicked twice.
    /// </summary>
    private readonly HashSet<Form> m_Pressed = new HashSet<Form>();
    private readonly System.Windows.Forms.Timer m_Timer = new System.Windows.Forms.Timer { Interval = 50 };

    public OkPresser()
    {
        m_Timer.Tick += (s, e) =>
        {
            // ToList copies first, because clicking OK closes the form and changes
            // Application.OpenForms during the loop.
            foreach (Form form in Application.OpenForms.OfType<AlarmForm>().ToList())
            {
                if (form.Visible && m_Pressed.Add(form))
                {
                    Titles.Add(form.Text);
                    Texts.Add(form.Controls.Find("label_Text", true)[0].Text);
                    // One form owned by another thread makes the flag false for good.
                    OnOwnersThread &= !form.InvokeRequired;
                    form.AcceptButton.PerformClick();
                }
            }
        };
        m_Timer.Start();
    }

    public void Dispose()
    {
        m_Timer.Dispose();
    }
}

public class DialogTests
{
    [Fact]
    public void AlarmDialogReturnsOkWhenOkIsPressed()
    {
        using (var presser = new OkPresser())
        using (var owner = new Form())
        {
            owner.Show();
            // Show returns the result only after the presser clicks, with or without an owner.
            Assert.Equal(DialogResult.OK, AlarmDialog.Show("Saved", "NOTE"));
            Assert.Equal(DialogResult.OK, AlarmDialog.Show(owner, "Port lost", "WARNING"));
            Assert.Equal(new[] { "NOTE", "WARNING" }, presser.Titles);
            Assert.Equal(new[] { "Saved", "Port lost" }, presser.Texts);
        }
    }

    [Fact]
    public void TimedDialogCountsDownAndClosesItself()
    {
        using (var form = new AlarmForm())
        {
            Control label = form.Controls.Find("label_Text", true)[0];
            var texts = new List<string>();
            label.TextChanged += (s, e) => texts.Add(label.Text);

            // No presser here: the dialog ends itself with Cancel when the count from 2 runs out.
            // After an opening text, the label shows the starting count 2, then "Done (1)." and
            // "Done (0).".
            Assert.Equal(DialogResult.Cancel, form.ShowDialog("Done", "NOTE", 2));
            Assert.Contains("(2)", texts[1]);
            Assert.Equal(new[] { "Done (1).", "Done (0)." }, texts.Skip(2));
        }
    }

    [Fact]
    public void TimedDialogClosedWithOkStopsItsTimer()
    {
        using (var presser = new OkPresser())
        using (var form = new AlarmForm())
        {
            // OK on the first tick ends the dialog before the count of 10 runs out; the private
            // m_Timer, read by reflection, must then be stopped.
            Assert.Equal(DialogResult.OK, form.ShowDialog("Early", "NOTE", 10));
            var timer = (System.Windows.Forms.Timer)typeof(AlarmForm)
                .GetField("m_Timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            Assert.False(timer.Enabled);

            // Texts[1] is this dialog's text, since "Early" is Texts[0]; its default count shows
            // as (10).
            TimeoutAlarmDialog.Show("Bye", "NOTE");
            Assert.Contains("Bye(10)", presser.Texts[1]);
        }
    }

    [Fact]
    public void HandleAlarmTitlesTheDialogByLevelAndFatalClosesTheOwner()
    {
        using (var presser = new OkPresser())
        using (var owner = new Form())
        {
            owner.Show();
            AlarmUtils.HandleAlarm(owner, AlarmLevel.Note, "Ready");
            AlarmUtils.HandleAlarm(owner, AlarmLevel.Warning, "Slow");
            // The trailing arguments fill the format string, so "Code {0}" with 7 shows "Code 7".
            AlarmUtils.HandleAlarm(owner, AlarmLevel.Error, "Code {0}", 7);
            // The first three levels leave the owner open; only Fatal disposes it once its dialog
            // is pressed.
            Assert.False(owner.IsDisposed);
            AlarmUtils.HandleAlarm(owner, AlarmLevel.Fatal, "Gone");

            Assert.Equal(new[] { "NOTE", "WARNING", "ERROR", "FATAL ERROR" }, presser.Titles);
            Assert.Equal(new[] { "Ready", "Slow", "Code 7", "Gone" }, presser.Texts);
            Assert.True(owner.IsDisposed);
        }
    }

    [Fact]
    public void HandleAlarmFromAnotherThreadRunsOnTheOwnersThread()
    {
        using (var presser = new OkPresser())
        using (var owner = new Form())
        {
            owner.Show();
            var calls = new ThreadStart[]
            {
                () => AlarmUtils.HandleAlarm(owner, AlarmLevel.Warning, "Plain"),
                () => AlarmUtils.HandleAlarm(owner, AlarmLevel.Error, "Lost {0}", "COM3")
            };
            foreach (ThreadStart call in calls)
            {
                // The count before the call, so the wait below ends when one new dialog is
                // recorded.
                int shown = presser.Texts.Count;
                var worker = new Thread(call);
                worker.Start();
                // Join blocks the owner's thread, so HandleAlarm on the worker must return without
                // waiting for that thread, or Join would never end. DoEvents then pumps messages
                // so the posted call and the presser's timer run, for at most 10 seconds.
                worker.Join();
                DateTime end = DateTime.Now.AddSeconds(10);
                while (presser.Texts.Count == shown && DateTime.Now < end)
                {
                    Application.DoEvents();
                }
            }

            Assert.Equal(new[] { "Plain", "Lost COM3" }, presser.Texts);
            Assert.True(presser.OnOwnersThread);
        }
    }

    [Fact]
    public void HandleAlarmLogsAFailureInsteadOfThrowing()
    {
        // A disposed owner makes showing the dialog fail; HandleAlarm must catch that and write a
        // line to the console instead.
        var owner = new Form();
        owner.Dispose();
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            AlarmUtils.HandleAlarm(owner, AlarmLevel.Error, "Unseen");
        }
        finally
        {
            Console.SetOut(console);
        }
        // level = 2 is the numeric value of AlarmLevel.Error.
        Assert.StartsWith("Fail to handle fault level = 2, text = Unseen", log.ToString());
    }

    [Fact]
    public void ControlUtilsClampAndSwallowTheWheel()
    {
        var number = new NumericUpDown { Minimum = 1, Maximum = 10 };
        // SetValue clamps: 50 becomes the maximum 10 and -5 the minimum 1, where assigning Value
        // directly would throw ArgumentOutOfRangeException.
        number.SetValue(50);
        Assert.Equal(10m, number.Value);
        number.SetValue(-5);
        Assert.Equal(1m, number.Value);

        var combo = new ComboBox();
        combo.Items.AddRange(new object[] { "COM1", "COM3", "COM4" });
        // SetSelectedIndex clamps as well: 9 becomes the last index 2, and -1 becomes 0, so -1
        // cannot clear the selection.
        combo.SetSelectedIndex(9);
        Assert.Equal(2, combo.SelectedIndex);
        combo.SetSelectedIndex(-1);
        Assert.Equal(0, combo.SelectedIndex);

        combo.DisableMouseWheel();
        var wheel = new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, 120);
        // OnMouseWheel is protected, so it is raised by reflection; Handled starts false and is
        // true only if the helper swallowed the wheel.
        typeof(Control).GetMethod("OnMouseWheel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(combo, new object[] { wheel });
        Assert.True(wheel.Handled);

        combo.EnableDoubleBuffer(true);
        // DoubleBuffered is a protected property, so it is read by reflection.
        Assert.True((bool)typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(combo));
    }
}
