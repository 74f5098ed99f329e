using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using QuabeTro.Behaviors.Base;

namespace QuabeTro.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named EventName. The parameter is the
    /// event's arguments, or CommandParameter when the event carries none (EventArgs.Empty).
    /// </summary>
    public class EventToCommandBehavior : BindableBehavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private EventInfo _eventInfo;
        private Delegate _handler;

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

        protected override void OnAttachedTo(View visualElement)
        {
            base.OnAttachedTo(visualElement);

            // EventName must be set before attaching and must name a public event of the view; if
            // it does not, _eventInfo is null and the lines below throw.
            _eventInfo = visualElement.GetType().GetRuntimeEvent(EventName);
            // OnEvent takes (object, object), so a delegate of the event's own handler type can
            // bind to it through parameter contravariance.
            var invoke = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            _handler = invoke.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(visualElement, _handler);
        }

        protected override void OnDetachingFrom(View view)
        {
            // Nothing to remove when attaching found no event.
            _eventInfo?.RemoveEventHandler(view, _handler);
            base.OnDetachingFrom(view);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // Events with real arguments pass them on. A null or EventArgs.Empty passes the bound
            // CommandParameter instead.
            var parameter = eventArgs == null || eventArgs == EventArgs.Empty ? CommandParameter : eventArgs;
            // CanExecute is asked with the same parameter that Execute then gets.
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
