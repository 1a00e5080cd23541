namespace SCADA.CommonLib.EventBus
{
    /// <summary>
    /// 事件处理程序的标记接口
    /// </summary>
    public interface IEventHandler
    {
    }
}
