/*
 * Hooks into Ozeki's SIP message processing: incoming messages pass through unchanged, outgoing
 * message text has one literal word replaced everywhere, and no extra headers are added.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace ALVORIA.SIPClientWrapper
{
    // non-public classes ----------
    class SIP_CustomMessageManipulator : ISIPMessageManipulator
    {
        public string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
        {
            return incomingMessageInfo.Message;
        }

        public string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo)
        {
            // String.Replace is ordinal and case-sensitive, so other casings of the word stay
            // unchanged.
            return outgoingMessageInfo.Message.Replace("Ozeki", "FooBar");
        }

        public IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo)
        {
            return null;
        }
    }
}
