/*
 * Plain data for a pause on a route: credentials, route ID, PauseStart and PauseSlut as DateTime
 * values, and separate start and end tick counts.
 */
using System;

namespace ValleBex.Model
{
    public class PauseModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int RouteID { get; set; }
        public DateTime PauseStart { get; set; }
        public DateTime PauseSlut { get; set; }
        public long PauseStartTicks { get; set; }
        public long PauseEndTicks { get; set; }
    }
}
