namespace Zenralix.Interfaces.Components.Compilations.Models;

/// <summary>
/// Read-only view of the compilation model, as the compilation controller hands it out; the
/// writable <see cref="ICompilationModel"/> extends it.
/// </summary>
public interface ICompilationModelReadOnly
{
}
