/*
 * Runs the Windows Forms message loop until MainForm closes.
 */
using System;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.Run(new MainForm());
    }
}
