/*
 * Event arguments pairing a Plukliste with an admin user name, both stored as given by the
 * constructor.
 */
using System;

namespace ValleBex.Model
{
    public class PluklisteEventArgs : EventArgs
    {
        public Plukliste Plukliste { get; set; }
        public string AdminUserName { get; set; }
        public PluklisteEventArgs(Plukliste plukliste, string _adminUserName)
        { 
            this.Plukliste = plukliste;
            this.AdminUserName = _adminUserName; 
        }
    }
}
