// Stand-in for the Corcav.Behaviors package, which is not served here: the Interaction.Behaviors
// attached property.
using Xamarin.Forms;

namespace Corcav.Behaviors
{
    public static class Interaction
    {
        public static readonly BindableProperty BehaviorsProperty =
            BindableProperty.CreateAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), null, propertyChanged: OnBehaviorsChanged);

        public static BehaviorCollection GetBehaviors(BindableObject bindable)
        {
            return (BehaviorCollection)bindable.GetValue(BehaviorsProperty);
        }

        public static void SetBehaviors(BindableObject bindable, BehaviorCollection value)
        {
            bindable.SetValue(BehaviorsProperty, value);
        }

        private static void OnBehaviorsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BehaviorCollection)oldValue)?.Detach();
            ((BehaviorCollection)newValue)?.Attach(bindable);
        }
    }
}
