// Stand-in for the Behaviors.Forms package (namespace and assembly "Behaviors"), which no registry
// here serves. Only what the views use: EventHandlerBehavior, InvokeCommandAction and the
// Interaction.Behaviors attached property.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Behaviors
{
    public interface IAction
    {
        bool Execute(object sender, object parameter);
    }

    /// <summary>
    /// Subscribes to the named event of the element it is attached to and runs its actions, which
    /// bind against the element's BindingContext.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventHandlerBehavior : Behavior<VisualElement>
    {
        VisualElement element;
        EventInfo eventInfo;
        Delegate handler;

        public string EventName { get; set; }

        public IList<BindableObject> Actions { get; } = new List<BindableObject>();

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            element = bindable;
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"{bindable.GetType().Name} has no event {EventName}");
            MethodInfo run = typeof(EventHandlerBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            handler = run.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            OnElementBindingContextChanged(bindable, EventArgs.Empty);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            element = null;
            base.OnDetachingFrom(bindable);
        }

        void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = element?.BindingContext;
            foreach (BindableObject action in Actions)
                action.BindingContext = BindingContext;
        }

        void OnEvent(object sender, object eventArgs)
        {
            foreach (BindableObject action in Actions)
                (action as IAction)?.Execute(sender, eventArgs);
        }
    }

    /// <summary>
    /// Executes Command with the event's arguments, passed through Converter when one is set.
    /// </summary>
    public class InvokeCommandAction : BindableObject, IAction
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly BindableProperty ConverterProperty =
            BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public IValueConverter Converter
        {
            get => (IValueConverter)GetValue(ConverterProperty);
            set => SetValue(ConverterProperty, value);
        }

        public bool Execute(object sender, object parameter)
        {
            object value = Converter == null ? parameter : Converter.Convert(parameter, typeof(object), null, CultureInfo.CurrentUICulture);
            if (Command == null || !Command.CanExecute(value))
                return false;
            Command.Execute(value);
            return true;
        }
    }

    /// <summary>
    /// Interaction.Behaviors is the element's own Behaviors collection, so a behavior added to it
    /// is attached as if it were added to VisualElement.Behaviors.
    /// </summary>
    public static class Interaction
    {
        public static readonly BindableProperty BehaviorsProperty =
            BindableProperty.CreateAttached("Behaviors", typeof(IList<Behavior>), typeof(Interaction), null,
                defaultValueCreator: bindable => ((VisualElement)bindable).Behaviors);

        public static IList<Behavior> GetBehaviors(BindableObject view) => (IList<Behavior>)view.GetValue(BehaviorsProperty);
    }
}
