using System.Windows.Input;
using Xamarin.Forms;

namespace Valrotra.XamSupport.CustomPages
{
    /// <summary>
    /// Page shown modally whose back button runs BackButtonPressedCommand instead of closing the
    /// page. Without a command the back button does what it normally does.
    /// </summary>
    public class ModalPage : ContentPage
    {
        public static readonly BindableProperty BackButtonPressedCommandProperty =
            BindableProperty.Create("BackButtonPressedCommand", typeof(ICommand), typeof(ModalPage), null);

        public ICommand BackButtonPressedCommand
        {
            get { return (ICommand)GetValue(BackButtonPressedCommandProperty); }
            set { SetValue(BackButtonPressedCommandProperty, value); }
        }

        protected override bool OnBackButtonPressed()
        {
            var command = BackButtonPressedCommand;
            if (command == null)
                return base.OnBackButtonPressed();

            if (command.CanExecute(null))
                command.Execute(null);

            return true;
        }
    }
}
