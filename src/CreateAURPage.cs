using System.Windows;

namespace CalraLix
{
	public class CreateAURPage : AURPage
	{
		public static RoutedEvent PracticeRequiredEvent;        // Event is raised when user currently deactivates and does not have practice data saved.
		public static RoutedEvent AURCreatedEvent;              // Event is raised when AUR is created.
		public static RoutedEvent AURFailedEvent;               // Event is raised when there is an error during the creation of the AUR.

		public CreateAURPage()
		{
			// The null check keeps registration to a single time, because WPF throws if the same
			// event name is registered twice for one owner.
			if( EventManager.GetRoutedEventsForOwner( typeof( CreateAURPage ) ) == null )
			{
				// These static fields stay null until the first page is constructed, so handlers
				// can only be attached after that.
				PracticeRequiredEvent = EventManager.RegisterRoutedEvent( 
					"PracticeRequired",     // RoutedEvent name
					RoutingStrategy.Bubble, // RoutedEvent routing strategy
					typeof( RoutedEventHandler ),  // Handler type; the type of the event handler
					typeof( CreateAURPage )  ); // Owner class registering the routed event

				// Handlers for this event must be FlaggedEventHandler, unlike the other two
				// events, which use RoutedEventHandler.
				AURCreatedEvent = EventManager.RegisterRoutedEvent( 
					"AURCreated",        // RoutedEvent name
					RoutingStrategy.Bubble,     // RoutedEvent routing strategy
					typeof( FlaggedEventHandler ),    // Handler type; the type of the event handler
					typeof( CreateAURPage ) );  // Owner class registering the routed event

				AURFailedEvent = EventManager.RegisterRoutedEvent( 
					"AURFailed",        // RoutedEvent name
					RoutingStrategy.Bubble,     // RoutedEvent routing strategy
					typeof( RoutedEventHandler ),    // Handler type; the type of the event handler
					typeof( CreateAURPage ) );  // Owner class registering the routed event
			}
		}

		/// <summary>
		/// The accessors attach handlers through WPF, so raising these events bubbles them up the
		/// element tree.
		/// </summary>
		public event RoutedEventHandler PracticeRequired
		{
			add { AddHandler( PracticeRequiredEvent, value ); }
			remove { RemoveHandler( PracticeRequiredEvent, value ); }
		}

		public event FlaggedEventHandler AURCreated
		{
			add { AddHandler( AURCreatedEvent, value ); }
			remove { RemoveHandler( AURCreatedEvent, value ); }
		}

		public event RoutedEventHandler AURFailed
		{
			add { AddHandler( AURFailedEvent, value ); }
			remove { RemoveHandler( AURFailedEvent, value ); }
		}

		/// <summary>
		/// The base does nothing. Subclasses supply the behaviour.
		/// </summary>
		public virtual void SetPatient( Patient p )
		{
		}

		public virtual void ReadAUR()
		{
		}

		public virtual void ShowConsent()
		{
		}
	}
}
