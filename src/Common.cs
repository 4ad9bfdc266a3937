/*
 * Shared helpers: one turns a database value into text (null and DBNull both become an empty
 * string), one is an exception type that carries only a message, and two show error and warning
 * message boxes.
 */
using System;
using System.Windows.Forms;

namespace MES.InterfaceOpen
{
    public class ConvertEx
    {
        /// <summary>
        /// "" for null or DBNull, else the value's text.
        /// </summary>
        public static string ToString(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            return value.ToString();
        }
    }

    public class CustomException : Exception
    {
        public CustomException(string message)
            : base(message)
        {
        }
    }

    public class Msg
    {
        public static void ShowError(string msg)
        {
            // MessageBox.Show is modal, so this returns only after the user closes the box and
            // needs an interactive desktop.
            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Warning(string msg)
        {
            MessageBox.Show(msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
