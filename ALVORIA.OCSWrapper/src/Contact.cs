/*
 * Wraps a UCC contact and its presentity, subscribing itself to their COM events and caching a
 * display name, an availability text and phone numbers. Data flows down a chain of subscriptions:
 * presentity context events lead to context subscriptions, then to instance subscriptions, and
 * instance value changes are dispatched by category name to private update methods. Those methods
 * overwrite the cached fields and raise ContactPropertyUpdated. Until the first update, the cached
 * name is the contact URI and the availability is "Unavailable". COM failures are reported through
 * Utilities.ReportError or swallowed rather than thrown to callers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.UccApi;
using System.Text;

namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Receives the Contact whose cached values were just refreshed, so one handler can serve many
    /// contacts.
    /// </summary>
    public delegate void ContactPropertyUpdatedEventHandler(Contact contact);
    /// <summary>
    /// Implementing all four event interfaces lets this one object be passed as the sink to each
    /// Utilities.Advise call below.
    /// </summary>
    public class Contact : _IUccPresentityEvents, _IUccCategoryContextEvents, _IUccCategoryInstanceEvents, _IUccContactEvents
    {


        #region Fields

        private UccPresentity presentity;
        private UccContact contact;
        private string _DisplayName;
        private string _Availability;
        private string _Phones;
        /// <summary>
        /// Only the key Utilities.exquiPhoneURLKey is ever written here; entries are overwritten on
        /// later updates but never removed.
        /// </summary>
        private Dictionary<string, string> _phoneList = new Dictionary<string, string>();
        /// <summary>
        /// Stays null until a handler is added, which is why every raise site checks it first.
        /// </summary>
        private ContactPropertyUpdatedEventHandler _contactPropertyUpdatedEventHandler;

        #endregion

        #region Methods
        public Contact(UccContact contact, UccPresentity presentity)
        {
            try
            {
                this.contact = contact;
                this.presentity = presentity;
                // Both Advise calls write to this same local, and the cookie is not kept after the
                // constructor returns.
                int Cookie;
                Utilities.Advise<_IUccPresentityEvents>(this.presentity, this, out Cookie);
                Utilities.Advise<_IUccContactEvents>(this.contact, this, out Cookie);
                // This must follow the assignment of contact, because Uri reads contact.Uri.
                _DisplayName = Uri;
                _Availability = "Unavailable";
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // The object is still constructed after a failure, so fields assigned before the
                // failing call stay unset.
                Utilities.ReportError(e.ToString());
            }
        }
        #endregion

        #region Properties

        public string Uri { get { return contact.Uri.UserAtHost; } }

        /// <summary>
        /// Builds a new list on each read, leaving out the group named
        /// Utilities.AllContactsGroupName; a null or empty collection gives an empty list.
        /// </summary>
        public List<string> ContactGroups
        {
            get
            {
                IUccCollection groups = contact.Groups;
                List<string> result = new List<string>();
                if (groups != null && groups.Count > 0)
                {
                    foreach (IUccGroup group in groups)
                    {
                        if (group.Name != Utilities.AllContactsGroupName)
                        {
                            result.Add(group.Name);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Each read casts the contact and creates a new publishable instance, so two reads give
        /// two instances.
        /// </summary>
        public IUccCategoryInstance PublishableCategoryInstance { get { return ((IUccCategoryInstance)contact).CreatePublishableCategoryInstance(); } }

        public string DisplayName { get { return _DisplayName; } }

        public string Availability { get { return _Availability; } }

        public string Phones { get { return _Phones; } }

        /// <summary>
        /// Returns the live dictionary, so callers see later updates and can change its contents.
        /// </summary>
        public Dictionary<string, string> PhoneList { get { return _phoneList; } }

        public UccPresentity Presentity { get { return presentity; } }

        public UccContact i_Contact { get { return contact; } }

        public event ContactPropertyUpdatedEventHandler ContactPropertyUpdated
        {
            add { _contactPropertyUpdatedEventHandler += value; }
            remove { _contactPropertyUpdatedEventHandler -= value; }
        }

        #endregion
        #region _IUccPresentityEvents and _IUccCategoryContextEvents Implementation

        void _IUccPresentityEvents.OnCategoryContextAdded(UccPresentity pu, UccCategoryContextEvent newCategoryContextEvent)
        {
            try
            {
                // Only state and contact-card contexts get a subscription, so instances of other
                // categories never reach OnCategoryInstanceValueModified. This test uses exact
                // ordinal equality, unlike the case-insensitive test used later.
                if (newCategoryContextEvent.CategoryContext.Name == Utilities.StateCategoryName
                    || newCategoryContextEvent.CategoryContext.Name == Utilities.ContactCardCategoryName)
                {
                    IUccCategoryContext context = newCategoryContextEvent.CategoryContext;
                    int Cookie;
                    Utilities.Advise<_IUccCategoryContextEvents>(context, this, out Cookie);
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                string errString = e.ToString();
                if (errString != null)
                    Utilities.ReportError(errString);
            }
        }

        /// <summary>
        /// Removal is ignored, so cached values keep whatever the last update set.
        /// </summary>
        void _IUccPresentityEvents.OnCategoryContextRemoved(UccPresentity pu, UccCategoryContextEvent oldCategoryContextEvent) { }


        /// <summary>
        /// Every instance added to a subscribed context is advised, since filtering by category
        /// already happened at context level.
        /// </summary>
        void _IUccCategoryContextEvents.OnCategoryInstanceAdded(IUccCategoryContext context, UccCategoryInstanceEvent newCategoryInstanceEvent)
        {
            try
            {
                IUccCategoryInstance instance = newCategoryInstanceEvent.CategoryInstance;

                int Cookie;
                Utilities.Advise<_IUccCategoryInstanceEvents>(instance, this, out Cookie);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                string errString = e.ToString();
                if (errString != null)
                    Utilities.ReportError(errString);

            }
        }


        void _IUccCategoryContextEvents.OnCategoryInstanceRemoved(IUccCategoryContext context, UccCategoryInstanceEvent oldCategoryInstanceEvent) { }

        void _IUccCategoryInstanceEvents.OnCategoryInstanceValueModified(IUccCategoryInstance c, object p)
        {
            try
            {
                // This is a case-insensitive match under the current culture. State-category and
                // contact-card changes update the cached values.
                if (StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true).Compare(c.CategoryContext.Name, Utilities.StateCategoryName) == 0)
                {
                    // Any COMException that escapes the update methods is caught here and
                    // reported.
                    updateContactProperties(c);
                }
                else if (StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true).Compare(c.CategoryContext.Name, Utilities.ContactCardCategoryName) == 0)
                {
                    updateContactCardProperties(c);
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                string errString = e.ToString();
                if (errString != null)
                    Utilities.ReportError(errString);

            }
        }
        #endregion

        #region _IUContactEvents
        void _IUccContactEvents.OnAddedToGroup(UccContact c, UccGroupMembershipEvent p) { }
        void _IUccContactEvents.OnContactExtensionChanged(UccContact c, object p) { }

        void _IUccContactEvents.OnExternalUriChanged(UccContact c, object p) { }
        void _IUccContactEvents.OnNameChanged(UccContact c, object p) { }
        void _IUccContactEvents.OnRemovedFromGroup(UccContact c, UccGroupMembershipEvent p) { }

        #endregion

        /// <summary>
        /// A DisplayName "A" and an availability "B" give "A_B_", with a trailing underscore.
        /// </summary>
        public override string ToString() { return DisplayName + "_" + _Availability + "_"; }

        #region Private Methods

        /// <summary>
        /// The display name and the phones are read in separate try blocks, so a failure in one
        /// still lets the other update.
        /// </summary>
        private void updateContactCardProperties(IUccCategoryInstance instance)
        {
            System.Text.StringBuilder sb = null;
            IUccPresenceContactCardInstance contactCardInstance = (IUccPresenceContactCardInstance)instance;
            try
            {
                _DisplayName = ((IUccPresenceContactCardIdentity)contactCardInstance.Identity).DisplayName;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            try
            {
                // For two phones "tel:1" and "tel:2", _Phones becomes "tel:1\ntel:2\n". When
                // several URLs contain the base, the last one wins in _phoneList. The match
                // lowercases only the URL, so a base containing uppercase letters can never match.
                if (contactCardInstance.Phones.Count > 0)
                {
                    sb = new System.Text.StringBuilder();
                    foreach (IUccPresenceContactCardPhone phone in contactCardInstance.Phones)
                    {
                        sb.Append(phone.Url);
                        sb.Append('\n');
                        if (phone.Url.ToLower().Contains(Utilities.exquiPhoneURLBase))
                        {
                            _phoneList[Utilities.exquiPhoneURLKey] = phone.Url;
                        }
                    }
                    _Phones = sb.ToString();

                }
                else
                {
                    // _phoneList is left unchanged here, so an earlier entry survives a card with
                    // no phones.
                    _Phones = Utilities.DefaultInvalidPhone;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }

            // Raised even when both reads above failed, in which case handlers see the previous
            // values.
            if (_contactPropertyUpdatedEventHandler != null)
            {
                _contactPropertyUpdatedEventHandler(this);
            }
        }



        /// <summary>
        /// Casts to a state instance and then calls the overload that takes
        /// IUccPresenceStateInstance, not the contact-card overload above.
        /// </summary>
        private void updateContactProperties(IUccCategoryInstance instance)
        {

            try
            {
                IUccPresenceStateInstance instancePresence = (IUccPresenceStateInstance)instance;

                UCC_PRESENCE_STATE_TYPE stateType = instancePresence.Type;
                switch (stateType)
                {
                    case UCC_PRESENCE_STATE_TYPE.UCCPST_USER_STATE:
                        // User, machine and phone states share the same availability logic;
                        // UCCPST_UNKNOWN leaves the cached values alone.
                        updateContactCardProperties(instancePresence);
                        break;
                    case UCC_PRESENCE_STATE_TYPE.UCCPST_MACHINE_STATE:
                        updateContactCardProperties(instancePresence);
                        break;
                    case UCC_PRESENCE_STATE_TYPE.UCCPST_PHONE_STATE:
                        updateContactCardProperties(instancePresence);
                        break;

                    case UCC_PRESENCE_STATE_TYPE.UCCPST_UNKNOWN:
                        break;
                }

                // It is skipped when the overload throws a COMException, because control jumps
                // straight to the catch below.
                if (_contactPropertyUpdatedEventHandler != null)
                {
                    _contactPropertyUpdatedEventHandler(this);
                }

            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                Utilities.ReportError(e.ToString());
            }
        }

        /// <summary>
        /// Has no try block of its own, so COM failures here propagate to updateContactProperties.
        /// </summary>
        private void updateContactCardProperties(IUccPresenceStateInstance instance)
        {
            IUccCollection presenceActivities = instance.Activities;
            if (presenceActivities.Count > 0)
            {
                foreach (IUccPresenceActivity presenceActivity in presenceActivities)
                {
                    int lowerBound, upperBound;
                    // The range check is inclusive. With bounds 3000 and 4499, an availability of
                    // 3000 or 4499 matches and 4500 is skipped.
                    presenceActivity.GetAvailabilityRange(out lowerBound, out upperBound);
                    if ((instance.Availability < lowerBound) || (instance.Availability > upperBound))
                        continue;

                    // Each custom string overwrites the previous one, so the last string of the
                    // last matching activity wins. If no activity matches, _Availability keeps its
                    // earlier value.
                    foreach (UccLocaleString customString in presenceActivity.CustomStrings)
                    {
                        _Availability = customString.String;
                    }
                }
            }
            else
            {

                // Runs only when there are no activities at all. An availability of 3500 gives
                // "3500_" followed by whatever Utilities.AvailabilityIntToString returns for 3500.
                _Availability = instance.Availability.ToString() + "_" + Utilities.AvailabilityIntToString(instance.Availability);

            }


        }
        #endregion
    }
}
