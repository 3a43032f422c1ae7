/*
 * Holds basic data about a CRM user: first name, last name, full name and a Guid ID. FullName is
 * stored separately and is not built from the first and last names, so a caller has to set all
 * three to keep them consistent. ID starts as Guid.Empty until it is assigned.
 */
namespace NorreVio.Models
{
    using System;

    public class CrmUser
    {
        private string firstName = null;
        private string lastName = null;
        private Guid id = Guid.Empty;
        private string fullName = null;

        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                this.firstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return this.lastName;
            }
            set
            {
                this.lastName = value;
            }
        }

        public Guid ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string FullName
        {
            get
            {
                return this.fullName;
            }
            set
            {
                this.fullName = value;
            }
        }
    }
}
