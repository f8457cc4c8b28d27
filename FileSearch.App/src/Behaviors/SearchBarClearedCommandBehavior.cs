/*
 * Watches a SearchBar's text and runs the bound command only on the change from some text to none,
 * so typing, or text that was already empty, never triggers it.
 */
using System.Windows.Input;
using Corcav.Behaviors;
using Xamarin.Forms;

namespace FileSearch.App.Behaviors
{
    /// <summary>
    /// Runs SearchClearedCommand when the search text is cleared.
    /// </summary>
    public class SearchBarClearedCommandBehavior : Corcav.Behaviors.Behavior<SearchBar>
    {
        public static readonly BindableProperty SearchClearedCommandProperty =
            BindableProperty.Create(nameof(SearchClearedCommand), typeof(ICommand), typeof(SearchBarClearedCommandBehavior));

        public ICommand SearchClearedCommand
        {
            get { return (ICommand)GetValue(SearchClearedCommandProperty); }
            set { SetValue(SearchClearedCommandProperty, value); }
        }

        protected override void OnAttach()
        {
            // The handler is added on attach and removed on detach, so the bar holds no handler
            // after the behavior leaves it.
            AssociatedObject.TextChanged += OnTextChanged;
        }

        protected override void OnDetach()
        {
            AssociatedObject.TextChanged -= OnTextChanged;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Both sides are checked: "abc" to "" runs the command, while "" to "" or null to ""
            // does not.
            if (string.IsNullOrEmpty(e.NewTextValue) && !string.IsNullOrEmpty(e.OldTextValue)
                && SearchClearedCommand != null && SearchClearedCommand.CanExecute(null))
                SearchClearedCommand.Execute(null);
        }
    }
}
