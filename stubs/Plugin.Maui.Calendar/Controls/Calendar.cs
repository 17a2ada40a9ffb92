// Stand-in for Plugin.Maui.Calendar's Calendar control: it keeps the shown month, the events and the
// selected day (two-way, as the plug-in does); it is drawn as plain views: the shown month with arrows to
// change it, and a button for each day ("*" marks a day with events).
using Plugin.Maui.Calendar.Models;

namespace Plugin.Maui.Calendar.Controls;

public class Calendar : ContentView
{
	public static readonly BindableProperty MonthProperty = BindableProperty.Create(nameof(Month), typeof(int), typeof(Calendar), DateTime.Today.Month, BindingMode.TwoWay, propertyChanged: OnMonthYearChanged);
	public static readonly BindableProperty YearProperty = BindableProperty.Create(nameof(Year), typeof(int), typeof(Calendar), DateTime.Today.Year, BindingMode.TwoWay, propertyChanged: OnMonthYearChanged);
	public static readonly BindableProperty ShownDateProperty = BindableProperty.Create(nameof(ShownDate), typeof(DateTime), typeof(Calendar), DateTime.Today, BindingMode.TwoWay, propertyChanged: (b, o, n) => { OnShownDateChanged(b, o, n); ((Calendar)b).Draw(); });
	/// <summary>
	/// Never drawn here, so no day button looks selected, unlike in the plug-in.
	/// </summary>
	public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(Calendar), null, BindingMode.TwoWay);
	public static readonly BindableProperty EventsProperty = BindableProperty.Create(nameof(Events), typeof(EventCollection), typeof(Calendar), null, propertyChanged: OnEventsChanged, defaultValueCreator: b => new EventCollection());
	/// <summary>
	/// Stored only: Draw never reads AnimateCalendar, DayViewSize or EventIndicatorColor, so they
	/// change nothing on screen here, while the plug-in uses them for its animation, day size and
	/// event marker colour.
	/// </summary>
	public static readonly BindableProperty AnimateCalendarProperty = BindableProperty.Create(nameof(AnimateCalendar), typeof(bool), typeof(Calendar), true);
	public static readonly BindableProperty DayViewSizeProperty = BindableProperty.Create(nameof(DayViewSize), typeof(double), typeof(Calendar), 40.0);
	public static readonly BindableProperty EventIndicatorColorProperty = BindableProperty.Create(nameof(EventIndicatorColor), typeof(Color), typeof(Calendar), Colors.Blue);
	/// <summary>
	/// Read only inside Draw and given no change handler, so setting it hides the header only at
	/// the next redraw, unlike the plug-in, where it takes effect at once.
	/// </summary>
	public static readonly BindableProperty HeaderSectionVisibleProperty = BindableProperty.Create(nameof(HeaderSectionVisible), typeof(bool), typeof(Calendar), true);

	bool syncing;

	public Calendar() => Draw();

	static void OnEventsChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var calendar = (Calendar)bindable;
		if (oldValue is EventCollection old) old.Changed -= calendar.Draw;
		if (newValue is EventCollection events) events.Changed += calendar.Draw;
		calendar.Draw();
	}

	void Draw()
	{
		var month = new VerticalStackLayout();
		var header = new HorizontalStackLayout { IsVisible = HeaderSectionVisible };
		var prev = new Button { Text = "<" };
		prev.Clicked += (_, _) => ShownDate = ShownDate.AddMonths(-1);
		var next = new Button { Text = ">" };
		next.Clicked += (_, _) => ShownDate = ShownDate.AddMonths(1);
		header.Add(prev);
		header.Add(new Label { Text = ShownDate.ToString("MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture) });
		header.Add(next);
		month.Add(header);
		for (var day = new DateTime(ShownDate.Year, ShownDate.Month, 1); day.Month == ShownDate.Month; day = day.AddDays(1))
		{
			var date = day;
			var button = new Button { Text = $"{date:yyyy-MM-dd}{(Events?.ContainsKey(date) == true ? " *" : "")}" };
			button.Clicked += (_, _) => SelectDay(date);
			month.Add(button);
		}
		Content = month;
	}

	public int Month
	{
		get => (int)GetValue(MonthProperty);
		set => SetValue(MonthProperty, value);
	}

	public int Year
	{
		get => (int)GetValue(YearProperty);
		set => SetValue(YearProperty, value);
	}

	public DateTime ShownDate
	{
		get => (DateTime)GetValue(ShownDateProperty);
		set => SetValue(ShownDateProperty, value);
	}

	public DateTime? SelectedDate
	{
		get => (DateTime?)GetValue(SelectedDateProperty);
		set => SetValue(SelectedDateProperty, value);
	}

	public EventCollection Events
	{
		get => (EventCollection)GetValue(EventsProperty);
		set => SetValue(EventsProperty, value);
	}

	public bool AnimateCalendar
	{
		get => (bool)GetValue(AnimateCalendarProperty);
		set => SetValue(AnimateCalendarProperty, value);
	}

	public double DayViewSize
	{
		get => (double)GetValue(DayViewSizeProperty);
		set => SetValue(DayViewSizeProperty, value);
	}

	public Color EventIndicatorColor
	{
		get => (Color)GetValue(EventIndicatorColorProperty);
		set => SetValue(EventIndicatorColorProperty, value);
	}

	public bool HeaderSectionVisible
	{
		get => (bool)GetValue(HeaderSectionVisibleProperty);
		set => SetValue(HeaderSectionVisibleProperty, value);
	}

	// What tapping a day does: that day becomes the selected date.
	public void SelectDay(DateTime day)
	{
		SelectedDate = day.Date;
	}

	static void OnMonthYearChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var calendar = (Calendar)bindable;
		if (calendar.syncing || calendar.Month < 1 || calendar.Month > 12 || calendar.Year < 1 || calendar.Year > 9999)
			return;
		var day = Math.Min(calendar.ShownDate.Day, DateTime.DaysInMonth(calendar.Year, calendar.Month));
		calendar.ShownDate = new DateTime(calendar.Year, calendar.Month, day);
	}

	static void OnShownDateChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var calendar = (Calendar)bindable;
		var date = (DateTime)newValue;
		calendar.syncing = true;
		calendar.Year = date.Year;
		calendar.Month = date.Month;
		calendar.syncing = false;
	}
}
