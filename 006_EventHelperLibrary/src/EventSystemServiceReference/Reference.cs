/*
 * Defines the messages exchanged with the event service: Event, EventSource and EventType. It also
 * defines the IEventSystemService contract and the EventSystemServiceClient proxy that EventSystem
 * uses to call it. Each message class keeps its values in private fields behind properties, and
 * each property setter raises PropertyChanged only when the new value differs from the stored one.
 * An ExtensionData bag carries members the contract does not declare, so they survive a read and
 * re-send. The client implements the contract by passing every call straight to ClientBase's
 * Channel, so every operation has a blocking form and a Task form that share one action name.
 */
namespace EventHelperLibrary.EventSystemServiceReference {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="Event", Namespace="http://schemas.datacontract.org/2004/07/")]
    [global::System.SerializableAttribute()]
    public class Event : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// NonSerialized keeps this bag out of binary serialization under SerializableAttribute.
        /// The data contract serializer fills it through the ExtensionData property with any
        /// members of the incoming message that this class does not declare, so they are written
        /// back when the object is sent again.
        /// </summary>
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        /// <summary>
        /// OptionalField lets a binary-serialized stream that lacks this field still deserialize;
        /// the field then keeps its default (null for strings, 0 for ints, DateTime.MinValue for
        /// dates). The same holds for every OptionalField below.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EventDataField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime EventDateTimeField;

        /// <summary>
        /// EventSystem never sets EventId, so events it builds go out with 0 here.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EventIdField;

        /// <summary>
        /// EventSystem sets only EventSourceId and leaves this object null, so the id alone links a
        /// recorded event to its source.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private EventHelperLibrary.EventSystemServiceReference.EventSource EventSourceField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EventSourceIdField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EventSourceVersionField;

        /// <summary>
        /// Left null by EventSystem as well; only EventTypeId is filled in.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private EventHelperLibrary.EventSystemServiceReference.EventType EventTypeField;

        /// <summary>
        /// EventSystem fills this by finding the EventType whose Name equals the enum value's
        /// ToString() in the list from GetEventTypesBySourceId. If no name matches, First throws
        /// before any Event is queued or sent.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EventTypeIdField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EventValueField;

        /// <summary>
        /// EventSystem.ValidateEvent rejects an originId of 0, so events built there always carry a
        /// non-zero value here.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int OriginIdField;

        /// <summary>
        /// Unlike the data properties, this setter stores the value without comparing it and raises
        /// no PropertyChanged.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string EventData {
            get {
                return this.EventDataField;
            }
            set {
                // ReferenceEquals compares string instances, not text. Assigning a different
                // string instance with the same characters counts as a change and raises the
                // event, while assigning the same instance, or null over null, raises nothing.
                if ((object.ReferenceEquals(this.EventDataField, value) != true)) {
                    this.EventDataField = value;
                    // The field is updated before the event is raised, so a handler reading
                    // EventData sees the new value.
                    this.RaisePropertyChanged("EventData");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime EventDateTime {
            get {
                return this.EventDateTimeField;
            }
            set {
                // DateTime.Equals compares ticks only. Assigning the same instant with a different
                // Kind (Utc versus Local) is not a change, the Kind is not updated, and no event
                // is raised. EventSystem assigns DateTime.UtcNow here.
                if ((this.EventDateTimeField.Equals(value) != true)) {
                    this.EventDateTimeField = value;
                    this.RaisePropertyChanged("EventDateTime");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int EventId {
            get {
                return this.EventIdField;
            }
            set {
                // int.Equals compares by value, so writing 7 over 7 raises nothing, while writing
                // 8 over 7 stores 8 and raises "EventId".
                if ((this.EventIdField.Equals(value) != true)) {
                    this.EventIdField = value;
                    this.RaisePropertyChanged("EventId");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EventHelperLibrary.EventSystemServiceReference.EventSource EventSource {
            get {
                return this.EventSourceField;
            }
            set {
                // For this object reference a change means a different instance. A second
                // EventSource with identical data still counts as a change and raises the event.
                if ((object.ReferenceEquals(this.EventSourceField, value) != true)) {
                    this.EventSourceField = value;
                    this.RaisePropertyChanged("EventSource");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int EventSourceId {
            get {
                return this.EventSourceIdField;
            }
            set {
                // EventSystem copies its own EventSourceId here, the value RegisterEventSource
                // returned when the EventSystem was constructed.
                if ((this.EventSourceIdField.Equals(value) != true)) {
                    this.EventSourceIdField = value;
                    this.RaisePropertyChanged("EventSourceId");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string EventSourceVersion {
            get {
                return this.EventSourceVersionField;
            }
            set {
                // EventSystem's ValidateEvent throws for a null or empty version, so events it
                // builds always carry non-empty text here.
                if ((object.ReferenceEquals(this.EventSourceVersionField, value) != true)) {
                    this.EventSourceVersionField = value;
                    this.RaisePropertyChanged("EventSourceVersion");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EventHelperLibrary.EventSystemServiceReference.EventType EventType {
            get {
                return this.EventTypeField;
            }
            set {
                // Same instance comparison as EventSource: replacing this with an equal but
                // separate EventType raises the event.
                if ((object.ReferenceEquals(this.EventTypeField, value) != true)) {
                    this.EventTypeField = value;
                    this.RaisePropertyChanged("EventType");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int EventTypeId {
            get {
                return this.EventTypeIdField;
            }
            set {
                // A value-equal id raises nothing. Only the id matters to EventSystem, which never
                // fills the EventType object.
                if ((this.EventTypeIdField.Equals(value) != true)) {
                    this.EventTypeIdField = value;
                    this.RaisePropertyChanged("EventTypeId");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string EventValue {
            get {
                return this.EventValueField;
            }
            set {
                // RecordEvent and RecordImmediateEvent default this and EventData to null, so both
                // are often absent from an event.
                if ((object.ReferenceEquals(this.EventValueField, value) != true)) {
                    this.EventValueField = value;
                    this.RaisePropertyChanged("EventValue");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int OriginId {
            get {
                return this.OriginIdField;
            }
            set {
                // Writing the same OriginId again is ignored; any other value is stored and
                // announced.
                if ((this.OriginIdField.Equals(value) != true)) {
                    this.OriginIdField = value;
                    this.RaisePropertyChanged("OriginId");
                }
            }
        }
        
        /// <summary>
        /// Raised by the data setters after a real change. EventSystem attaches no handler, so
        /// raising it with no subscribers does nothing.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            // Copying the delegate to a local first means that a handler removed on another thread
            // between the null check and the call cannot turn the call into a null dereference.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="EventSource", Namespace="http://schemas.datacontract.org/2004/07/")]
    [global::System.SerializableAttribute()]
    public class EventSource : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        /// <summary>
        /// OptionalField again: a stream without a description leaves this null.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;

        /// <summary>
        /// The id the service hands back from RegisterEventSource, and the value
        /// Event.EventSourceId and EventType.EventSourceId refer to.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EventSourceIdField;

        /// <summary>
        /// Holds Event objects, each of which has its own EventSource property, so an object graph
        /// built from these messages can point back to this same source.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private EventHelperLibrary.EventSystemServiceReference.Event[] EventsField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;

        /// <summary>
        /// Setter stores the extension bag directly and raises no change notification.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                // Instance comparison on strings: new text of equal content in a different
                // instance still raises "Description".
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int EventSourceId {
            get {
                return this.EventSourceIdField;
            }
            set {
                // Value comparison, so reassigning the same id is silent.
                if ((this.EventSourceIdField.Equals(value) != true)) {
                    this.EventSourceIdField = value;
                    this.RaisePropertyChanged("EventSourceId");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EventHelperLibrary.EventSystemServiceReference.Event[] Events {
            get {
                return this.EventsField;
            }
            set {
                // Replacing the array with another array of the same elements counts as a change,
                // while editing elements inside the current array changes nothing here and raises
                // no event.
                if ((object.ReferenceEquals(this.EventsField, value) != true)) {
                    this.EventsField = value;
                    this.RaisePropertyChanged("Events");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                // A separate string instance with the same text still raises "Name".
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            // Same local-copy pattern as Event, so a concurrent unsubscribe cannot cause a null
            // call.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="EventType", Namespace="http://schemas.datacontract.org/2004/07/")]
    [global::System.SerializableAttribute()]
    public class EventType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        /// <summary>
        /// Ties the type to the source it was registered under through RegisterEventTypes or
        /// RegisterEventType.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EventSourceIdField;

        /// <summary>
        /// This is the id EventSystem copies into Event.EventTypeId after matching the type by
        /// name.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EventTypeIdField;

        /// <summary>
        /// Array of events of this type, each holding an EventType reference, so nested graphs can
        /// refer back here.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private EventHelperLibrary.EventSystemServiceReference.Event[] EventsField;

        /// <summary>
        /// EventSystem compares this with the enum value's name using ==, an ordinal,
        /// case-sensitive string comparison. A stored "Login" therefore does not match an enum
        /// member named "LOGIN".
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int EventSourceId {
            get {
                return this.EventSourceIdField;
            }
            set {
                if ((this.EventSourceIdField.Equals(value) != true)) {
                    this.EventSourceIdField = value;
                    this.RaisePropertyChanged("EventSourceId");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int EventTypeId {
            get {
                return this.EventTypeIdField;
            }
            set {
                if ((this.EventTypeIdField.Equals(value) != true)) {
                    this.EventTypeIdField = value;
                    this.RaisePropertyChanged("EventTypeId");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EventHelperLibrary.EventSystemServiceReference.Event[] Events {
            get {
                return this.EventsField;
            }
            set {
                // Like EventSource.Events, only swapping in a different array raises "Events";
                // changes inside the array pass unnoticed.
                if ((object.ReferenceEquals(this.EventsField, value) != true)) {
                    this.EventsField = value;
                    this.RaisePropertyChanged("Events");
                }
            }
        }

        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                // Instance comparison, so a new string object with the same name still raises
                // "Name".
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            // Local copy of the delegate guards against the handler list being cleared between the
            // check and the call.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="EventSystemServiceReference.IEventSystemService")]
    public interface IEventSystemService {
        
        /// <summary>
        /// AddEvent and AddEventAsync declare the same Action and ReplyAction, so they are one
        /// service operation. The Task form only changes how the caller waits for the reply.
        /// RecordImmediateEvent uses the blocking form.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/AddEvent", ReplyAction="http://tempuri.org/IEventSystemService/AddEventResponse")]
        int AddEvent(EventHelperLibrary.EventSystemServiceReference.Event newEvent);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/AddEvent", ReplyAction="http://tempuri.org/IEventSystemService/AddEventResponse")]
        System.Threading.Tasks.Task<int> AddEventAsync(EventHelperLibrary.EventSystemServiceReference.Event newEvent);
        
        /// <summary>
        /// EventSystem sends its whole queue here as one array: blocking from FlushEvents and
        /// RecordImmediateEvent, or through the Task form once the queue count reaches BatchSize.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/AddEventBatch", ReplyAction="http://tempuri.org/IEventSystemService/AddEventBatchResponse")]
        int AddEventBatch(EventHelperLibrary.EventSystemServiceReference.Event[] events);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/AddEventBatch", ReplyAction="http://tempuri.org/IEventSystemService/AddEventBatchResponse")]
        System.Threading.Tasks.Task<int> AddEventBatchAsync(EventHelperLibrary.EventSystemServiceReference.Event[] events);
        
        /// <summary>
        /// Lookup by the source id alone; its Task twin below shares the same action.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/GetEventsBySourceId", ReplyAction="http://tempuri.org/IEventSystemService/GetEventsBySourceIdResponse")]
        EventHelperLibrary.EventSystemServiceReference.Event[] GetEventsBySourceId(int eventSourceId);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/GetEventsBySourceId", ReplyAction="http://tempuri.org/IEventSystemService/GetEventsBySourceIdResponse")]
        System.Threading.Tasks.Task<EventHelperLibrary.EventSystemServiceReference.Event[]> GetEventsBySourceIdAsync(int eventSourceId);
        
        /// <summary>
        /// The range arguments are sent as given to the service, which applies them. Nothing on
        /// this side checks that beginDate precedes endDate.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/GetEventsBySourceIdAndDateRange", ReplyAction="http://tempuri.org/IEventSystemService/GetEventsBySourceIdAndDateRangeResponse")]
        EventHelperLibrary.EventSystemServiceReference.Event[] GetEventsBySourceIdAndDateRange(int eventSourceId, System.DateTime beginDate, System.DateTime endDate);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/GetEventsBySourceIdAndDateRange", ReplyAction="http://tempuri.org/IEventSystemService/GetEventsBySourceIdAndDateRangeResponse")]
        System.Threading.Tasks.Task<EventHelperLibrary.EventSystemServiceReference.Event[]> GetEventsBySourceIdAndDateRangeAsync(int eventSourceId, System.DateTime beginDate, System.DateTime endDate);
        
        /// <summary>
        /// Takes no arguments and returns an array of EventSource messages.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/GetEventSources", ReplyAction="http://tempuri.org/IEventSystemService/GetEventSourcesResponse")]
        EventHelperLibrary.EventSystemServiceReference.EventSource[] GetEventSources();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/GetEventSources", ReplyAction="http://tempuri.org/IEventSystemService/GetEventSourcesResponse")]
        System.Threading.Tasks.Task<EventHelperLibrary.EventSystemServiceReference.EventSource[]> GetEventSourcesAsync();
        
        /// <summary>
        /// EventSystem's constructor calls this after RegisterEventTypes, so the list it caches
        /// includes the names it just registered.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/GetEventTypesBySourceId", ReplyAction="http://tempuri.org/IEventSystemService/GetEventTypesBySourceIdResponse")]
        EventHelperLibrary.EventSystemServiceReference.EventType[] GetEventTypesBySourceId(int eventSourceId);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/GetEventTypesBySourceId", ReplyAction="http://tempuri.org/IEventSystemService/GetEventTypesBySourceIdResponse")]
        System.Threading.Tasks.Task<EventHelperLibrary.EventSystemServiceReference.EventType[]> GetEventTypesBySourceIdAsync(int eventSourceId);
        
        /// <summary>
        /// The returned int is what EventSystem stores as EventSourceId and stamps on every event
        /// it builds.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/RegisterEventSource", ReplyAction="http://tempuri.org/IEventSystemService/RegisterEventSourceResponse")]
        int RegisterEventSource(string eventSourceName, string eventSourceDescription);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/RegisterEventSource", ReplyAction="http://tempuri.org/IEventSystemService/RegisterEventSourceResponse")]
        System.Threading.Tasks.Task<int> RegisterEventSourceAsync(string eventSourceName, string eventSourceDescription);
        
        /// <summary>
        /// Registers one name and returns an int. The plural form below returns nothing, so after a
        /// batch registration the type ids are only available through GetEventTypesBySourceId.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/RegisterEventType", ReplyAction="http://tempuri.org/IEventSystemService/RegisterEventTypeResponse")]
        int RegisterEventType(int eventSourceId, string eventTypeName);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/RegisterEventType", ReplyAction="http://tempuri.org/IEventSystemService/RegisterEventTypeResponse")]
        System.Threading.Tasks.Task<int> RegisterEventTypeAsync(int eventSourceId, string eventTypeName);
        
        /// <summary>
        /// Void operation. It still declares a ReplyAction, so the blocking call waits for the
        /// service's reply before returning.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/RegisterEventTypes", ReplyAction="http://tempuri.org/IEventSystemService/RegisterEventTypesResponse")]
        void RegisterEventTypes(int eventSourceId, string[] eventTypeNames);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/RegisterEventTypes", ReplyAction="http://tempuri.org/IEventSystemService/RegisterEventTypesResponse")]
        System.Threading.Tasks.Task RegisterEventTypesAsync(int eventSourceId, string[] eventTypeNames);
        
        /// <summary>
        /// Takes no arguments and returns a bool from the service.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/PingServiceTest", ReplyAction="http://tempuri.org/IEventSystemService/PingServiceTestResponse")]
        bool PingServiceTest();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventSystemService/PingServiceTest", ReplyAction="http://tempuri.org/IEventSystemService/PingServiceTestResponse")]
        System.Threading.Tasks.Task<bool> PingServiceTestAsync();
    }
    
    /// <remarks/>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class EventSystemServiceClient : System.ServiceModel.ClientBase<EventHelperLibrary.EventSystemServiceReference.IEventSystemService>, EventHelperLibrary.EventSystemServiceReference.IEventSystemService {
        
        /// <remarks/>
        public EventSystemServiceClient() {
        }
        
        /// <remarks/>
        public EventSystemServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public EventSystemServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public EventSystemServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public EventSystemServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public int AddEvent(EventHelperLibrary.EventSystemServiceReference.Event newEvent) {
            // Channel comes from ClientBase and is built from the binding and address passed to
            // the constructor. Service faults and communication errors surface as exceptions
            // thrown from this call.
            return base.Channel.AddEvent(newEvent);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<int> AddEventAsync(EventHelperLibrary.EventSystemServiceReference.Event newEvent) {
            return base.Channel.AddEventAsync(newEvent);
        }
        
        /// <remarks/>
        public int AddEventBatch(EventHelperLibrary.EventSystemServiceReference.Event[] events) {
            return base.Channel.AddEventBatch(events);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<int> AddEventBatchAsync(EventHelperLibrary.EventSystemServiceReference.Event[] events) {
            // The Task is returned without awaiting. Completion and any failure of the send are
            // visible only through that Task, and EventSystem does not keep it.
            return base.Channel.AddEventBatchAsync(events);
        }
        
        /// <remarks/>
        public EventHelperLibrary.EventSystemServiceReference.Event[] GetEventsBySourceId(int eventSourceId) {
            return base.Channel.GetEventsBySourceId(eventSourceId);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<EventHelperLibrary.EventSystemServiceReference.Event[]> GetEventsBySourceIdAsync(int eventSourceId) {
            return base.Channel.GetEventsBySourceIdAsync(eventSourceId);
        }
        
        /// <remarks/>
        public EventHelperLibrary.EventSystemServiceReference.Event[] GetEventsBySourceIdAndDateRange(int eventSourceId, System.DateTime beginDate, System.DateTime endDate) {
            return base.Channel.GetEventsBySourceIdAndDateRange(eventSourceId, beginDate, endDate);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<EventHelperLibrary.EventSystemServiceReference.Event[]> GetEventsBySourceIdAndDateRangeAsync(int eventSourceId, System.DateTime beginDate, System.DateTime endDate) {
            return base.Channel.GetEventsBySourceIdAndDateRangeAsync(eventSourceId, beginDate, endDate);
        }
        
        /// <remarks/>
        public EventHelperLibrary.EventSystemServiceReference.EventSource[] GetEventSources() {
            return base.Channel.GetEventSources();
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<EventHelperLibrary.EventSystemServiceReference.EventSource[]> GetEventSourcesAsync() {
            return base.Channel.GetEventSourcesAsync();
        }
        
        /// <remarks/>
        public EventHelperLibrary.EventSystemServiceReference.EventType[] GetEventTypesBySourceId(int eventSourceId) {
            return base.Channel.GetEventTypesBySourceId(eventSourceId);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<EventHelperLibrary.EventSystemServiceReference.EventType[]> GetEventTypesBySourceIdAsync(int eventSourceId) {
            return base.Channel.GetEventTypesBySourceIdAsync(eventSourceId);
        }
        
        /// <remarks/>
        public int RegisterEventSource(string eventSourceName, string eventSourceDescription) {
            // Blocks until the service returns the new source's id.
            return base.Channel.RegisterEventSource(eventSourceName, eventSourceDescription);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<int> RegisterEventSourceAsync(string eventSourceName, string eventSourceDescription) {
            return base.Channel.RegisterEventSourceAsync(eventSourceName, eventSourceDescription);
        }
        
        /// <remarks/>
        public int RegisterEventType(int eventSourceId, string eventTypeName) {
            return base.Channel.RegisterEventType(eventSourceId, eventTypeName);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<int> RegisterEventTypeAsync(int eventSourceId, string eventTypeName) {
            return base.Channel.RegisterEventTypeAsync(eventSourceId, eventTypeName);
        }
        
        /// <remarks/>
        public void RegisterEventTypes(int eventSourceId, string[] eventTypeNames) {
            // No return value; completing without an exception is the only sign the types were
            // registered.
            base.Channel.RegisterEventTypes(eventSourceId, eventTypeNames);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task RegisterEventTypesAsync(int eventSourceId, string[] eventTypeNames) {
            return base.Channel.RegisterEventTypesAsync(eventSourceId, eventTypeNames);
        }
        
        /// <remarks/>
        public bool PingServiceTest() {
            return base.Channel.PingServiceTest();
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<bool> PingServiceTestAsync() {
            // Like every Task method here, it forwards to Channel and returns its Task unchanged.
            return base.Channel.PingServiceTestAsync();
        }
    }
}
