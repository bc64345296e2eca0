/*
 * Extension helpers for WinForms controls: turning on double buffering, suppressing mouse-wheel
 * handling, and setting numeric and combo box values clamped to their valid range.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace VelteRex
{
    public static class ControlUtils
    {
        public static void EnableDoubleBuffer(this Control control, bool enabled)
        {
            // DoubleBuffered is protected on Control, so it is reached through reflection with
            // NonPublic.
            PropertyInfo propertyInfo = control.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            propertyInfo.SetValue(control, enabled, null);
        }

        private static void HandleMouseWheel(object sender, MouseEventArgs e)
        {
            HandledMouseEventArgs mouseEvent = e as HandledMouseEventArgs;
            if (mouseEvent != null)
            {
                // Marking the wheel event handled stops the control's own wheel handling, such as
                // stepping a NumericUpDown value.
                mouseEvent.Handled = true;
            }
        }

        public static void DisableMouseWheel(this Control control)
        {
            // Removing the handler first means a control passed in twice still has only one
            // handler.
            control.MouseWheel -= new MouseEventHandler(HandleMouseWheel);
            control.MouseWheel += new MouseEventHandler(HandleMouseWheel);
        }

        public static void SetValue(this NumericUpDown numericUpDown, int value)
        {
            decimal realValue = value;

            // Example: with Minimum 0 and Maximum 100, the value 150 is set as 100 and -5 is set
            // as 0.
            if (realValue < numericUpDown.Minimum)
            {
                realValue = numericUpDown.Minimum;
            }
            else if (realValue > numericUpDown.Maximum)
            {
                realValue = numericUpDown.Maximum;
            }

            numericUpDown.Value = realValue;
        }

        public static void SetSelectedIndex(this ComboBox comboBox, int index)
        {
            int realIndex = index;

            // On an empty list, any index of zero or more becomes -1, which clears the selection,
            // while a negative index becomes 0, which the ComboBox rejects.
            if (index < 0)
            {
                realIndex = 0;
            }
            else if (index >= comboBox.Items.Count)
            {
                realIndex = comboBox.Items.Count - 1;
            }

            comboBox.SelectedIndex = realIndex;
        }
    }

}
