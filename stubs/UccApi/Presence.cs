// Stand-in for the UCC API interop (Microsoft.Office.Interop.UccApi): publications (own presence,
// contact list), subscriptions to presentities and their "contact" and "state" categories.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.UccApi
{
    internal class CategoryContext : UccEventSource, IUccCategoryContext
    {
        internal CategoryContext(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A published or delivered category instance: presence state or container.</summary>
    internal class CategoryInstance : UccEventSource, IUccPresenceStateInstance, IUccContainer
    {
        internal CategoryInstance(string category) { CategoryContext = new CategoryContext(category); }
        public IUccCategoryContext CategoryContext { get; }
        public UCC_PUBLICATION_OPERATION_TYPE PublicationOperation { get; set; }
        public IUccCategoryInstance CreatePublishableCategoryInstance() => this;
        public bool IsManual { get; set; }
        public UCC_PRESENCE_STATE_TYPE Type { get; set; }
        public int Availability { get; set; }
        /// <summary>
        /// Activities is always empty here, and AddMember keeps nothing.
        /// </summary>
        public IUccCollection Activities => new UccCollection(new object[0]);
        public void AddMember(IUccContainerMember member) { }

        internal void Modify(int availability)
        {
            Availability = availability;
            Raise<_IUccCategoryInstanceEvents>(sink => sink.OnCategoryInstanceValueModified(this, null));
        }
    }

    public class UccContact : UccEventSource, IUccContact, IUccCategoryInstance
    {
        internal UccContact(string category) { CategoryContext = new CategoryContext(category); }
        public UccUri Uri { get; set; }
        /// <summary>
        /// Groups is always empty in this stub.
        /// </summary>
        public IUccCollection Groups => new UccCollection(new object[0]);
        public IUccCategoryContext CategoryContext { get; }
        public UCC_PUBLICATION_OPERATION_TYPE PublicationOperation { get; set; }
        public IUccCategoryInstance CreatePublishableCategoryInstance() => new UccContact(CategoryContext.Name) { Uri = Uri };
    }

    internal class Publication : UccEventSource, IUccPublication
    {
        private readonly Endpoint endpoint;
        private readonly List<IUccCategoryInstance> instances = new List<IUccCategoryInstance>();
        internal Publication(Endpoint endpoint) { this.endpoint = endpoint; }
        public void AddPublishableCategoryInstance(IUccCategoryInstance instance) => instances.Add(instance);

        /// <summary>Stores the user's own presence state and contact list changes on UccServer.</summary>
        public void Publish(UccOperationContext context)
        {
            foreach (IUccCategoryInstance instance in instances)
            {
                if (instance is UccContact contact)
                    UccServer.ChangeContact(endpoint.UserName, contact, instance.PublicationOperation == UCC_PUBLICATION_OPERATION_TYPE.Publication_PublishNewInstance);
                else if (instance is IUccPresenceStateInstance state && state.Type == UCC_PRESENCE_STATE_TYPE.UCCPST_USER_STATE)
                    UccServer.SetAvailability(endpoint.UserName, state.Availability);
            }
            // OnPublish reports success whatever was stored, including presence instances that are
            // not user state and so were skipped.
            Raise<_IUccPublicationEvent>(sink => sink.OnPublish(this, new OperationProgress(0, "OK", context)));
        }
    }

    public class UccPresentity : UccEventSource
    {
        internal UccPresentity(UccUri uri) { Uri = uri; }
        internal UccUri Uri { get; }
        internal readonly Dictionary<string, CategoryContext> Contexts = new Dictionary<string, CategoryContext>();
    }

    /// <summary>
    /// Delivers, for each presentity, its "contact" category (the contact list, for the user's own
    /// presentity) and its "state" category (the availability UccServer holds for it).
    /// </summary>
    public class UccSubscription : UccEventSource, IUccSubscription
    {
        private readonly Endpoint endpoint;
        private readonly List<UccPresentity> presentities = new List<UccPresentity>();
        private readonly List<string> categories = new List<string>();
        internal UccSubscription(Endpoint endpoint) { this.endpoint = endpoint; }

        public UccPresentity CreatePresentity(UccUri uri, UccContext context) => new UccPresentity(uri);
        public void AddPresentity(UccPresentity presentity) => presentities.Add(presentity);
        public void AddCategoryName(string name) => categories.Add(name);

        public void Subscribe(UccOperationContext context)
        {
            foreach (UccPresentity presentity in presentities)
                foreach (string category in categories.Where(c => (c == "contact" || c == "state") && !presentity.Contexts.ContainsKey(c)))
                {
                    var ctx = presentity.Contexts[category] = new CategoryContext(category);
                    presentity.Raise<_IUccPresentityEvents>(sink => sink.OnCategoryContextAdded(presentity, new UccCategoryContextEvent { CategoryContext = ctx }));
                    if (category == "contact")
                    {
                        UccServer.ContactWatchers.Add(new KeyValuePair<string, CategoryContext>(endpoint.UserName, ctx));
                        foreach (string uri in UccServer.Contacts(endpoint.UserName)) UccServer.AnnounceContact(ctx, uri);
                    }
                    else
                    {
                        var state = new CategoryInstance(category) { Type = UCC_PRESENCE_STATE_TYPE.UCCPST_USER_STATE };
                        UccServer.StateWatchers.Add(new KeyValuePair<string, CategoryInstance>(presentity.Uri.UserAtHost, state));
                        ctx.Raise<_IUccCategoryContextEvents>(sink => sink.OnCategoryInstanceAdded(ctx, new UccCategoryInstanceEvent { CategoryInstance = state }));
                        state.Modify(UccServer.GetAvailability(presentity.Uri.UserAtHost));
                    }
                }
            Raise<_IUccSubscriptionEvents>(sink => sink.OnSubscribe(this, new UccSubscriptionEvent()));
        }
    }
}
