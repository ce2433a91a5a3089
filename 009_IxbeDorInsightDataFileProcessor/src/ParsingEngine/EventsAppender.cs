/*
 * Forwards each rendered log4net event to DataReceived subscribers as text, flagging Error level
 * and above as errors. When there is no subscriber, the event is dropped. MessageEventArgs turns a
 * null message into an empty string.
 */
using System;
using log4net.Appender;
using log4net.Core;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public sealed class EventsAppender : AppenderSkeleton
    {
        public event Action<object, MessageEventArgs> DataReceived;

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (DataReceived != null)
                DataReceived(this, new MessageEventArgs(RenderLoggingEvent(loggingEvent), loggingEvent.Level >= Level.Error));
        }

        protected override bool RequiresLayout
        {
            get
            {
                // Tells log4net that a layout is needed to render the message text.
                return true;
            }
        }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message, bool error)
        {
            Message = message ?? string.Empty;
            IsError = error;
        }
        public string Message { get; private set; }
        public bool IsError { get; private set; }
    }
}
