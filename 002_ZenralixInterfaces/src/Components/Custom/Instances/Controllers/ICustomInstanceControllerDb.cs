namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers;

/// <summary>
/// Интерфейс расширения контроллера
/// </summary>
public interface ICustomInstanceControllerDb
{
    /// <summary>
    /// Предоставляет среднее кол-во байт, которое занимает запись в таблице instances,
    /// вместе со всеми связаными с ней данными, находящими в меньших таблиц
    /// </summary>
    public int GetAverageInstanceFullByteSize();

    /// <summary>
    /// Deletes all records from the local store.
    /// </summary>
    public void ClearInstances();
}
