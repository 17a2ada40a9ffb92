// Stand-in for Plugin.Maui.Calendar's EventCollection: the events of each day, keyed by the date.
using System.Collections;

namespace Plugin.Maui.Calendar.Models;

public class EventCollection : Dictionary<DateTime, ICollection>
{
	public new void Add(DateTime dateTime, ICollection events)
	{
		base.Add(dateTime.Date, events);
		Changed?.Invoke();
	}

	// Lets the calendar mark a day added after the collection was set, as the plug-in's does.
	internal event Action Changed;
}
