/*
 * Event arguments that carry one RouteStop, set by the constructor and still writable afterwards.
 */
using ValleBex.Model;
using System;
using System.Runtime.CompilerServices;

namespace ValleBex
{
    public class DeliveryPageEventArgs : EventArgs
    {
        public RouteStop RouteStop { get; set; }
        /// <summary>
        /// Stores the given stop unchanged; null is accepted.
        /// </summary>
        public DeliveryPageEventArgs(RouteStop routestop)
        {
            this.RouteStop = routestop;
        }
    }
}
