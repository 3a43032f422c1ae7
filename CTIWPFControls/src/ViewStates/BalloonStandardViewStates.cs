namespace CTIWPFControls.ViewStates
{
    /// <summary>
    /// The visual states of the call balloon; each name is the visual state the balloon goes to.
    /// </summary>
    public static class BalloonStandardViewStates
    {
        public enum VisualStateGroupActiveCallEnum
        {
            InActiveCallViewState,
            IsOfferingCallViewState,
            IsActiveCallViewState,
        }

        public enum VisualStateGroupBalloonContentEnum
        {
            DefaultState,
            OfferingCallState,
            CallResolveCrmFoundsState,
            IncomingCallResolveCrmFoundsState,
            OutgoingCallResolveCrmFoundsState,
            OutgoingCallSelectCrmNumbersState,
            ChatResolveCrmFoundsState,
            ConferenceResolveCrmFoundsState,
        }
    }
}
