/*
 * Wraps one string as a Messenger payload; Message starts empty until the constructor sets it.
 */
namespace NorreVio.Classes.ModelPDL
{
    public class WebControlMsq
    {
        public string Message = string.Empty;

        public WebControlMsq(string s)
        {
            Message = s;
        }
    }
}
