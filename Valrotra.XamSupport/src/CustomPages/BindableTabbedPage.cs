/*
 * Mirrors a bindable collection of pages into the base TabbedPage.Children. Setting Children moves
 * the CollectionChanged handler from the old collection to the new one and rebuilds every tab.
 * After that, Add and Remove notifications are applied one item at a time. Any other action, such
 * as replace, move or reset, rebuilds the tabs from the whole collection.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Valrotra.XamSupport.CustomPages
{
    /// <summary>
    /// Tabbed page whose tabs come from a bindable collection of pages. The tabs follow the
    /// collection while it changes when it notifies its changes.
    /// </summary>
    public class BindableTabbedPage : TabbedPage
    {
        public static readonly BindableProperty ChildrenProperty =
            BindableProperty.Create("Children", typeof(IEnumerable<Page>), typeof(BindableTabbedPage), null,
                propertyChanged: HandleChildrenProperty);

        /// <summary>
        /// This hides TabbedPage.Children with new, so code typed as BindableTabbedPage sees the
        /// source collection. base.Children holds the tabs actually shown.
        /// </summary>
        public new IEnumerable<Page> Children
        {
            get { return (IEnumerable<Page>)GetValue(ChildrenProperty); }
            set { SetValue(ChildrenProperty, value); }
        }

        private static void HandleChildrenProperty(BindableObject bindable, object oldValue, object newValue)
        {
            var page = (BindableTabbedPage)bindable;

            var oldCollection = oldValue as INotifyCollectionChanged;
            if (oldCollection != null)
                oldCollection.CollectionChanged -= page.HandleChildrenCollectionChanged;

            var newCollection = newValue as INotifyCollectionChanged;
            if (newCollection != null)
                newCollection.CollectionChanged += page.HandleChildrenCollectionChanged;

            page.ResetTabs();
        }

        private void HandleChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items go in at NewStartingIndex and the index advances per item, which keeps
                    // their order. For example, two pages added at index 1 land at 1 and 2. A
                    // negative index means the position is unknown, so the pages are appended
                    // instead.
                    var index = e.NewStartingIndex;
                    foreach (Page item in e.NewItems)
                    {
                        if (index >= 0)
                            base.Children.Insert(index++, item);
                        else
                            base.Children.Add(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Pages are removed by reference, not by position, so OldStartingIndex is not
                    // needed.
                    foreach (Page item in e.OldItems)
                        base.Children.Remove(item);
                    break;
                default:
                    ResetTabs();
                    break;
            }
        }

        private void ResetTabs()
        {
            // The tabs are cleared before the null check, so setting Children to null leaves the
            // page with no tabs.
            base.Children.Clear();

            if (Children == null)
                return;

            foreach (var page in Children)
                base.Children.Add(page);
        }
    }
}
