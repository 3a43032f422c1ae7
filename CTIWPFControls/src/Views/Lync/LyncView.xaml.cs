namespace CTIWPFControls.Views.Lync
{
    /// <summary>
    /// The chat window: one tab per Lync conversation of its LyncViewModel.
    /// </summary>
    public partial class LyncView
    {
        public LyncView()
        {
            InitializeComponent();
        }
    }
}
