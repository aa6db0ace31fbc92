using System.Text;

namespace Zenralix.Interfaces.Components.Network;

/// <summary>
/// Класс описыает константы для значений полей в заголовочной области сообщений.
/// </summary>
public class NetConstantData
{
    /// <summary>
    /// Константа в заголовлке, обозначающая тип содержимого - JSON.
    /// </summary>
    public const string ContentTypeJson = "application/json; charset=utf-8";
    
    /// <summary>
    /// Константа в заголовлке, обозначающая тип содержимого - параметры отправляются потоком байт.
    /// </summary>
    public const string ContentTypeStream = "application/octet-stream";
    
    /// <summary>
    /// Request header name, not its value.
    /// </summary>
    public const string TagAcceptEncoding = "Accept-Encoding";
    
    /// <summary>
    /// Тег, используемый для отправки уникальной команды при запросе на создание файла.
    /// </summary>
    /// <remarks>
    /// Использование: При выполнении запроса на создание файла в заголовке, к запросу, добавляется ID запроса.
    /// Этот ID отсылается на серверную часть в качсетве уникального ID запроса.
    /// </remarks>
    public const string HeaderSlRequestId = "Streamline-Request-Id";

    /// <summary>
    /// В заголовке сообщения, которе передает информацию о уже прочтиенных байт в запросе, содержится это значение.
    /// </summary>
    public const string HeaderSlAlreadyRead = "Streamline-Already-Read";
    
    /// <summary>
    /// Константа справочной области, указывающая на последнее сообщени в запросе, разделяемом на фрагменты.
    /// </summary>
    public const string HeaderSlIsLast = "Streamline-Is-Last";

    /// <summary>
    /// Константа справочной области, указывающая на общий размер контента, разделяемого на фрагменты.
    /// </summary>
    public const string HeaderSlTotalSize = "Streamline-Total-Size";
    
    /// <summary>
    /// Открытая сессия.
    /// </summary>
    public const string HeaderSlSession = "Params-Session";
    
    /// <summary>
    /// Указывает комманду, связанную с запросом.
    /// </summary>
    public const string HeaderSlCmd = "Params-Cmd";

    /// <summary>
    /// Указывает приоритет обработки запроса на сервере.
    /// </summary>
    public const string HeaderSlPriority = "X-Params-Priority";

    /// <summary>
    /// Константа в заголовке, указывающая, что в блоке параметров или контента имеется сжатие.
    /// </summary>
    public const string HeaderGzip = "gzip";

    /// <summary>
    /// Описание поля констант заголовочной области.
    /// </summary>
    public const string HeaderUserAgent = "User-Agent";
    
    /// <summary>
    /// Описание поля констант заголовочной области.
    /// </summary>
    public const string AppVersion = "App-Version";

    /// <summary>
    /// Описание поля констант заголовочной области.
    /// </summary>
    public const string AppOs = "app-os";

    /// <summary>
    /// Описание поля констант заголовочной области, указывающих используемый язык запроса.
    /// </summary>
    public const string HeaderLang = "Params-Lang";

    /// <summary>
    /// Описание состояния шифрования-дешифрования блока контента.
    /// </summary>
    public const string HeaderEncrypt = "encrypt";

    /// <summary>
    /// Имя коннекшена для основного блока команд.
    /// </summary>
    public const string ConnectionGroupName = "Streamline-Connection-Group";
    
    /// <summary>
    /// Имя коннекшена для команды обновления.
    /// </summary>
    public const string UpdateAppConnectionGroupName = "Streamline-UpdateApp-Connection-Group";
    
    /// <summary>
    /// A single byte that separates parts of a message; changing it breaks compatibility with the
    /// other side.
    /// </summary>
    public static readonly byte[] Separator = new byte[] { 3 };
}
