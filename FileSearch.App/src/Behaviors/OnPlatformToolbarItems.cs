using System.Collections.Generic;
using Xamarin.Forms;

namespace FileSearch.App.Behaviors
{
    /// <summary>
    /// Puts the Android or the iOS list of toolbar items on the page it is attached to.
    /// </summary>
    public class OnPlatformToolbarItems : Behavior<Page>
    {
        public IList<ToolbarItem> Android { get; } = new List<ToolbarItem>();
        public IList<ToolbarItem> iOS { get; } = new List<ToolbarItem>();

        protected override void OnAttachedTo(Page bindable)
        {
            base.OnAttachedTo(bindable);
            foreach (var item in Device.RuntimePlatform == Device.iOS ? iOS : Android)
                bindable.ToolbarItems.Add(item);
        }

        protected override void OnDetachingFrom(Page bindable)
        {
            foreach (var item in Device.RuntimePlatform == Device.iOS ? iOS : Android)
                bindable.ToolbarItems.Remove(item);
            base.OnDetachingFrom(bindable);
        }
    }
}
