using System;
using System.Collections;
using System.Collections.Generic;
using Plugin.Maui.Calendar.Models;

namespace Plugin.Maui.Calendar.Controls.Interfaces;

/// <summary>
/// <see langword="interface"/> SelectionEngine
/// </summary>
public interface ISelectionEngine
{
	/// <summary>
	/// Get Selected Date Text
	/// </summary>
	/// <param name="selectedDateTextFormat">selectedDateTextFormat</param>
	/// <param name="culture">CultureInfo</param>
	/// <returns>string</returns>
	public string GetSelectedDateText(string selectedDateTextFormat, System.Globalization.CultureInfo culture);

	/// <summary>
	/// Try Get Selected Events
	/// </summary>
	/// <param name="allEvents">EventCollection</param>
	/// <param name="selectedEvents">List ref</param>
	/// <returns>bool</returns>
	public bool TryGetSelectedEvents(EventCollection allEvents, out ICollection selectedEvents);

	/// <summary>
	/// Is Date Selected
	/// </summary>
	/// <param name="dateToCheck">DateTime</param>
	/// <returns>bool</returns>
	public bool IsDateSelected(DateTime dateToCheck);

	/// <summary>
	/// Perform Date Selection
	/// </summary>
	/// <param name="dateToSelect">DateTime</param>
	/// <returns>List</returns>
	public List<DateTime> PerformDateSelection(DateTime dateToSelect);

	/// <summary>
	/// Update Date Selection
	/// </summary>
	/// <param name="datesToSelect">DateTime List</param>
	public void UpdateDateSelection(List<DateTime> datesToSelect);
}
