using Xunit;

namespace Streamline.Tests.Platform;

/// <summary>
/// The device services (DeviceServices.Install) are process-wide, so tests that install them run
/// one after another in this collection.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class DeviceCollection
{
    public const string Name = "Device";
}
