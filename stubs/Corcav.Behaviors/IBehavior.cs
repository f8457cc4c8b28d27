// Stand-in for the Corcav.Behaviors package, which is not served here: what a BehaviorCollection
// holds.
using Xamarin.Forms;

namespace Corcav.Behaviors
{
    public interface IBehavior
    {
        void Attach(BindableObject bindable);

        void Detach();
    }
}
