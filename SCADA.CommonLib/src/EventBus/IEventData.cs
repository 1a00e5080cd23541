using System;

namespace SCADA.CommonLib.EventBus
{
    /// <summary>
    /// Both members have setters, so any holder of the event can overwrite its time or source.
    /// </summary>
    public interface IEventData
    {
        /// <summary>
        /// Time when this event occurred.
        /// </summary>
        DateTime EventTime { get; set; }

        /// <summary>
        /// Event source object or null.
        /// </summary>
        object EventSource { get; set; }
    }
    /// <summary>
    /// The constraint admits only IEventData payloads. It also inherits the non-generic
    /// IEventHandler.
    /// </summary>
    public interface IEventHandler<TEventData> : IEventHandler where TEventData : IEventData
    {
        /// <summary>
        /// Handler method to handle event.
        /// </summary>
        /// <param name="eventData">Event data</param>
        void HandleEvent(TEventData eventData);
    }
}
