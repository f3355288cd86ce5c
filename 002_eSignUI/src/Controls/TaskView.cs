/*
 * A user control that turns each change of its IsActive dependency property into a bubbling
 * Activated or Deactivated routed event, so any ancestor element can react through AddHandler
 * without holding a reference to the control. It also carries a TaskName string and a StopCommand
 * that bindings can supply.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace eSign.UI.Controls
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
		/// Bubble routing sends the event from this control up through its ancestors, so one
		/// container handler can hear every TaskView inside it.
		/// </summary>
		public static readonly RoutedEvent ActivatedEvent = EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskView));

		public event RoutedEventHandler Activated
		{
			add { AddHandler(ActivatedEvent, value); }
			remove { RemoveHandler(ActivatedEvent, value); }
		}

		private void RaiseActivatedEvent()
		{
			var e = new RoutedEventArgs(ActivatedEvent);
			RaiseEvent(e);
		}

		public static readonly RoutedEvent DeactivatedEvent = EventManager.RegisterRoutedEvent("Deactivated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskView));

		public event RoutedEventHandler Deactivated
		{
			add { AddHandler(DeactivatedEvent, value); }
			remove { RemoveHandler(DeactivatedEvent, value); }
		}

		private void RaiseDeactivatedEvent()
		{
			var e = new RoutedEventArgs(DeactivatedEvent);
			RaiseEvent(e);
		}

		public static readonly DependencyProperty TaskNameProperty = DependencyProperty.Register("TaskName", typeof(string), typeof(TaskView), new PropertyMetadata("", TaskNamePropertyChanged));

		public string TaskName
		{
			get { return (string)GetValue(TaskNameProperty); }
			set { SetValue(TaskNameProperty, value); }
		}

		private void TaskNamePropertyChanged(string name)
		{
		}

		/// <summary>
		/// PropertyMetadata needs a static callback, so this one casts the owner and passes the new
		/// value to the instance overload.
		/// </summary>
		private static void TaskNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TaskView)d).TaskNamePropertyChanged((string)e.NewValue);
		}

		/// <summary>
		/// The default is false, and WPF runs the callback only when the effective value changes,
		/// so a new control raises no Deactivated event and setting true twice raises Activated
		/// once.
		/// </summary>
		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(TaskView), new PropertyMetadata(false, IsActivePropertyChanged));

		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		private void IsActivePropertyChanged(bool value)
		{
			if (value)
				RaiseActivatedEvent();
			else RaiseDeactivatedEvent();
		}

		private static void IsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TaskView)d).IsActivePropertyChanged((bool)e.NewValue);
		}

		/// <summary>
		/// Registered without metadata, so the value stays null until a binding or caller sets it.
		/// </summary>
		public static readonly DependencyProperty StopCommandProperty = DependencyProperty.Register("StopCommand", typeof(ICommand), typeof(TaskView));

		public ICommand StopCommand
		{
			get { return (ICommand)GetValue(StopCommandProperty); }
			set { SetValue(StopCommandProperty, value); }
		}


	}
}
