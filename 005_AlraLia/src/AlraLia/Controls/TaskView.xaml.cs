/*
 * Code-behind for a task control that exposes TaskName, IsActive and StopCommand as bindable
 * dependency properties. Each property change arrives in a static callback, which casts the owner
 * back to TaskView and forwards the new value to an instance overload. For IsActive, that overload
 * raises the bubbling Activated routed event when the value becomes true and Deactivated when it
 * becomes false. Ancestor elements can therefore react to activation without holding a reference
 * to the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AlraLia.ViewModels;


namespace AlraLia.Controls
{
    /// <summary>
    /// Interaction logic for TaskView.xaml
    /// </summary>
    public partial class TaskView : UserControl
    {
        public TaskView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered once per type. Bubble routing means handlers on any ancestor element receive
        /// the event after the TaskView itself.
        /// </summary>
        public static readonly RoutedEvent ActivatedEvent = EventManager.RegisterRoutedEvent(
                "Activated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskView));

        public event RoutedEventHandler Activated
        {
            add { AddHandler(ActivatedEvent, value); }
            remove { RemoveHandler(ActivatedEvent, value); }
        }

        private void RaiseActivatedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TaskView.ActivatedEvent);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent DeactivatedEvent = EventManager.RegisterRoutedEvent(
                "Deactivated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskView));

        public event RoutedEventHandler Deactivated
        {
            add { AddHandler(DeactivatedEvent, value); }
            remove { RemoveHandler(DeactivatedEvent, value); }
        }


        private void RaiseDeactivatedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TaskView.DeactivatedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// The default is an empty string, not null. WPF calls the change callback only when the
        /// stored value actually changes.
        /// </summary>
        public static readonly DependencyProperty TaskNameProperty = DependencyProperty.Register(
            "TaskName", typeof(string), typeof(TaskView), new PropertyMetadata("", TaskView.TaskNamePropertyChanged));

        public String TaskName
        {
            get { return (string)GetValue (TaskView.TaskNameProperty); }
            set { SetValue(TaskView.TaskNameProperty, value); }
        }

        private void TaskNamePropertyChanged(string name)
        {

        }
        private static void TaskNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TaskView control = (TaskView)d;
            control.TaskNamePropertyChanged((string)e.NewValue);
        }

        /// <summary>
        /// The default is false, so a control that is never set active raises neither event.
        /// Setting false while it is already false raises nothing, because the callback fires only
        /// on a real change.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
               "IsActive", typeof(bool), typeof(TaskView), new PropertyMetadata(false, TaskView.IsActivePropertyChanged));

        public Boolean IsActive
        {
            get { return (Boolean)GetValue(TaskView.IsActiveProperty); }
            set { SetValue(TaskView.IsActiveProperty, value); }
        }

        public System.Windows.Input.ICommand StopCommand
        {
            get { return (System.Windows.Input.ICommand)this.GetValue(StopCommandProperty); }
            set { this.SetValue(StopCommandProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so StopCommand is null until something is bound or
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty StopCommandProperty = DependencyProperty.Register(
            "StopCommand", typeof(System.Windows.Input.ICommand), typeof(TaskView));

        /// <summary>
        /// For example, a change from false to true raises Activated, and a later change from true
        /// to false raises Deactivated.
        /// </summary>
        private void IsActivePropertyChanged(bool value)
        {
            if (value)
            {
                RaiseActivatedEvent();
            }
            else
            {
                RaiseDeactivatedEvent();
            }
        }

        private static void IsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TaskView control = (TaskView)d;
            control.IsActivePropertyChanged((bool)e.NewValue);
        }

    }
}
