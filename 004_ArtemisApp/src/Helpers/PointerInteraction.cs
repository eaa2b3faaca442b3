/*
 * Gives clickable MAUI views on WinUI a hand cursor and a background that changes on hover.
 * ApplyClickableCursors walks the visual tree and gives the hand cursor to every view that
 * IsClickable accepts. MakeClickable sets the base background, then calls ApplyHandCursor and
 * ApplyHover. Both of those re-bind to the native element whenever the handler changes. Hover
 * state is shared in _hovered, so at most one view is highlighted at a time. The cursor is set
 * through the non-public ProtectedCursor property, which is looked up once by reflection.
 */
using System;
using System.Reflection;

using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace Artemis.App.Helpers;

/// <summary>
/// Kurzor ruky a barevne zvyrazneni klikatelnych prvku pod WinUI.
/// <c>ProtectedCursor</c> neni verejny, proto se nastavuje pres reflexi.
/// </summary>
public static class PointerInteraction
{
	// Prvek, ktery je prave zvyrazneny, a akce pro vraceni jeho pozadi.
	private static (View view, Action revert)? _hovered;

	// Prvky, kterym uz byl kurzor ruky nastaven.
	static readonly System.Runtime.CompilerServices.ConditionalWeakTable<View, object> _cursorApplied = new();
	/// <summary>
	/// A shared placeholder value; the weak table is used only as a set of views, and it does not
	/// keep those views alive.
	/// </summary>
	static readonly object _marker = new();

	/// <summary>
	/// Projde strom prvku a kazdemu klikatelnemu <c>View</c> nastavi kurzor ruky.
	/// </summary>
	public static void ApplyClickableCursors(Element root)
	{
		if (root is null)
			return;
		if (root is View view && IsClickable(view))
			ApplyHandCursor(view);
		// Recurses into every visual child that is an Element, whether or not its parent was
		// clickable.
		if (root is IVisualTreeElement parent)
			foreach (IVisualTreeElement child in parent.GetVisualChildren())
				if (child is Element element)
					ApplyClickableCursors(element);
	}

	/// <summary>
	/// Prvek je klikatelny, pokud ma gesto tap/pointer nebo je to interaktivni ovladaci prvek.
	/// </summary>
	static bool IsClickable(View view)
	{
		// A view counts as clickable if it has a tap or pointer gesture recognizer, or if it is
		// one of the interactive control types listed below.
		foreach (IGestureRecognizer recognizer in view.GestureRecognizers)
		{
			if (recognizer is TapGestureRecognizer || recognizer is PointerGestureRecognizer)
				return true;
		}
		return view is Button || view is ImageButton
			|| view is Microsoft.Maui.Controls.Switch
			|| view is Microsoft.Maui.Controls.CheckBox
			|| view is Microsoft.Maui.Controls.RadioButton
			|| view is Microsoft.Maui.Controls.Picker
			|| view is Microsoft.Maui.Controls.DatePicker
			|| view is Microsoft.Maui.Controls.TimePicker
			|| view is Microsoft.Maui.Controls.Stepper;
	}

	/// <summary>
	/// Nastavi zakladni pozadi, kurzor ruky a zvyrazneni pri najeti mysi.
	/// </summary>
	public static void MakeClickable(View view, Microsoft.Maui.Graphics.Color hoverLight, Microsoft.Maui.Graphics.Color hoverDark, Microsoft.Maui.Graphics.Color? baseLight = null, Microsoft.Maui.Graphics.Color? baseDark = null)
	{
		// The base background is set before hover is attached, so the view starts in its
		// non-hovered look.
		RestoreBackground(view, baseLight, baseDark);
		ApplyHandCursor(view);
		ApplyHover(view, hoverLight, hoverDark, baseLight, baseDark);
	}

	/// <summary>Vrati zakladni pozadi podle motivu, jinak pruhledne.</summary>
	static void RestoreBackground(View view, Microsoft.Maui.Graphics.Color? baseLight, Microsoft.Maui.Graphics.Color? baseDark)
	{
		// Both theme colors are needed; if only one is given, the background becomes transparent.
		if (baseLight is not null && baseDark is not null)
			view.SetAppThemeColor(VisualElement.BackgroundColorProperty, baseLight, baseDark);
		else
			view.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
	}

	// Barva podle aktualniho motivu aplikace.
	static Microsoft.Maui.Graphics.Color Themed(Microsoft.Maui.Graphics.Color light, Microsoft.Maui.Graphics.Color dark) =>
		Microsoft.Maui.Controls.Application.Current?.RequestedTheme == AppTheme.Dark ? dark : light;

