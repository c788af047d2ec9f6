/*
 * Attached properties that track whether a left mouse press on an element is still held. Setting
 * IsActive to true hooks the element's PreviewMouseDown. A left press sets ClickInProgress to true
 * and subscribes to the parent window's PreviewMouseUp and MouseLeave. Either of those then
 * detaches both handlers and sets the flag back to false. Elements with no Window above them in
 * the visual tree are ignored.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;


namespace BelveTor.Common.WPF
{
	public class ClickObserver
	{
		public static readonly DependencyProperty IsActiveProperty =
			DependencyProperty.RegisterAttached("IsActive", typeof(bool), typeof(ClickObserver),
			                                    new FrameworkPropertyMetadata(IsActiveChanged));
		public static readonly DependencyProperty ClickInProgressProperty =
			DependencyProperty.RegisterAttached("ClickInProgress", typeof(bool), typeof(ClickObserver));

		private static void IsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The attached property must be set on a FrameworkElement, or this cast throws.
			var element = (FrameworkElement) d;
			if ((bool) e.NewValue)
				element.PreviewMouseDown += element_PreviewMouseDown;
			else
				element.PreviewMouseDown -= element_PreviewMouseDown;
		}

		private static void element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
			{
				return;
			}

			var element = ((FrameworkElement) sender);
			var window = GetAncestor<Window>(element);
			if (window == null)
			{
				return;
			}
			// This is declared before the lambdas so they can call it. It is assigned afterwards
			// because it needs both handlers in order to detach them.
			Action onClickDone = null;
			MouseButtonEventHandler window_PreviewMouseUp =
				(s, args) =>
				{
					if (args.ChangedButton != MouseButton.Left)
					{
						return;
					}
					onClickDone();
				};
			// Leaving the window also ends the click, even without a left-button release.
			MouseEventHandler window_MouseLeave = (s, args) => onClickDone();
			onClickDone = () =>
				              {
					              window.PreviewMouseUp -= window_PreviewMouseUp;
					              window.MouseLeave -= window_MouseLeave;
					              SetClickInProgress(element, false);
				              };
			window.PreviewMouseUp += window_PreviewMouseUp;
			window.MouseLeave += window_MouseLeave;
			// Each press uses its own closures, so every press subscribes a fresh pair of
			// handlers, and that pair removes only itself.
			SetClickInProgress(element, true);
		}

		public static void SetIsActive(FrameworkElement element, bool value)
		{
			element.SetValue(IsActiveProperty, value);
		}

		public static bool GetIsActive(FrameworkElement element)
		{
			return (bool) element.GetValue(IsActiveProperty);
		}

		public static void SetClickInProgress(UIElement element, bool value)
		{
			element.SetValue(ClickInProgressProperty, value);
		}

		public static bool GetClickInProgress(UIElement element)
		{
			return (bool) element.GetValue(ClickInProgressProperty);
		}

		/// <summary>
		/// Walks up the visual tree starting from the parent of reference and returns the first
		/// ancestor of type T, or null if there is none; reference itself is never returned.
		/// </summary>
		public static T GetAncestor<T>(DependencyObject reference) where T : DependencyObject
		{
			DependencyObject parent = VisualTreeHelper.GetParent(reference);
			while (parent != null && !(parent is T))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}
			if (parent != null)
				return (T) parent;
			return null;
		}
	}
}
