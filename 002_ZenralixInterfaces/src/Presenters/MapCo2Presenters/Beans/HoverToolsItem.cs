/*
 * Mutable hover tool entry: its type, callback, and enabled and checked state.
 */
using System;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class HoverToolsItem
{
	public HoverToolType Type { get; set; }
	public Action Action { get; set; }
	public bool IsEnabled { get; set; }
	public bool IsChecked { get; set; }
}
