namespace System.Windows.Forms
{
    /// <summary>
    /// The message box under the name the program and its plug-ins call.
    /// </summary>
    public static class IAMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(text);
        public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons);
    }
}
