using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection;

/// <summary>
/// The DataMember names are the JSON keys, and some differ from the property names; ErrorMessage is
/// read from "message". RequestId is a non-nullable long, so a missing request_id leaves it at 0.
/// </summary>
[DataContract]
public class ServerResponseData
{
    /// <summary>
    /// Статус ответа (200-ничего не изменилось, 201-изменилось успешно, 40х- ошибка в данных)
    /// </summary>
    [DataMember(Name = "status")]
    public int Status { get; set; }

    /// <summary>
    ///  Идентификатор дополнительного запроса, который прислал сервер в ответ на наш запрос (=null, если доп. запроса не было)
    /// </summary>
    [DataMember(Name = "request_id")]
    public long RequestId { get; set; }
    
    /// <summary>
    ///  Данные в зависимости от запроса и от статуса ответа (могут быть не обязательны)
    /// </summary>
    [DataMember(Name = "response")]
    public string Response { get; set; }

    /// <summary>
    ///  Сообщение об ошибке для сотрудника, еслт такие данные в response не выводятся,  
    /// </summary>
    [DataMember(Name = "message")]
    public string ErrorMessage { get; set; }
}
