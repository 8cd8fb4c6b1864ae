using System;
using System.Windows.Forms;

namespace Trowl
{
    static class Program
    {
        /// <summary>
        /// The main entry point: the login window, which stays as the tray program's form.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new TrowlLoad());
        }
    }
}
