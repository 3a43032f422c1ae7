/*
 * Holds one setting, PreventPopup, which is false until set.
 */
namespace NorreVio.Classes
{
    public class CoreSettings
    {
        private bool _preventPopup = false;
        public bool PreventPopup { get => _preventPopup; set => _preventPopup = value; }
    }
}