	/// <summary>
	/// Zvyrazneni pri najeti mysi pres WinUI udalosti <c>PointerEntered/Exited/Canceled/CaptureLost</c>.
	/// Pri zmene handleru se udalosti presunou na novy nativni prvek.
	/// </summary>
	public static void ApplyHover(View view, Microsoft.Maui.Graphics.Color hoverLight, Microsoft.Maui.Graphics.Color hoverDark, Microsoft.Maui.Graphics.Color? baseLight = null, Microsoft.Maui.Graphics.Color? baseDark = null)
	{
		// vraceni pozadi a zruseni aktivniho zvyrazneni
		void Reset()
		{
			// Both Leave and Attach call this, so the background is restored on exit, cancel,
			// capture loss or a handler change.
			RestoreBackground(view, baseLight, baseDark);
			// Clears the shared slot only if this view owns it, so that it does not wipe another
			// view's hover state.
			if (_hovered is { } current && ReferenceEquals(current.view, view))
				_hovered = null;
		}

		UIElement? subscribed = null;
		void Attach()
		{
			// The target is null when the handler is disconnected; the old element is then
			// released and subscribed becomes null.
			var target = (view.Handler as IElementHandler)?.PlatformView as UIElement;
			// A repeated HandlerChanged for the same native element does nothing, so handlers are
			// never added twice to one element.
			if (ReferenceEquals(target, subscribed))
				return;
			if (subscribed is not null)
			{
				subscribed.RemoveHandler(UIElement.PointerEnteredEvent, new PointerEventHandler(Enter));
				subscribed.RemoveHandler(UIElement.PointerExitedEvent, new PointerEventHandler(Leave));
				subscribed.RemoveHandler(UIElement.PointerCanceledEvent, new PointerEventHandler(Leave));
				subscribed.RemoveHandler(UIElement.PointerCaptureLostEvent, new PointerEventHandler(Leave));
				Reset();
			}
			subscribed = target;
			// Passing true for handledEventsToo makes the handlers also fire for events that child
			// controls have already marked as handled.
			subscribed?.AddHandler(UIElement.PointerEnteredEvent, new PointerEventHandler(Enter), true);
			subscribed?.AddHandler(UIElement.PointerExitedEvent, new PointerEventHandler(Leave), true);
			subscribed?.AddHandler(UIElement.PointerCanceledEvent, new PointerEventHandler(Leave), true);
			subscribed?.AddHandler(UIElement.PointerCaptureLostEvent, new PointerEventHandler(Leave), true);
		}

		// Enter calls the previous view's revert first, so only one view is highlighted at a time.
		void Enter(object sender, PointerRoutedEventArgs e)
		{
			// Jiny zvyrazneny prvek se nejdriv vrati do puvodniho stavu
			if (_hovered is not null && !ReferenceEquals(_hovered.Value.view, view))
				_hovered.Value.revert();
			// The theme is read when the pointer enters, so the hover color follows the current
			// light or dark mode.
			view.BackgroundColor = Themed(hoverLight, hoverDark);
			_hovered = (view, Reset);
		}

		void Leave(object sender, PointerRoutedEventArgs e) => Reset();

		// Re-binds the pointer events whenever the view gets a new native element.
		view.HandlerChanged += (_, _) => Attach();
		Attach();
	}

	/// <summary>
	/// Nastavi nativnimu prvku kurzor ruky (nebo sipku, kdyz je prvek zakazany)
	/// a aktualizuje ho pri zmene handleru nebo <c>IsEnabled</c>. Kazdemu prvku jen jednou.
	/// </summary>
	public static void ApplyHandCursor(View view)
		{
			// Each view is handled only once, so repeated calls from ApplyClickableCursors or
			// MakeClickable do not add duplicate event subscriptions.
			if (_cursorApplied.TryGetValue(view, out _))
				return;
			_cursorApplied.Add(view, _marker);

		void ApplyLater()
		{
			// Does nothing until a native UIElement exists; HandlerChanged runs it again once one
			// does.
			if ((view.Handler as IElementHandler)?.PlatformView is UIElement element)
				SetCursor(element, view.IsEnabled);
		}
		view.HandlerChanged += (_, _) => ApplyLater();
		view.PropertyChanged += (_, e) =>
		{
			// Shows the arrow when the view is disabled and the hand when it is enabled again.
			if (e.PropertyName == "IsEnabled")
				ApplyLater();
		};
		ApplyLater();
	}

	// reflexion

	static PropertyInfo? _protectedCursor;
	/// <summary>
	/// Set before the lookup is tried, so a failed lookup is never retried and every later call
	/// returns early.
	/// </summary>
	static bool _cursorResolved;
	static object? _handCursor;
	static object? _arrowCursor;

	static void SetCursor(UIElement element, bool enabled)
	{
		if (!_cursorResolved)
		{
			_cursorResolved = true;
			try
			{
				// ProtectedCursor neni verejny — ziska se pres reflexi
				_protectedCursor = typeof(UIElement).GetProperty("ProtectedCursor",
					BindingFlags.Instance | BindingFlags.NonPublic);
				_handCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
				_arrowCursor = InputSystemCursor.Create(InputSystemCursorShape.Arrow);
			}
			catch
			{
				_protectedCursor = null;
				_handCursor = null;
				_arrowCursor = null;
			}
		}

		// If the property or the cursors could not be resolved, the method returns without
		// changing anything.
		object? cursor = enabled ? _handCursor : _arrowCursor;
		if (_protectedCursor is null || cursor is null)
			return;
		// Any exception from setting the value is swallowed, so the view keeps its current cursor.
		try
		{ _protectedCursor.SetValue(element, cursor); }
		catch { }
	}
}
