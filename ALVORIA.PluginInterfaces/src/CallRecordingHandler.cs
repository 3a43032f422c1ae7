/*
 * Delegate type for callbacks that receive one audio file name string.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void CallRecordingHandler(string audiofilename);
}
