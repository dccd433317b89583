using System;
using System.Collections.Generic;

namespace TorraTra.Isam
{
    public class EventSource
    {
        public delegate void delegate1(ulong i);

        public delegate1 pE;
        public event delegate1 OnRecordCount
        {
            add
            {
                // Delegate.Combine builds a new delegate rather than changing the old one, and
                // combining with a null pE just returns the added handler.
                pE = (delegate1)Delegate.Combine(pE, value);
            }
            remove
            {
                pE=(delegate1)Delegate.Remove(pE, value);
            }
        }
        public void raise_OnRecordCount(ulong i)
        {
            // pE is public, so outside code can replace or clear the subscriber list directly;
            // with no subscribers it is null and nothing is raised.
            if (pE != null)
                pE(i);
        }

    }
}
