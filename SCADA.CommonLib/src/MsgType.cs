/*
 * Message kinds: RpcResponse is 0 and RpcPush is 1.
 */
namespace SCADA.CommonLib
{
    public enum MsgType
    {
        RpcResponse,
        RpcPush
    }
}
