using Xamarin.Forms;

namespace Valrotra.XamSupport.Behaviors
{
    /// <summary>
    /// Clears the selection of a ListView as soon as a row is selected, so rows act on tap
    /// without staying highlighted.
    /// </summary>
    public class DisableSelectionBehavior : Behavior<ListView>
    {
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemSelected += HandleItemSelected;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemSelected -= HandleItemSelected;
            base.OnDetachingFrom(bindable);
        }

        private void HandleItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with a null item.
            if (e.SelectedItem == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }
    }
}
