// Stand-in for the Corcav.Behaviors package, which is not served here: the list that
// Interaction.Behaviors holds.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Corcav.Behaviors
{
    /// <summary>
    /// Behaviors added while the collection is attached are attached to the same object; removed
    /// ones are detached.
    /// </summary>
    public class BehaviorCollection : ObservableCollection<IBehavior>
    {
        public BindableObject AssociatedObject { get; private set; }

        public void Attach(BindableObject bindable)
        {
            AssociatedObject = bindable;
            foreach (IBehavior behavior in this)
            {
                behavior.Attach(bindable);
            }
        }

        public void Detach()
        {
            foreach (IBehavior behavior in this)
            {
                behavior.Detach();
            }
            AssociatedObject = null;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (AssociatedObject == null)
            {
                return;
            }
            if (e.OldItems != null)
            {
                foreach (IBehavior behavior in e.OldItems)
                {
                    behavior.Detach();
                }
            }
            if (e.NewItems != null)
            {
                foreach (IBehavior behavior in e.NewItems)
                {
                    behavior.Attach(AssociatedObject);
                }
            }
        }
    }
}
