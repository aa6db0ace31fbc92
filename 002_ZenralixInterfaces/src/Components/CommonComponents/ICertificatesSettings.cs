/*
 * Pinning can be switched on and off, while the pinned certificate list is read-only here.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface ICertificatesSettings
    {
        bool CertificatePinning { get; set; }
        string[] PinnedCertificates { get; }
    }
}
