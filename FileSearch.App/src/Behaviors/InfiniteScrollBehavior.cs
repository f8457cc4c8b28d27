/*
 * Adds paging to a ListView: each time a row appears it is compared with the last item of
 * ItemsSource, and a match runs the bound load command. A second bound flag switches the list
 * footer between a running ActivityIndicator and nothing.
 */
using System.Linq;
using System.Windows.Input;
using Corcav.Behaviors;
using Xamarin.Forms;

namespace FileSearch.App.Behaviors
{
    /// <summary>
    /// Runs LoadMoreCommand when the last row of the list appears, and shows a loading footer
    /// while ShowLoadingFooter is true.
    /// </summary>
    public class InfiniteScrollBehavior : Corcav.Behaviors.Behavior<ListView>
    {
        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(InfiniteScrollBehavior));

        /// <summary>
        /// The change callback updates the footer as soon as the bound flag changes; before attach
        /// ActualizarPie does nothing, and OnAttach applies the value later.
        /// </summary>
        public static readonly BindableProperty ShowLoadingFooterProperty =
            BindableProperty.Create(nameof(ShowLoadingFooter), typeof(bool), typeof(InfiniteScrollBehavior), false,
                propertyChanged: (bindable, oldValue, newValue) => ((InfiniteScrollBehavior)bindable).ActualizarPie());

        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public bool ShowLoadingFooter
        {
            get { return (bool)GetValue(ShowLoadingFooterProperty); }
            set { SetValue(ShowLoadingFooterProperty, value); }
        }

        protected override void OnAttach()
        {
            AssociatedObject.ItemAppearing += OnItemAppearing;
            // Applies the flag's current value, which may have been set before the list was
            // attached.
            ActualizarPie();
        }

        protected override void OnDetach()
        {
            AssociatedObject.ItemAppearing -= OnItemAppearing;
        }

        void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // ItemsSource is enumerated to its end on every appearing row; a null or empty source
            // leaves ultimo null, and nothing runs.
            var ultimo = AssociatedObject.ItemsSource?.Cast<object>().LastOrDefault();
            // e.Item == ultimo compares object references. CanExecute is checked first, so a
            // command that refuses is not run.
            if (ultimo != null && e.Item == ultimo && LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                LoadMoreCommand.Execute(null);
        }

        void ActualizarPie()
        {
            // Guards against the change callback firing while no list is attached.
            if (AssociatedObject != null)
                AssociatedObject.Footer = ShowLoadingFooter ? new ActivityIndicator { IsRunning = true } : null;
        }
    }
}
