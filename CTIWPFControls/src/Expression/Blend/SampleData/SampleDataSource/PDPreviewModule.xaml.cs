/*
 * Provides design-time sample data for a list of items with two change-notifying strings, a CRM
 * attribute name and a phone number. ItemCollection is an observable list of such items.
 * SampleDataSource owns one ItemCollection, exposed read-only through Collection. At construction
 * it applies a relative XAML resource to itself only if that resource can be found, and it ignores
 * any failure while doing so.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using GalaSoft.MvvmLight.Messaging;

namespace Expression.Blend.SampleData.SampleDataSource
{
    public class Item : INotifyPropertyChanged
    {

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoked when a property value changes.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised, so a change with no bindings attached costs
            // nothing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private string _crmattributename = string.Empty;

        public string CrmAttributeName
        {
            get
            {
                return this._crmattributename;
            }

            set
            {
                // The event is raised only on a real change: setting "555" twice raises
                // PropertyChanged once.
                if (this._crmattributename != value)
                {
                    this._crmattributename = value;
                    this.OnPropertyChanged("CrmAttributeName");
                }
            }
        }
        private string _phonenumber = string.Empty;

        public string PhoneNumber
        {
            get
            {
                return this._phonenumber;
            }

            set
            {
                if (this._phonenumber != value)
                {
                    this._phonenumber = value;
                    this.OnPropertyChanged("PhoneNumber");
                }
            }
        }
    }

    public class ItemCollection : ObservableCollection<Item>
    {
        public ItemCollection()
        {
        }
    }

    /// <summary>
    /// Provides sample data for the data model defined by the Item class.
    /// </summary>
    public class SampleDataSource : INotifyPropertyChanged
    {
        public SampleDataSource()
        {
            try
            {
                Uri resourceUri = new Uri("/SampleData/SampleDataSource/SampleDataSource.xaml", UriKind.Relative);
                // LoadComponent runs only when the resource stream exists, and the catch swallows
                // any error from either call, so a missing or broken resource leaves Collection
                // empty instead of failing construction.
                if (System.Windows.Application.GetResourceStream(resourceUri) != null)
                {
                    System.Windows.Application.LoadComponent(this, resourceUri);
                }
            }
            catch (Exception)
            {
            }

        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The collection is created with the object, so Collection is never null; callers change
        /// its contents, not the reference.
        /// </summary>
        private ItemCollection _collection = new ItemCollection();
        public ItemCollection Collection
        {
            get { return this._collection; }
        }
    }
}
