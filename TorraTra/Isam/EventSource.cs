using System;
using System.Collections.Generic;

namespace TorraTra.Isam
{
    public class EventSource
    {
        public delegate void RecordCountHandler(ulong i);

        public RecordCountHandler recordCountHandlers;
        public event RecordCountHandler OnRecordCount
        {
            add
            {
                // Delegate.Combine builds a new delegate rather than changing the old one, and
                // combining with a null recordCountHandlers just returns the added handler.
                recordCountHandlers = (RecordCountHandler)Delegate.Combine(recordCountHandlers, value);
            }
            remove
            {
                recordCountHandlers=(RecordCountHandler)Delegate.Remove(recordCountHandlers, value);
            }
        }
        public void RaiseOnRecordCount(ulong i)
        {
            // recordCountHandlers is public, so outside code can replace or clear the subscriber list directly;
            // with no subscribers it is null and nothing is raised.
            if (recordCountHandlers != null)
                recordCountHandlers(i);
        }

    }
}
