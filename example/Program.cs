/*
 * Builds a small form with a baud-rate box and a serial-port list, and fills the list once the
 * form is shown. A worker thread then writes a device profile, encrypted, to the file named by the
 * first argument, reads it back, and reports whether the two are equal on the console and in an
 * alarm dialog. A WinForms timer ends the process after 30 seconds, whatever is still open.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using VelteRex;

// Example: VelteRex as a calling program uses it. Argument: the profile file to write.
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var form = new Form { Text = "VelteRex example" };
        var baudrate = new NumericUpDown { Minimum = 0, Maximum = 3000000, Dock = DockStyle.Top };
        var ports = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        form.Controls.AddRange(new Control[] { ports, baudrate });
        form.EnableDoubleBuffer(true);
        baudrate.DisableMouseWheel();
        ports.DisableMouseWheel();
        baudrate.SetValue(1500000);

        form.Shown += (s, e) =>
        {
            // A null port list is replaced by an empty one, so the loop also runs when discovery
            // returns nothing.
            foreach (string port in HwInfoUtils.GetSerialPortInfo() ?? new System.Collections.Generic.List<string>())
            {
                ports.Items.Add(HwInfoUtils.GetSerialPortName(port) + (HwInfoUtils.IsDaltazoUsbPort(port) ? " (Daltazo USB)" : ""));
            }
            // Count is one past the last index; SetSelectedIndex clamps it, so with three ports
            // the last one, index 2, is selected.
            ports.SetSelectedIndex(ports.Items.Count);
            TimeoutAlarmDialog.Show(form, ports.Items.Count + " serial ports found", "NOTE");

            new Thread(() =>
            {
                // Runs after the note dialog's call has returned, and reads the baud-rate box from
                // this worker thread.
                var profile = new PrivevioDeviceProfile { DeviceName = "AmebaD", DeviceID = 0x6548, HandshakeBaudrate = (int)baudrate.Value };
                profile.Images.Add(new ImageInfo("km0_boot_all.bin", 0x08000000, 0x08003FFF, false, 1, true, "boot"));
                // Needs a path as args[0]; true asks for the encrypted file form.
                JsonUtils.SaveToFile(args[0], profile, true);
                bool same = profile.Equals(JsonUtils.LoadFromFile(args[0], typeof(PrivevioDeviceProfile), true));
                string outcome = string.Format("Profile written to {0} and read back: {1}", args[0], same);
                Console.WriteLine(outcome);
                // HandleAlarm is called from the worker and shows the dialog on the form's thread.
                AlarmUtils.HandleAlarm(form, same ? AlarmLevel.Note : AlarmLevel.Error, outcome);
            }).Start();
        };

        // under Xvfb no one presses OK: end after half a minute
        var quit = new System.Windows.Forms.Timer { Interval = 30000 };
        quit.Tick += (s, e) => Environment.Exit(0);
        quit.Start();
        Application.Run(form);
    }
}
