// Stand-in for the Corcav.Behaviors package, which is not served here: EventToCommand with the
// properties FileSearch's pages set.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Corcav.Behaviors
{
    /// <summary>
    /// Runs Command when the attached object raises the event named EventName. The command gets
    /// the event's arguments when PassEventArgument is true, CommandParameter otherwise.
    /// </summary>
    public class EventToCommand : Behavior<BindableObject>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommand));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommand));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommand));

        public static readonly BindableProperty PassEventArgumentProperty =
            BindableProperty.Create(nameof(PassEventArgument), typeof(bool), typeof(EventToCommand), false);

        private EventInfo eventInfo;
        private Delegate handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool PassEventArgument
        {
            get { return (bool)GetValue(PassEventArgumentProperty); }
            set { SetValue(PassEventArgumentProperty, value); }
        }

        protected override void OnAttach()
        {
            eventInfo = AssociatedObject.GetType().GetRuntimeEvent(EventName);
            MethodInfo method = typeof(EventToCommand).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            handler = method.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetach()
        {
            eventInfo.RemoveEventHandler(AssociatedObject, handler);
            eventInfo = null;
            handler = null;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            object parameter = PassEventArgument ? e : CommandParameter;
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
