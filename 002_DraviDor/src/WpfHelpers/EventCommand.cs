using System.Windows;
using System.Windows.Input;
using MvvmLib;

namespace DraviDor.WpfHelpers
{
    /// <summary>
    /// Attached commands for routed events of an element: the command runs with
    /// EventParameters holding the element and the event's arguments. A Focusable element takes
    /// the keyboard focus on a left press, so its KeyDown and TextInput commands get the keys.
    /// </summary>
    public static class EventCommand
    {
        public static readonly DependencyProperty KeyDownProperty = Register("KeyDown", UIElement.KeyDownEvent);
        public static readonly DependencyProperty TextInputProperty = Register("TextInput", UIElement.TextInputEvent);
        public static readonly DependencyProperty MouseLeftButtonDownProperty = Register("MouseLeftButtonDown", UIElement.MouseLeftButtonDownEvent);
        public static readonly DependencyProperty MouseLeftButtonUpProperty = Register("MouseLeftButtonUp", UIElement.MouseLeftButtonUpEvent);
        public static readonly DependencyProperty MouseMoveProperty = Register("MouseMove", UIElement.MouseMoveEvent);

        public static ICommand GetKeyDown(UIElement element) { return (ICommand)element.GetValue(KeyDownProperty); }
        public static void SetKeyDown(UIElement element, ICommand value) { element.SetValue(KeyDownProperty, value); }
        public static ICommand GetTextInput(UIElement element) { return (ICommand)element.GetValue(TextInputProperty); }
        public static void SetTextInput(UIElement element, ICommand value) { element.SetValue(TextInputProperty, value); }
        public static ICommand GetMouseLeftButtonDown(UIElement element) { return (ICommand)element.GetValue(MouseLeftButtonDownProperty); }
        public static void SetMouseLeftButtonDown(UIElement element, ICommand value) { element.SetValue(MouseLeftButtonDownProperty, value); }
        public static ICommand GetMouseLeftButtonUp(UIElement element) { return (ICommand)element.GetValue(MouseLeftButtonUpProperty); }
        public static void SetMouseLeftButtonUp(UIElement element, ICommand value) { element.SetValue(MouseLeftButtonUpProperty, value); }
        public static ICommand GetMouseMove(UIElement element) { return (ICommand)element.GetValue(MouseMoveProperty); }
        public static void SetMouseMove(UIElement element, ICommand value) { element.SetValue(MouseMoveProperty, value); }

        static DependencyProperty Register(string name, RoutedEvent routedEvent)
        {
            DependencyProperty property = null;
            RoutedEventHandler handler = (sender, e) =>
            {
                var element = (UIElement)sender;
                if (routedEvent == UIElement.MouseLeftButtonDownEvent && element.Focusable)
                    element.Focus();
                var command = (ICommand)element.GetValue(property);
                var parameters = new EventParameters(sender, e);
                if (command != null && command.CanExecute(parameters))
                    command.Execute(parameters);
            };
            // The element keeps one handler while it has a command.
            property = DependencyProperty.RegisterAttached(name, typeof(ICommand), typeof(EventCommand),
                new PropertyMetadata(null, (d, e) =>
                {
                    var element = d as UIElement;
                    if (element == null)
                        return;
                    element.RemoveHandler(routedEvent, handler);
                    if (e.NewValue != null)
                        element.AddHandler(routedEvent, handler);
                }));
            return property;
        }
    }
}
