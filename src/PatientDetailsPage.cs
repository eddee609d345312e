using System.Windows;
using System.Windows.Controls;

namespace CalraLix
{
    public class PatientDetailsPage : AURPage 
    {
        public PatientDetailsPage()
        {
            // Registers only on the first page, so the event is not registered twice; a second
            // registration with the same name and owner throws.
            if (DoctorUpdatedEvent == null)
            {
                DoctorUpdatedEvent = EventManager.RegisterRoutedEvent("DoctorUpdated", RoutingStrategy.Bubble, typeof(FlaggedEventHandler), typeof(PatientDetailsPage));
            }
        }

        public static RoutedEvent DoctorUpdatedEvent;
        public event FlaggedEventHandler DoctorUpdated
        {
            add { this.AddHandler(DoctorUpdatedEvent, value); }
            remove { this.RemoveHandler(DoctorUpdatedEvent, value); }
        }

        /// <summary>
        /// Empty by default; subclasses override to show the patient.
        /// </summary>
        public virtual void SetPatient(Patient p)
        { 

        }

        public virtual void UpdateDoctor(bool showError)
        {

        }
    }
}
