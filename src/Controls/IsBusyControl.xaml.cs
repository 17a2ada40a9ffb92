/*
 * A Grid-based control that exposes IsBusy and IsBusyMessage as bindable properties so a page can
 * bind a busy flag and its message text. Each property's change callback writes the new value back
 * through its CLR setter, which stores it and raises PropertyChanged.
 */
using MiroLix.Common;

namespace MiroLix.Controls;

public partial class IsBusyControl : Grid
{
	/// <summary>
	/// Defaults to false and binds two-way, so changes made on the control flow back to the bound
	/// source.
	/// </summary>
	public static readonly BindableProperty IsBusyProperty =
		BindableProperty.Create(
			"IsBusy",
			typeof(bool),
			typeof(IsBusyControl),
			default(bool),
			BindingMode.TwoWay,
			propertyChanged: OnIsBusyPropertyChanged);

	public static readonly BindableProperty IsBusyMessageProperty =
	BindableProperty.Create(
		"IsBusyMessage",
		typeof(string),
		typeof(IsBusyControl),
		default(string),
		BindingMode.TwoWay,
		propertyChanged: OnIsBusyMessagePropertyChanged);

	public IsBusyControl()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Re-setting the same value here does not re-enter this callback, because change handlers only
	/// run when the value differs, but it does raise PropertyChanged once more.
	/// </summary>
	private static void OnIsBusyPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
	{
		IsBusyControl? control = (IsBusyControl)bindable;
		if (control != null)
			control.IsBusy = (bool)newvalue;
	}

	public bool IsBusy
	{
		get
		{
			return (bool)GetValue(IsBusyProperty);
		}
		set
		{
			SetValue(IsBusyProperty, value);
			OnPropertyChanged(nameof(IsBusy));
		}
	}

	private static void OnIsBusyMessagePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
	{
		IsBusyControl? control = (IsBusyControl)bindable;
		if (control != null)
			control.IsBusyMessage = (string)newvalue;
	}

	public string IsBusyMessage
	{
		get
		{
			return (string)GetValue(IsBusyMessageProperty);
		}
		set
		{
			SetValue(IsBusyMessageProperty, value);
			OnPropertyChanged(nameof(IsBusyMessage));
		}
	}
}
