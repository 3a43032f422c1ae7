using ININ.IceLib.Interactions;

namespace ALVORIA.InInWrapper
{
    /// <summary>
    /// The call the plug-in tracks: the interaction of the user queue it was made from.
    /// </summary>
    internal class InInCallData
    {
        public InInCallData(Interaction interaction)
        {
            Interaction = interaction;
        }

        public Interaction Interaction { get; }
    }
}
