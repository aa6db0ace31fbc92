using System.Collections.Generic;
using System.IO;
using System.Net;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Network.Connection;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Services.Crypto;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection
{
    /// <summary>
    /// NetManager's one builder: it is set field by field and Build makes a NetConnection for JSON
    /// commands or a NetBinaryConnection for uploads. NetworkStatuses stays for every connection;
    /// the headers and the binary data of one upload are cleared after each Build.
    /// </summary>
    public class NetConnectionBuilder : INetConnectionBuilder
    {
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly ICertificatesSettings _certificatesSettings;
        private readonly ITranslationSettings _translationSettings;
        private readonly ICryptoService _cryptoService;

        private string _method;
        private string _contentType;
        private byte[] _body;
        private byte[] _bodyBinary;
        private FileStream _bodyBinaryStream;
        private string _address;
        private IParser _requestParser;
        private RequestPriority _priority;
        private string _versionData;
        private WebHeaderCollection _headers;
        private Dictionary<int, string> _networkStatuses;
        private int _portionSize;
        private bool _headerPackageInfo;

        public NetConnectionBuilder(IInternetConnectionChecker internetConnectionChecker, ICertificatesSettings certificatesSettings, ITranslationSettings translationSettings, ICryptoService cryptoService)
        {
            _internetConnectionChecker = internetConnectionChecker;
            _certificatesSettings = certificatesSettings;
            _translationSettings = translationSettings;
            _cryptoService = cryptoService;
        }

        public NetConnectionType ConnectionType { get; set; }

        public string Method { set => _method = value; }
        public string ContentType { set => _contentType = value; }
        public byte[] Body { set => _body = value; }
        public byte[] BodyBinary { set => _bodyBinary = value; }
        public FileStream BodyBinaryStream { set => _bodyBinaryStream = value; }
        public string Address { set => _address = value; }
        public IParser RequestParser { set => _requestParser = value; }
        public RequestPriority Priority { set => _priority = value; }
        public string VersionData { set => _versionData = value; }
        public WebHeaderCollection Headers { set => _headers = value; }
        public Dictionary<int, string> NetworkStatuses { set => _networkStatuses = value; }
        public int PortionSize { set => _portionSize = value; }
        public bool HeaderPackageInfo { set => _headerPackageInfo = value; }

        public INetConnection Build()
        {
            // The JSON connection always gets a body, with null turned into an empty array. The
            // binary connection gets _body as it is, which may be null.
            INetConnection connection = ConnectionType == NetConnectionType.BINARY
                ? BuildBinary()
                : new NetConnection(_internetConnectionChecker, _certificatesSettings, _translationSettings, _cryptoService)
                {
                    Method = _method,
                    ContentType = _contentType,
                    Body = _body ?? new byte[0],
                    Address = _address,
                    RequestParser = _requestParser,
                    Priority = _priority,
                    VersionData = _versionData,
                    Headers = _headers,
                    NetworkStatuses = _networkStatuses,
                    HeaderPackageInfo = _headerPackageInfo
                };

            // Headers and binary data belong to a single request, so they are cleared here and the
            // next Build cannot reuse them. Method, address, parser, priority and the other fields
            // keep their values until they are set again.
            _headers = null;
            _bodyBinary = null;
            _bodyBinaryStream = null;
            return connection;
        }

        /// <summary>
        /// NetBinaryConnection reads the file from BodyStream; data given as bytes is put in a
        /// temporary file that is deleted when the stream is closed.
        /// </summary>
        private NetBinaryConnection BuildBinary()
        {
            // A stream that was given takes precedence over bytes. With neither set, BodyStream is
            // null. _bodyBinary is still passed to the connection as well.
            var stream = _bodyBinaryStream;
            if (stream == null && _bodyBinary != null)
            {
                // GetTempFileName creates an empty file, and FileMode.Create truncates it.
                // DeleteOnClose removes the file once the connection closes the stream.
                // FileShare.None keeps other handles out meanwhile.
                stream = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                stream.Write(_bodyBinary, 0, _bodyBinary.Length);
                // Rewinds after the write so the upload starts at the first byte.
                stream.Position = 0;
            }

            return new NetBinaryConnection(_internetConnectionChecker)
            {
                Method = _method,
                ContentType = _contentType,
                Body = _body,
                BodyBinary = _bodyBinary,
                BodyStream = stream,
                Address = _address,
                RequestParser = _requestParser,
                Priority = _priority,
                VersionData = _versionData,
                Headers = _headers,
                NetworkStatuses = _networkStatuses,
                PortionSize = _portionSize,
                HeaderPackageInfo = _headerPackageInfo
            };
        }
    }
}
