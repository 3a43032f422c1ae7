namespace CTIWPFControls.ViewModel
{
    /// <summary>
    /// The state of one list in the preview dialer (PDPreviewItem.DialerState).
    /// </summary>
    public enum DialerStateEnum
    {
        Unknown,
        Idle,
        Empty,
        Startup,
        Autocalling,
        Precalling,
        Dialing,
        Connected,
        Postprocessing,
        SkippingCall,
        Ignored,
        PDLChanged,
        CampaignCancelled,
        Finished,
    }
}
