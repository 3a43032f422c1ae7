// Stand-in for Microsoft.Office.Uc.Conversation (the communicator client's own conversation object
// behind a Lync SDK conversation): its message history.
using System.Collections.Generic;

namespace Microsoft.Office.Uc
{
    public class Conversation
    {
        public ConversationHistory History { get; } = new ConversationHistory();
    }

    public class ConversationHistory
    {
        public List<string> CurrentHistory { get; } = new List<string>();
    }
}
