/*
 * Accumulates the latitude and longitude extent of coordinate lists, logging and skipping points
 * outside the accepted range; repeated Add calls widen the same box.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class BoundingBox
{
	/// <summary>
	/// Mins start at the upper bound and maxes at the lower bound, so the first valid point sets
	/// all four; until then each Min exceeds its Max.
	/// </summary>
	public double MinLatitude { get; private set; } = 85.05112877980658;
	public double MaxLatitude { get; private set; } = -85.05112877980658;
	public double MinLongitude { get; private set; } = 180;
	public double MaxLongitude { get; private set; } = -180;
	
	public void Add(IList<Coordinates> coordinates)
	{
		foreach (var i in coordinates)
		{
			// Latitude is checked first, so a point out of range on both axes logs only the
			// latitude message.
			if (i.Latitude < -85.05112877980658 || i.Latitude > 85.05112877980658) 
				System.Console.WriteLine($"Latitude out of range: {i.Latitude}");
			else if (i.Longitude < -180 || i.Longitude > 180) 
				System.Console.WriteLine($"Longitude out of range: {i.Longitude}");
			else
			{
				if (this.MaxLatitude < i.Latitude) this.MaxLatitude = i.Latitude;
				if (this.MinLatitude > i.Latitude) this.MinLatitude = i.Latitude;

				if (this.MaxLongitude < i.Longitude) this.MaxLongitude = i.Longitude;
				if (this.MinLongitude > i.Longitude) this.MinLongitude = i.Longitude;
			}
		}
	}
}
