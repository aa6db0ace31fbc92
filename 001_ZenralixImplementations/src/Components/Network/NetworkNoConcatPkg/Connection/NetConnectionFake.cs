/*
 * Declares NetConnectionFake as a partial subclass of NetConnection whose constructor passes its
 * four dependencies straight to the base class.
 */
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Services.Crypto;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection
{
    public partial class NetConnectionFake : NetConnection
    {
        /// <summary>
        /// Forwards all four services to NetConnection unchanged and in the same order; the empty
        /// body adds no setup of its own.
        /// </summary>
        public NetConnectionFake(IInternetConnectionChecker internetConnectionChecker, ICertificatesSettings certificatesSettings, ITranslationSettings translationSettings, ICryptoService cryptoService) : base(internetConnectionChecker, certificatesSettings, translationSettings, cryptoService)
        {
        }
    }
}
