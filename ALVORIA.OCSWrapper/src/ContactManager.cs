/*
 * Wraps a UccApi COM session for one signed-in user: it signs in, finds or is given a signaling
 * server, enables the endpoint, subscribes to the user's contact list and to the presence of
 * contacts being added, and publishes contact additions and removals. Signin builds the platform
 * and endpoint and then starts either server discovery or a direct enable. OnFindServer and
 * OnEnable walk the discovered servers until one enables, after which PrepareSubscription starts
 * the subscriptions. The class registers itself through Utilities.Advise as the sink for the UCC
 * event interfaces it implements, so most of its state is written and read inside those callbacks
 * rather than by direct calls. Presence changes end up in ContactsDict and are raised through
 * ContactPresenceValueEvent, while Shutdown disables the endpoint and the OnDisable and OnShutdown
 * callbacks then tear down the platform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Microsoft.Office.Interop.UccApi;

using ALVORIA.OCSWrapper;

namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// One object receives platform, endpoint, subscription, presentity, category, publication and
    /// signaling-server callbacks, and the fields below hold one session's state shared across all
    /// of them.
    /// </summary>
    public class ContactManager
        : _IUccPlatformEvents, _IUccEndpointEvents, _IUccSubscriptionEvents,
        _IUccPresentityEvents, _IUccCategoryContextEvents, _IUccPublicationEvent,
        _IUccCategoryInstanceEvents, _IUccServerSignalingSettingsEvents
    {
        /// <summary>
        /// Set by Signin and cleared by OnDisable, or by OnEnable once no further discovered server
        /// is left; PrepareSubscription casts this same object to the subscription and publication
        /// managers.
        /// </summary>
        private IUccEndpoint _endpoint;
        /// <summary>
        /// Enumerator over the servers returned by FindServer; OnFindServer positions it on the
        /// first server and each failed enable in OnEnable advances it one step, and no list is
        /// built when the server is given by hand.
        /// </summary>
        private IEnumerator _keysEnumSignalingAddress;
        /// <summary>
        /// Created anew on each Signin; OnShutdown sets it to null once platform shutdown
        /// completes.
        /// </summary>
        private UccPlatform _platform;
        private UccUriManager _uriManager;
        private ReturnError _toast = new ReturnError();
        /// <summary>
        /// While set, Signin skips Initialize; only OnShutdown clears it.
        /// </summary>
        private bool _platformInitialized;

        /// <summary>
        /// Both managers are the endpoint itself cast to another interface, assigned in
        /// PrepareSubscription after a successful enable; AddContact and the publication helpers
        /// use _publicationManager, so they depend on that step having run.
        /// </summary>
        private IUccSubscriptionManager _subscriptionManager;
        private IUccPublicationManager _publicationManager;
        private IUccContainerMembershipManager _containerManager;
        /// <summary>
        /// Subscription on the signed-in user's own presentity for the "contact" category, which
        /// delivers the contact list; OnSubscribe reports progress only for this subscription.
        /// </summary>
        private UccSubscription _contactSubscription;
        // this is the global subscription that handles the presence of all contacts
        private IUccSubscription _contactPresenceSubscription;
        /// <summary>
        /// The user's own presentity inside _contactSubscription; OnSubscribe reads operation
        /// progress for it.
        /// </summary>
        private UccPresentity _contactPresentity;
        private bool _needsDiscovery;
        /// <summary>
        /// The URI passed to Signin, parsed to create the endpoint.
        /// </summary>
        private string _localUri;
        /// <summary>
        /// Set by AddContact; OnCategoryInstanceAdded compares each incoming contact URI with it by
        /// exact, case-sensitive string equality, and only a match gets a presence subscription.
        /// </summary>
        public string SearchedContactUri = string.Empty;
        public string ContactAvailability = string.Empty;
        /// <summary>
        /// _displayName and _availability are filled in OnCategoryInstanceValueModified and each
        /// holds only the latest value received, whichever advised instance raised it.
        /// </summary>
        string _displayName;
        string _availability;
        /// <summary>
        /// Set by OnIpAddrChange and Shutdown and not reset in this class; while set,
        /// OnCategoryInstanceRemoved ignores removed contacts.
        /// </summary>
        private bool networkFailure;
        private ReturnError error;

        /// <summary>
        /// Receives the contact's display name in conAddress, not its URI, followed by its
        /// availability text.
        /// </summary>
        public delegate void ContactPresenceValueEventHandler(string conAddress, string avail);

        public event ContactPresenceValueEventHandler ContactPresenceValueEvent;

        /// <summary>
        /// Maps each contact's display name to its latest availability text; two contacts with the
        /// same display name share one entry, and the later update overwrites the earlier one.
        /// </summary>
        public Dictionary<string, string> ContactsDict = new Dictionary<string, string>();

        /// <summary>A basic constructor to establish objects in our ContactManager class./// </summary>
        public ContactManager()
        {
            error = new ReturnError();
        }

        /// <summary>A property to the Endpoint for this instance OCS.</summary>
        /// <remarks>The Endpoint for OCS is used to make calls to the API.</remarks>
        public IUccEndpoint Endpoint
        {
            get { return this._endpoint; }
            set { this._endpoint = value; }
        }
        /// <summary>
        /// Setting Platform, Endpoint or UriManager replaces the object that the event handlers and
        /// StartContactSubscription use; Signin overwrites all three.
        /// </summary>
        public UccPlatform Platform
        {
            get { return this._platform; }
            set { this._platform = value; }
        }
        public UccUriManager UriManager
        {
            get { return this._uriManager; }
            set { this._uriManager = value; }
        }

        /// <summary>
        /// Only a completed shutdown clears the platform and the initialized flag, so a later
        /// Signin initializes its new platform again.
        /// </summary>
        void _IUccPlatformEvents.OnShutdown(UccPlatform sender, IUccOperationProgressEvent eventInfo)
        {
            try
            {
                if (eventInfo.IsComplete)
                {
                    this._platform = null;
                    this._platformInitialized = false;
                }
            }
            catch (COMException ex)
            {
                Utilities.ReportError(ex.ToString());
            }
        }


        /// <summary>
        /// Any IP address change marks a network failure, which from then on stops
        /// OnCategoryInstanceRemoved from handling removed contacts.
        /// </summary>
        void _IUccPlatformEvents.OnIpAddrChange(UccPlatform sender, object info)
        {
            this.networkFailure = true;
            Utilities.ReportError("Address Change");
        }

        void _IUccEndpointEvents.OnEnable(IUccEndpoint sender, IUccOperationProgressEvent eventInfo)
        {

            try
            {
                Console.WriteLine(StringLookup.bu(544015444));

                // Intermediate progress events are ignored; only the final result decides between
                // subscribing and retrying.
                if (!eventInfo.IsComplete)
                    return;

                // A non-negative status code is success under the HRESULT convention, and
                // subscriptions can only be prepared once the endpoint is enabled.
                if (eventInfo.StatusCode >= 0)
                {
                    this.PrepareSubscription();

                    Console.WriteLine("Become a regular enable complete.");
                    return;
                }

                bool foundAddr = false;

                // check host enabling retry
                IUccServerSignalingSettings signaling =
                    (IUccServerSignalingSettings)this._endpoint;

                // Failure path: with three servers found, OnFindServer uses the first, two failed
                // enables move to the second and third, and a third failure finds no more and
                // drops the endpoint.
                if (_keysEnumSignalingAddress != null)
                    foundAddr = _keysEnumSignalingAddress.MoveNext();

                if (foundAddr)
                {
                    signaling.Server = (IUccSignalingServer)_keysEnumSignalingAddress.Current;

                    Console.WriteLine("Retrying server: " + signaling.Server.ServerAddress.ToString());

                    // Retry the enable with next server found
                    sender.Enable(null);
                }
                else
                {
                    Console.WriteLine("Connection using server failed");
                    // With the endpoint cleared, Shutdown goes straight to platform shutdown
                    // instead of disabling first.
                    this._endpoint = null;
                }
            }
            catch (COMException ex)
            {
                Utilities.ReportError(ex.ToString());
            }
        }
        /// <summary>
        /// Called from OnEnable after success. Any exception here, including a failed cast, is
        /// caught and dropped without a report, so a failure leaves the managers unset.
        /// </summary>
        public void PrepareSubscription()
        {
            try
            {
                this._subscriptionManager = (IUccSubscriptionManager)this._endpoint;
                this._publicationManager = (IUccPublicationManager)this._endpoint;

                this.StartContactSubscription();
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Completion of Disable drops the endpoint and then shuts the platform down, which
        /// finishes in OnShutdown; this is the second stage of Shutdown's endpoint path.
        /// </summary>
        void _IUccEndpointEvents.OnDisable(IUccEndpoint sender, IUccOperationProgressEvent eventInfo)
        {
            try
            {
                Console.WriteLine(StringLookup.bu(544015830));
                String computerName = sender.Uri.Value;
                if (!eventInfo.IsComplete)
                    return;
                this._endpoint = null;
                Console.WriteLine(StringLookup.bu(544015780));
                if (this._platform != null)
                {
                    this._platform.Shutdown(null);
                }
            }
            catch (COMException ex)
            {
                Utilities.ReportError(ex.ToString());
            }
        }

        void _IUccSubscriptionEvents.OnQuery(UccSubscription subscription, UccSubscriptionEvent eventInfo) { }

        void _IUccSubscriptionEvents.OnSubscribe(UccSubscription subscription, UccSubscriptionEvent eventInfo)
        {
            // Only progress for the contact-list subscription is examined; the presence
            // subscription's events fall through without output.
            if (subscription == this._contactSubscription)
            {
                // Progress is reported per presentity, so the user's own presentity selects the
                // entry for this subscription.
                IUccOperationProgressEvent progress = eventInfo.GetOperationInfo(this._contactPresentity);

                if (progress.IsComplete)
                {
                    if (progress.StatusCode >= 0)
                    {
                        Console.WriteLine("Contact Subscribe Complete");
                    }
                    else
                    {
                        Console.WriteLine("Contact Subscribe Failed");
                    }
                }
            }
        }

        void _IUccSubscriptionEvents.OnUnsubscribe(UccSubscription subscription, UccSubscriptionEvent eventInfo) { }

        void _IUccPresentityEvents.OnCategoryContextAdded(UccPresentity presentity, UccCategoryContextEvent eventInfo)
        {
            int hr;

            // Advising this object on each new category context is what routes instance additions
            // and removals into OnCategoryInstanceAdded and OnCategoryInstanceRemoved.
            Utilities.Advise<_IUccCategoryContextEvents>(eventInfo.CategoryContext, this, out hr);
        }

        void _IUccPresentityEvents.OnCategoryContextRemoved(UccPresentity presentity, UccCategoryContextEvent eventInfo)
        {
            IUccCategoryContext context = eventInfo.CategoryContext;
        }

        /// <summary>
        /// Completes the auto-discover path started in Signin: the first returned server is set on
        /// the endpoint and Enable is called, and the enumerator is kept so OnEnable can try the
        /// rest after a failure.
        /// </summary>
        void _IUccServerSignalingSettingsEvents.OnFindServer(IUccEndpoint endpoint, UccFindServerEvent eventInfo)
        {
            IUccServerSignalingSettings signaling = (IUccServerSignalingSettings)endpoint;
            bool foundServer = false;

            if (eventInfo.IsComplete)
            {
                try
                {
                    if (eventInfo.SignalingServers != null)
                    {
                        this._keysEnumSignalingAddress = eventInfo.SignalingServers.GetEnumerator();

                        if (_keysEnumSignalingAddress != null && _keysEnumSignalingAddress.MoveNext())
                        {
                            signaling.Server = (IUccSignalingServer)_keysEnumSignalingAddress.Current;
                            foundServer = true;
                            Console.WriteLine("Using Server Address:" + signaling.Server.ServerAddress.ToString());
                        }
                    }
                }
                catch (COMException ex)
                {
                    Utilities.ReportError(ex.ToString());
                }
            }

            // An incomplete event, an empty or null list, or a COM error while reading it all end
            // in the failure message without enabling.
            if (endpoint != null && foundServer)
            {
                endpoint.Enable(null);
            }
            else
            {
                Console.WriteLine("Get-server operation failed");
            }
        }

        /// <summary>
        /// Two kinds of instance arrive here: contact entries from the contact-list subscription,
        /// and instances of any other category, such as state, which only get this object advised
        /// so their value changes reach OnCategoryInstanceValueModified.
        /// </summary>
        void _IUccCategoryContextEvents.OnCategoryInstanceAdded(IUccCategoryContext categoryContext, UccCategoryInstanceEvent eventInfo)
        {
            StringComparer comparer = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true);
            string categoryType = null;

            try
            {
                IUccCategoryInstance categoryInstance = eventInfo.CategoryInstance;

                // The context name is lowercased and trimmed, so "Contact " still counts as the
                // contact category.
                string category = categoryContext.Name.ToLower().Trim();
                if (category != null)
                    categoryType = category;

                if (categoryType == "contact")
                {
                    UccContact ci = (UccContact)eventInfo.CategoryInstance;

                    // Only the contact last requested through AddContact is wired up, and contacts
                    // already on the list are skipped; a URI differing only in case from
                    // SearchedContactUri does not match.
                    if (ci.Uri.Value == SearchedContactUri)
                    {
                        int hr = 0;

                        //Adding notification for the contact subscription for this category
                        Utilities.Advise<_IUccCategoryInstanceEvents>(eventInfo.CategoryInstance, this, out hr);
                        // The presentity belongs to the shared presence subscription, which
                        // already carries the "state" category from StartContactSubscription.
                        UccPresentity tempPresentity = _contactPresenceSubscription.CreatePresentity(ci.Uri, null);

                        Console.WriteLine("Contact subscribed for:" + ci.Uri.Value);

                        // The Contact wraps the instance and its presentity, and its
                        // ContactPropertyUpdated event feeds ContactsDict through
                        // OnContactPropertyUpdated.
                        Contact newContact = new Contact(ci, tempPresentity);

                        newContact.ContactPropertyUpdated += new ContactPropertyUpdatedEventHandler(OnContactPropertyUpdated);

                        // StartContactSubscription never calls Subscribe on the presence
                        // subscription, so this call is what starts presence updates, and it is
                        // repeated after each added presentity.
                        _contactPresenceSubscription.AddPresentity(tempPresentity);
                        _contactPresenceSubscription.Subscribe(null);
                    }
                }
                else
                {

                    int hr = 0;

                    //Adding notification for this category instance
                    Utilities.Advise<_IUccCategoryInstanceEvents>(eventInfo.CategoryInstance, this, out hr);
                }
            }
            catch (COMException ex)
            {
                Utilities.ReportError(ex.ToString());
            }
        }

        void _IUccCategoryContextEvents.OnCategoryInstanceRemoved(IUccCategoryContext categoryContext, UccCategoryInstanceEvent eventInfo)
        {
            try
            {
                IUccCategoryInstance categoryInstance = eventInfo.CategoryInstance;

                // The name test here is exact and case-sensitive, unlike the lowercased test in
                // OnCategoryInstanceAdded.
                if (categoryContext.Name == "contact" && !this.networkFailure)
                {
                    IUccContact removedContact = (IUccContact)eventInfo.CategoryInstance;
                }
            }
            catch (COMException ex)
            {
                Utilities.ReportError(ex.ToString());
            }
        }
        /// <summary>
        /// Value changes for instances advised in OnCategoryInstanceAdded; category names are
        /// compared case-insensitively under the current culture.
        /// </summary>
        void _IUccCategoryInstanceEvents.OnCategoryInstanceValueModified(IUccCategoryInstance categoryInstance, object eventInfo)
        {
            try
            {
                StringComparer comparer = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true);

                if (comparer.Compare(categoryInstance.CategoryContext.Name, "InternalContactCardInfo") == 0)
                {
                    IUccPresenceContactCardInstance pcci;

                    // A failed cast or identity read for the contact card is dropped here, so it
                    // never reaches the outer error report.
                    try
                    {
                        pcci = (IUccPresenceContactCardInstance)categoryInstance;
                        if (pcci.Identity != null)
                        {
                            _displayName = pcci.Identity.DisplayName;
                        }
                    }
                    catch (COMException e) { }
                }
                else if (comparer.Compare(categoryInstance.CategoryContext.Name, "state") == 0)
                {
                    // presentity state info
                    IUccPresenceStateInstance psi = (IUccPresenceStateInstance)categoryInstance;

                    // Only the information-state kind of state instance updates _availability;
                    // other state types leave it unchanged.
                    if (psi.Type == UCC_PRESENCE_STATE_TYPE.PresenceState_InformationState)
                    {
                        _availability = Utilities.AvailabilityIntToString(psi.Availability);
                    }
                }
            }
            catch (COMException ex)
            {
                Utilities.ReportError(ex.ToString());
            }
        }

        void _IUccPublicationEvent.OnPublish(IUccPublication publication, IUccOperationProgressEvent eventInfo)
        {
            try
            {
                // Success needs both completion and a status code of exactly zero; the
                // "Publication" name looked up below matches the property that ProcessPublication
                // attaches.
                if (eventInfo.IsComplete && eventInfo.StatusCode == 0)
                {
                    UccOperationContext context = eventInfo.OriginalOperationContext;

                    if (context != null)
                    {
                        if (context.Context.Count > 0)
                        {
                            Object publicationProperty = (context.Context).get_NamedProperty("Publication");

                        }
                    }
                }
                else
                    if (eventInfo.IsComplete && eventInfo.StatusCode != 0)
                {
                    IUccReadOnlyPropertyCollection properties = eventInfo.Properties;

                    if (properties != null)
                    {
                        StringBuilder builder = new StringBuilder();

                        foreach (IUccProperty property in properties)
                        {
                            builder.Append(property.Value.ToString());
                        }
                    }

                    // The report joins two looked-up text fragments with the status code and
                    // status text.
                    Utilities.ReportError(StringLookup.bu(544015095) + eventInfo.StatusCode + StringLookup.bu(544015063) + eventInfo.StatusText);
                }
            }
            catch (COMException ex)
            {
                Utilities.ReportError("Publication operation progress failed: " + ex.ErrorCode);
            }
            catch (Exception e)
            {
                Utilities.ReportError("Publication operation progress failed: " + e.Message);
            }

        }

        /// <summary>
        /// Publishes one category instance with no operation context; the PublicationOperation the
        /// caller set on the instance decides whether this adds or removes it. The outcome arrives
        /// later in OnPublish, so this method reports only errors raised while building or sending
        /// the request.
        /// </summary>
        private void ProcessPublicationUsingValue(IUccCategoryInstance category)
        {
            IUccPublication publication = null;

            try
            {
                publication = this._publicationManager.CreatePublication();

                if (publication != null)
                {
                    int hr;
                    Utilities.Advise<_IUccPublicationEvent>(publication, this, out hr);
                    publication.AddPublishableCategoryInstance(category);
                    publication.Publish(null);
                }
            }
            catch (COMException ex)
            {
                Utilities.ReportError("Processing publication using value failed with error:" + ex.ToString());
            }
            catch (Exception e)
            {
                Utilities.ReportError("Processing publication using value failed with message:" + e.ToString()); ;
            }
        }
        /// <summary>
        /// Attaches strDetails under the name "Publication" in an operation context; a null
        /// strDetails publishes nothing, and if the context cannot be built the publish still goes
        /// out without one.
        /// </summary>
        private void ProcessPublication(IUccCategoryInstance category, string strDetails)
        {
            if (strDetails != null)
            {
                UccOperationContext operationContext = CreateOperationContext("Publication", strDetails);

                IUccPublication publication = this._publicationManager.CreatePublication();

                if (publication != null)
                {
                    int hr;

                    Utilities.Advise<_IUccPublicationEvent>(publication, this, out hr);
                    publication.AddPublishableCategoryInstance(category);

                    if (operationContext != null)
                        publication.Publish(operationContext);
                    else
                        publication.Publish(null);
                }
            }
        }
        /// <summary>
        /// Returns a new context with no properties added.
        /// </summary>
        public IUccContext createEndpointContext()
        {
            IUccContext context = new UccContextClass();

            return context;
        }


        /// <summary>
        /// Wraps one named string property in an operation context initialized with the
        /// contact-merge remove-contact type, whatever name is given. Returns null if any step
        /// throws, which ProcessPublication treats as publishing without a context.
        /// </summary>
        private UccOperationContext CreateOperationContext(string name, string value)
        {
            UccOperationContext opContext = null;

            try
            {
                UccOperationContext operationContext = new UccOperationContextClass();
                UccContext ctxt = new UccContextClass();

                ctxt.AddNamedProperty(name, value);
                operationContext.Initialize((int)UCC_CONTEXT_TYPE.CtxType_ContactMergeRemoveContact, ctxt);


                opContext = operationContext;
            }
            catch (COMException ex)
            {
                string errorText = ex.ToString();
                Utilities.ReportError(errorText);
                opContext = null;
            }
            catch (Exception exception)
            {
                Utilities.ReportError(exception.Message);
                opContext = null;
            }

            return opContext;
        }
        /// <summary>
        /// Starts an asynchronous sign-in and returns true once the request is under way, not when
        /// sign-in succeeds; success continues in OnFindServer and OnEnable. Returns false when no
        /// network interface is up or a COM call throws. username, passwd and domain apply only
        /// when useDefaultCredentials is false, and server only when useAutoDiscover is false.
        /// </summary>
        public bool Signin(string userUri, bool useAutoDiscover, string server, bool useDefaultCredentials, string domain, string username, string passwd)
        {
            IUccServerSignalingSettings signaling;
            UccCredential credential;
            bool RetVal = false;

            if (NICheck())
            {
                try
                {
                    this._localUri = userUri;

                    // A new platform is created on every call, and this object is advised so that
                    // OnShutdown and OnIpAddrChange reach it.
                    this._platform = new UccPlatformClass();

                    int hr;
                    Utilities.Advise<_IUccPlatformEvents>(this._platform, this, out hr);

                    // Initialize runs once per platform; the flag is cleared when the platform
                    // completes its shutdown.
                    if (!this._platformInitialized)
                    {
                        this._platform.Initialize("ALVORIA_UCMA", null);
                        this._platformInitialized = true;

                        ((IUccTraceSettings)this._platform).EnableTracing();
                    }

                    // Create Endpoint
                    this._uriManager = new UccUriManagerClass();

                    // The parsed URI's Host is the domain handed to FindServer in the
                    // auto-discover branch.
                    UccUri userTempUri = ((IUccUriManager)this._uriManager).ParseUri(_localUri);

                    UccContext context = new UccContextClass();
                    // "RegisterNetworkAddress", "true"

                    context.AddProperty((int)UCC_ENDPOINTPROPERTY.Endpoint_RegisterNetworkAddress, bool.TrueString);

                    // The context passes the register-network-address property set to true into
                    // endpoint creation.
                    this._endpoint = this._platform.CreateEndpoint(UCC_ENDPOINT_TYPE.EndpointType_User, userTempUri, null, context);
                    Utilities.Advise<_IUccEndpointEvents>(this._endpoint, this, out hr);

                    // Associate a credential with a URI specified in the credential cache
                    signaling = (IUccServerSignalingSettings)this._endpoint;

                    credential = null;

                    // The chosen credential, default or built from the given user name, password
                    // and domain, is stored in the endpoint's credential cache under the key
                    // "service".
                    if (useDefaultCredentials)
                    {
                        credential = ((IUccCredentialCache)signaling.CredentialCache).DefaultCredential;
                    }
                    else
                    {
                        credential = ((IUccCredentialCache)signaling.CredentialCache).CreateCredential(username, passwd, domain);
                    }

                    ((IUccCredentialCache)signaling.CredentialCache).SetCredential("service", credential);

                    // Only NTLM and Kerberos are allowed; the two flags are OR-ed into one integer
                    // bitmask.
                    signaling.AllowedAuthenticationModes =
                    (int)(UCC_AUTHENTICATE_MODE.AUTHENTICATE_NTLM
                    | UCC_AUTHENTICATE_MODE.AUTHENTICATE_KERBEROS);

                    // Either use auto-discover or direct connect

                    if (useAutoDiscover)
                    {
                        // The signaling-settings sink is advised only here, so OnFindServer fires
                        // only on the auto-discover path.
                        Utilities.Advise<_IUccServerSignalingSettingsEvents>(this._endpoint, this, out hr);
                        signaling.FindServer(userTempUri.Host, null);
                    }
                    else
                    {
                        // Direct connect uses a persistent transport and enables at once, without
                        // building a server list for retries.
                        signaling.Server = signaling.CreateSignalingServer(server,
                            UCC_TRANSPORT_MODE.TransportMode_Persistent);

                        Console.WriteLine("Using manual signalserver");
                        this._endpoint.Enable(null);
                    }

                    Console.WriteLine("Signin request Initiated");

                    // RetVal becomes true only if every call above returned without a COM
                    // exception.
                    RetVal = true;
                }
                catch (COMException ex)
                {
                    Utilities.ReportError(ex.ToString());
                }
            }
            else
            {
                Utilities.ReportError("No network available");
            }

            return RetVal;
        }

        /// <summary>
        /// Returns true as soon as any interface reports OperationalStatus.Up, and false for an
        /// empty list; it does not check that any server is reachable.
        /// </summary>
        private bool NICheck()
        {
            bool bRetVal = false;

            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in interfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Sets up two subscriptions: one on the user's own presentity for the "contact" category,
        /// whose contact list arrives through OnCategoryContextAdded and OnCategoryInstanceAdded,
        /// and a "state" presence subscription that starts empty and gains one presentity per
        /// contact matched after AddContact. Sinks are advised before Subscribe so the first
        /// notifications are received.
        /// </summary>
        void StartContactSubscription()
        {
            try
            {
                UccContext context = null;
                this._contactSubscription = this._subscriptionManager.CreateSubscription(context);
                // The user's own URI is parsed again from the enabled endpoint, which needs
                // _uriManager from Signin.
                UccUri uri = this._uriManager.ParseUri(Endpoint.Uri.Value);

                this._contactPresentity = this._contactSubscription.CreatePresentity(uri, null);

                int hr;
                Utilities.Advise<_IUccPresentityEvents>(this._contactPresentity, this, out hr);
                Utilities.Advise<_IUccSubscriptionEvents>(this._contactSubscription, this, out hr);

                this._contactSubscription.AddPresentity(this._contactPresentity);

                this._contactSubscription.AddCategoryName("contact");

                this._contactSubscription.Subscribe(null);

                // this is the global subscription that handles the presence of all contacts
                this._contactPresenceSubscription = this._subscriptionManager.CreateSubscription(null);
                Utilities.Advise<_IUccSubscriptionEvents>(this._contactPresenceSubscription, this, out hr);
                this._contactPresenceSubscription.AddCategoryName("state");
            }
            catch (COMException ex)
            {
                Utilities.ReportError(ex.ToString());
            }
        }

        //Removes all resources from this application.
        public void Shutdown()
        {
            try
            {
                // Flagging a network failure first stops contact-removal handling while the
                // session is torn down.
                this.networkFailure = true;

                // With an endpoint, shutdown has two stages: Disable here, then OnDisable shuts
                // the platform down and OnShutdown clears it; without one, the platform is shut
                // down directly.
                if (this._endpoint != null)
                {
                    this._endpoint.Disable(null);
                }
                else if (this._platform != null)
                {
                    this._platform.Shutdown(null);
                }
            }
            catch (COMException ex)
            {
                String locReason = ex.ToString();
                Utilities.ReportError(locReason);
            }

         }
        /// <summary>Creates a new contact and publishes it to the OCS Contact List.
        /// </summary>
        /// <param name="contactURI">The URI of the user to add; it must contain an "@".</param>
        public bool AddContact(string contactURI)
        {
            IUccCategoryInstance newContact; ;

            // SearchedContactUri is set before validation, so even a rejected URI replaces the one
            // OnCategoryInstanceAdded is matching against.
            SearchedContactUri = contactURI;

            UccUri localUri;

            // A URI without "@", such as a bare user name, returns false before any parsing or
            // server call.
            if (contactURI.ToLower().Contains("@"))
            {
                localUri = this._uriManager.ParseUri(contactURI);
            }
            else
            {
                return false;
            }

            try
            {
                // create a new category instance for the contact category
                newContact = _publicationManager.CreatePublishableCategoryInstance("contact", 0, 0, UCC_CATEGORY_INSTANCE_EXPIRE_TYPE.CategoryInstance_Permanent, 0);
                // Mark it for publishing
                newContact.PublicationOperation = UCC_PUBLICATION_OPERATION_TYPE.Publication_PublishNewInstance;

                // fill in the category instance with values
                ((IUccContact)newContact).Uri = localUri;

                // True means only that the publish request was sent; the outcome arrives in
                // OnPublish, and the new contact comes back later through OnCategoryInstanceAdded,
                // which then subscribes to its presence.
                this.ProcessPublicationUsingValue(newContact);

                return true;
            }
            catch (COMException ex)
            {
                Utilities.ReportError(ex.ToString());
                return false;
            }
        }
        /// <summary>Removes a contact from the OCS Contact List.</summary>
        /// <param name="contactToBeRemoved">A Contact object that is bound to the displayed
        /// contact list, and represents a user in the OCS contact list.</param>
        public void RemoveContact(Contact contactToBeRemoved)
        {
            // The instance held by the Contact wrapper is reused, so the instance already
            // published is unpublished rather than a new one being built.
            IUccCategoryInstance newContact;

            try
            {
                // take the category instance published for this contact
                newContact = contactToBeRemoved.PublishableCategoryInstance;
                // Mark it for unpublishing
                newContact.PublicationOperation
                    = UCC_PUBLICATION_OPERATION_TYPE.Publication_UnpublishExistingInstance;

                // This call makes OCS do a callback in our API to publish the contact
                // being deleted.
                this.ProcessPublicationUsingValue(newContact);
            }
            catch (COMException ex)
            {
                string ED = ex.ToString();
                Utilities.ReportError(ED);
                return;
            }
        }

        /// <summary>
        /// Handles each Contact's ContactPropertyUpdated event: it upserts the availability under
        /// the display name, then forwards both values to ContactPresenceValueEvent. Example: two
        /// updates for one contact, first with availability a and then b, leave one entry holding b
        /// and raise the event twice.
        /// </summary>
        public void OnContactPropertyUpdated(Contact updatedContact)
        {
            if (ContactsDict.ContainsKey(updatedContact.DisplayName))
            {
                ContactsDict[updatedContact.DisplayName] = updatedContact.Availability;
            }
            else
            {
                ContactsDict.Add(updatedContact.DisplayName, updatedContact.Availability);
            }

            // The event is invoked directly on the thread that delivered the update, after the
            // dictionary already holds the new value.
            if (ContactPresenceValueEvent != null)
            {
                ContactPresenceValueEvent.Invoke(updatedContact.DisplayName, updatedContact.Availability);
            }
        }
    }
}
