/*
 * Callback passing a conversation object, one window handle and a list of handles.
 */
using System;
using System.Collections.Generic;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void ConversationWindowHandleEventDelegate(Object conversationObject, IntPtr handle, List<IntPtr> handleList);

}
