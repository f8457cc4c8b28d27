// Stand-in for the Corcav.Behaviors package, which is not served here: the base of EventToCommand
// and of FileSearch's own behaviors.
using System;
using Xamarin.Forms;

namespace Corcav.Behaviors
{
    /// <summary>
    /// A behavior attached to one T. While attached, its BindingContext is the BindingContext of
    /// that object, so its bindings reach the page's view model.
    /// </summary>
    public abstract class Behavior<T> : BindableObject, IBehavior where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        public void Attach(BindableObject bindable)
        {
            AssociatedObject = (T)bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnAssociatedObjectBindingContextChanged;
            OnAttach();
        }

        public void Detach()
        {
            OnDetach();
            AssociatedObject.BindingContextChanged -= OnAssociatedObjectBindingContextChanged;
            AssociatedObject = null;
            BindingContext = null;
        }

        protected virtual void OnAttach()
        {
        }

        protected virtual void OnDetach()
        {
        }

        private void OnAssociatedObjectBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
