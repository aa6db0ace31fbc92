using System.ComponentModel;

namespace Streamline.Infrastructure.Network.Pingers.Beans;

/// <summary>
/// Pinging results enum.
/// </summary>
public enum CustomPingResults 
{
	/// <summary>
	/// No ping has run yet; the default, which the checker starts from.
	/// </summary>
	[Description("Unknown")]
	Unknown,
	/// <summary>
	/// Description attributes hold the display text for each connection level.
	/// </summary>
	[Description("Offline")]
	Offline,
	[Description("Bad connection")]
	BadConnection,
	[Description("Good connection")]
	GoodConnection
}
