using System;
using System.Collections.Generic;
using System.Linq;
using EventHelperLibrary.EventSystemServiceReference;
using EventHelperLibrary.Helpers;

namespace EventHelperLibrary
{
    /// <summary>
    /// Holds one registered event source and a local queue of its events. Queue&lt;T&gt; is not
    /// synchronized, so calls on one instance must not run at the same time.
    /// </summary>
    public class EventSystem
    {
        public int EventSourceId { get; }

        private readonly Queue<Event> _eventQueue = new Queue<Event>();
        
        public EventSystem(string eventSourceName, string eventSourceDescription, string[] eventTypeNames)
        {
            using (var client = new EventSystemServiceClient(ServiceBindingHelper.GetBasicHttpBinding(), ServiceBindingHelper.EventSystemServiceEndPointAddress))
            {
                // This must come first: the source id it returns is needed by the two calls after
                // it.
                EventSourceId = client.RegisterEventSource(eventSourceName, eventSourceDescription);
                client.RegisterEventTypes(EventSourceId, eventTypeNames);
                // Read back after registering so the list includes the types just added.
                // RecordEvent looks up names in this list.
                EventTypes = new List<EventType>(client.GetEventTypesBySourceId(EventSourceId));

                // With 10, the tenth queued event triggers a send.
                BatchSize = 10;
            }
        }

        // Destructor/Finalizer.
        ~EventSystem()
        {
            // Any events still queued are sent here, with a blocking service call on the finalizer
            // thread.
            try
            {
                FlushEvents();
            }
            catch (Exception)
            {
                // An exception must not leave the finalizer thread.
            }
        }
        
        public List<EventType> EventTypes { get; }

        public int EventsInQueue => _eventQueue.Count;

        public int BatchSize { get; set; }

        public void FlushEvents()
        {
            // An empty queue still opens a client and sends an empty array.
            SendBatchEvents(_eventQueue, sendAsync: false);
        }

        public void RecordEvent(Enum eventTypeName, int originId, string originSourceVersion, string data = null, string value = null)
        {
            ValidateEvent(originId, originSourceVersion);
            
            // First throws InvalidOperationException when no registered type's Name equals the
            // enum member's name, so enum names must match the names given to the constructor.
            Event @event = new Event
            {
                EventSourceId = EventSourceId,
                EventTypeId = EventTypes.First(et => et.Name == eventTypeName.ToString()).EventTypeId,
                EventDateTime = DateTime.UtcNow,
                EventValue = value,
                EventData = data,
                OriginId = originId,
                EventSourceVersion = originSourceVersion
            };

            // Queue the events up as they come in.
            _eventQueue.Enqueue(@event);

            // If our queue hits our batch size, send this request into a new task and continue with our application.
            if (_eventQueue.Count >= BatchSize)
            {
                // Send the queued events.
                SendBatchEvents(_eventQueue, sendAsync: true);
            }
        }

        public void RecordImmediateEvent(Enum eventTypeName, int originId, string originSourceVersion, string data = null, string value = null)
        {
            ValidateEvent(originId, originSourceVersion);
            
            // Make sure that any waiting events are sent to the service first.
            FlushEvents();

            // Use a using to ensure that the client closes after each submission.
            using (var client = new EventSystemServiceClient(ServiceBindingHelper.GetBasicHttpBinding(), ServiceBindingHelper.EventSystemServiceEndPointAddress))
            {
                // We can assume that the eventSourceId will be the value held in EventSourceId.
                Event @event = new Event
                {
                    EventSourceId = EventSourceId,
                    EventTypeId = EventTypes.First(et => et.Name == eventTypeName.ToString()).EventTypeId,
                    EventDateTime = DateTime.UtcNow,
                    EventValue = value,
                    EventData = data,
                    OriginId = originId,
                    EventSourceVersion = originSourceVersion
                };

                // Save immediately since we need the event to happen right away.
                client.AddEvent(@event);
            }
        }

        private void SendBatchEvents(Queue<Event> events, bool sendAsync)
        {
            // Call the service and submit the events.
            using (var client = new EventSystemServiceClient(ServiceBindingHelper.GetBasicHttpBinding(), ServiceBindingHelper.EventSystemServiceEndPointAddress))
            {
                if (sendAsync)
                {
                    // ToArray copies the queue before the Clear below, so clearing does not change
                    // the array being sent.
                    client.AddEventBatchAsync(events.ToArray());
                }
                else
                {
                    client.AddEventBatch(events.ToArray());
                }
                
                // Clear the queue.
                _eventQueue.Clear();
            }
        }
        
        /// <summary>
        /// Only zero is rejected, so negative ids pass. Whitespace-only versions also pass. Both
        /// callers run this before anything is queued or flushed.
        /// </summary>
        private void ValidateEvent(int originId, string originSourceVersion)
        {
            // Must have an originId.
            if (originId == 0)
            {
                throw new ArgumentException("You must provide a valid OriginId to record an event.");
            }

            // Must provide the version.
            if (string.IsNullOrEmpty(originSourceVersion))
            {
                throw new ArgumentException("You must specify the Version of the Event Source to record an event.");
            }    
        }
    }
}
