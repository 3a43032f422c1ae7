using System;
using System.Collections.Generic;

namespace ALVORIA.InInWrapper
{
    /// <summary>
    /// The names of the interaction attributes that changed.
    /// </summary>
    public class AttributesEventArgs : EventArgs
    {
        public AttributesEventArgs(string[] interactionAttributeNames)
        {
            InteractionAttributeNames = new List<string>(interactionAttributeNames);
        }

        public List<string> InteractionAttributeNames { get; }
    }
}
