namespace Plugin.Maui.Calendar.Interfaces;

/// <summary>
/// <see langword="interface"/>  Personalizable day event.
/// </summary>
public interface IPersonalizableDayEvent
{
	/// <summary>
	/// Gets or sets the color of the event indicator.
	/// </summary>
	public Microsoft.Maui.Graphics.Color EventIndicatorColor { get; set; }

	/// <summary>
	/// Gets or sets the color of the selected event indicator.
	/// </summary>
	public Microsoft.Maui.Graphics.Color EventIndicatorSelectedColor { get; set; }

	/// <summary>
	/// Gets or sets the color of the event indicator text.
	/// </summary>
	public Microsoft.Maui.Graphics.Color EventIndicatorTextColor { get; set; }

	/// <summary>
	/// Gets or sets the color of the selected event indicator text.
	/// </summary>
	public Microsoft.Maui.Graphics.Color EventIndicatorSelectedTextColor { get; set; }
}
