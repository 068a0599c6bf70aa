/*
 * Event arguments type whose constructor takes a DeliveryStatusModel and exposes no properties.
 */
using System;

namespace ValleBex.Model
{
    public class EventSelectedEventargs : EventArgs
    {
        public EventSelectedEventargs(DeliveryStatusModel selectedEvent)
        {
        }
    }
}
