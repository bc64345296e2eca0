/*
 * Shows a fault message to the user from any thread, with a title chosen by alarm level.
 * HandleAlarm checks whether the owner form needs marshalling and, if it does, queues OnFault on
 * the owner's UI thread; otherwise it calls OnFault directly.
 */
using System;
using System.Windows.Forms;

namespace VelteRex
{
    public static class AlarmUtils
    {
        private delegate void OnFaultDelegate(Form owner, AlarmLevel level, string text);

        public static void OnFault(Form owner, AlarmLevel level, string text)
        {
            try
            {
                switch (level)
                {
                    case AlarmLevel.Warning:
                        AlarmDialog.Show(owner, text, "WARNING");
                        break;
                    case AlarmLevel.Error:
                        AlarmDialog.Show(owner, text, "ERROR");
                        break;
                    case AlarmLevel.Fatal:
                        // The dialog is modal, so the owner is closed only after the user
                        // dismisses the message.
                        AlarmDialog.Show(owner, text, "FATAL ERROR");
                        owner.Close();
                        break;
                    default:
                        AlarmDialog.Show(owner, text, "NOTE");
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception from showing the dialog or from closing the owner is written to the
                // console and not rethrown.
                Console.WriteLine("Fail to handle fault level = {0}, text = {1}: {2}", (int)level, text, ex.Message);
            }
        }

        public static void HandleAlarm(Form owner, AlarmLevel level, string text)
        {
            if (owner.InvokeRequired)
            {
                // BeginInvoke does not wait, so HandleAlarm returns before the dialog is shown or
                // dismissed.
                owner.BeginInvoke(new OnFaultDelegate(OnFault), new object[] { owner, level, text });
            }
            else
            {
                OnFault(owner, level, text);
            }
        }

        public static void HandleAlarm(Form owner, AlarmLevel level, string format, params object[] objects)
        {
            // Formatting runs on the calling thread, outside OnFault's try block, so a bad format
            // string throws to the caller.
            string text = string.Format(format, objects);

            if (owner.InvokeRequired)
            {
                owner.BeginInvoke(new OnFaultDelegate(OnFault), new object[] { owner, level, text });
            }
            else
            {
                OnFault(owner, level, text);
            }
        }

    }
}
