/*
 * Runs MyForm in a Windows Forms message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace BveConverter
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new MyForm());
        }
    }
}
