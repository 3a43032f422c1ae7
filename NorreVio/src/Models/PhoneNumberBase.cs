/*
 * Holds one phone number string, set by the constructor and changeable later.
 */
namespace NorreVio.Models
{
    public class PhoneNumberBase
    {
        public PhoneNumberBase(string _phoneNumber)
        {
            PhoneNumber = _phoneNumber;
        }

        private string bks;

        public string PhoneNumber { get => bks; set => bks = value; }
    }
}
