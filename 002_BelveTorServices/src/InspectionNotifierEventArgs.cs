/*
 * Carries no data; raising the event is itself the whole signal.
 */
using System;

namespace BelveTor.Services
{
    public class InspectionNotifierEventArgs : EventArgs
    {
        public InspectionNotifierEventArgs()
        {
        }
    }
}
