/*
 * Keeps a single AppointmentItemWrapper for each Outlook AppointmentItem. GetWrapper creates the
 * wrapper the first time an item is requested, and RemoveWrapper drops it again, so repeated
 * lookups for the same item share one wrapper and its state.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Office.Wrappers;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace Elvilia.Office.Outlook.Addin.Managers
{
    public class AppointmentItemWrapperManager
    {
        /// <summary>
        /// Keyed by the AppointmentItem object itself, so a lookup finds an entry only when the
        /// dictionary's default equality treats the passed item as the same key.
        /// </summary>
        private readonly Dictionary<AppointmentItem, AppointmentItemWrapper> _appointmentItemWrappers;
        private Ninject.IKernel Kernel { get; set; }

        public AppointmentItemWrapperManager(Ninject.IKernel kernel)
        {
            _appointmentItemWrappers = new Dictionary<AppointmentItem, AppointmentItemWrapper>();
            Kernel = kernel;
        }

        public bool HasWrapper(AppointmentItem appointmentItem)
        {
            return _appointmentItemWrappers.ContainsKey(appointmentItem);
        }

        public AppointmentItemWrapper GetWrapper(AppointmentItem appointmentItem)
        {
            if(!_appointmentItemWrappers.ContainsKey(appointmentItem))
            {
                // The wrapper is created only on the first request for this item; later calls skip
                // this and return the same instance.
                _appointmentItemWrappers.Add(appointmentItem, new AppointmentItemWrapper(appointmentItem));
            }
            return _appointmentItemWrappers[appointmentItem];
        }

        public void RemoveWrapper(AppointmentItem appointmentItem)
        {
            // Removing an item that was never wrapped does nothing.
            if(_appointmentItemWrappers.ContainsKey(appointmentItem))
            {
               _appointmentItemWrappers.Remove(appointmentItem);
            }
        }
    }

}
