/*
 * NLog layout renderer registered as Encrypt that renders its inner layout and passes the
 * resulting text through LogEncryptor.EncryptData.
 */
using System.ComponentModel;
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.Layouts;
using NLog.LayoutRenderers;
using NLog.LayoutRenderers.Wrappers;

namespace Zenralix.Implementations.Components.Logger.AppLoggersNLog.Encryptor;

[LayoutRenderer("Encrypt")]
[AmbientProperty("Encrypt")]
[ThreadAgnostic]
public sealed class EncryptLayoutRendererWrapper : WrapperLayoutRendererBase
{
    public EncryptLayoutRendererWrapper()
    {
        Encrypt = true;
    }

    /// <summary>
    /// Выводится ли сообщение зашифрованным
    /// </summary>
    [DefaultValue(true)]
    public bool Encrypt { get; }

    protected override string Transform(string text)
    {
        return !Encrypt ? text : LogEncryptor.EncryptData(text);
    }
}
