using System;

namespace SCADA.CommonLib.EventBus
{
    /// <summary>
    /// 回调方式的处理程序, 如果用户不想继承IEventHandler, 也可以回调方式传递事件处理, 就通过这个类型包装处理程序
    /// </summary>
    /// <typeparam name="TEventData"></typeparam>
    internal class ActionEventHandler<TEventData> : IEventHandler<TEventData> where TEventData : IEventData
    {
        /// <summary>
        /// Set only in the constructor. HandleEvent calls it without a null check.
        /// </summary>
        public Action<TEventData> Action { get; private set; }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="handler"></param>
        public ActionEventHandler(Action<TEventData> handler)
        {
            Action = handler;
        }
        /// <summary>
        /// 处理程序接口的 实现 回调方式就使用处理程序持有的 action 对象来 处理事件
        /// </summary>
        /// <param name="eventData"></param>
        public void HandleEvent(TEventData eventData)
        {
            // Runs on the caller's thread. Exceptions from the callback reach the caller.
            Action(eventData);
        }
    }
}
