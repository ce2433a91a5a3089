namespace Ixbedor.Insight.BridgeService.Common
{
    /// <summary>
    /// Remoting contract of the bridge service: one serialized wrapper command in, its serialized
    /// result out (see RemoteObjectsWrapper). Kept here, below 031 BridgeService, which implements
    /// it, because 007's client needs it too.
    /// </summary>
    public interface IBridgeService
    {
        byte[] DBWrapperMethod(byte[] message);
    }
}
