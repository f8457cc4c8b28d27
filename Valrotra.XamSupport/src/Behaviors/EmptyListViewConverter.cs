/*
 * Keeps the list view's footer in step with whether its items source has any items. Attaching
 * hooks the list view's PropertyChanged, so each new ItemsSource is observed again.
 * ObserveItemsSource moves the CollectionChanged handler from the previous collection to the new
 * one and then recomputes the footer, and every later collection change recomputes it too.
 * Detaching removes both handlers and clears the stored references.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Behaviors
{
    /// <summary>
    /// Shows EmptyView as the footer of a ListView while its ItemsSource is null or has no items,
    /// and removes it as soon as there are items. Changes of a collection that notifies them are
    /// followed too.
    /// </summary>
    public class EmptyListViewConverter : Behavior<ListView>
    {
        private ListView _ListView;
        /// <summary>
        /// This is the collection currently subscribed to, kept so its handler can be removed when
        /// ItemsSource is replaced or the behavior detaches. It is null when the source does not
        /// notify changes.
        /// </summary>
        private INotifyCollectionChanged _ObservedItems;

        public View EmptyView { get; set; }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            _ListView = bindable;
            _ListView.PropertyChanged += HandleListViewPropertyChanged;
            ObserveItemsSource();
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.PropertyChanged -= HandleListViewPropertyChanged;
            if (_ObservedItems != null)
                _ObservedItems.CollectionChanged -= HandleItemsChanged;
            _ObservedItems = null;
            _ListView = null;
            base.OnDetachingFrom(bindable);
        }

        private void HandleListViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                ObserveItemsSource();
        }

        private void ObserveItemsSource()
        {
            if (_ObservedItems != null)
                _ObservedItems.CollectionChanged -= HandleItemsChanged;

            _ObservedItems = _ListView.ItemsSource as INotifyCollectionChanged;

            if (_ObservedItems != null)
                _ObservedItems.CollectionChanged += HandleItemsChanged;

            UpdateEmptyView();
        }

        private void HandleItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateEmptyView();
        }

        private void UpdateEmptyView()
        {
            var items = _ListView.ItemsSource;
            // Cast<object>().Any() works on the non-generic IEnumerable and stops at the first
            // item. A source that does not notify is only checked again when ItemsSource itself is
            // set.
            var isEmpty = items == null || !items.Cast<object>().Any();

            _ListView.Footer = isEmpty ? EmptyView : null;
        }
    }
}
