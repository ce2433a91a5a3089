using System;

namespace IxbeDor.Insight.Service.Common.Interfaces;

/// <summary>
///     Provides infomation about the current WCF client connection
/// </summary>
[Serializable]
public struct ConnectionDescriptor
{
    /// <summary>
    /// Default(ConnectionDescriptor) leaves this as Guid.Empty, so an unset descriptor reports an
    /// all-zero id.
    /// </summary>
    private Guid _connectionId;
 
    public ConnectionDescriptor(Guid connectionId)
    {
        _connectionId = connectionId;
    }

    public Guid ConnectionId => _connectionId;

    public override string ToString()
    {
        // Guid formats as 32 hex digits with hyphens (the "D" form) in the log text.
        return string.Format("ConnectionId = {0}", _connectionId);
    }
}
