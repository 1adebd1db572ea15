// Stand-in for the conversation part of the Skype for Business client SDK
// (Microsoft.Lync.Model.Conversation), a host program that cannot run here: the client's
// conversations, kept in memory, raising the events that the SDK raises.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ConversationState { Inactive, Active, Parked, Terminated, Invalid }

    public enum ConversationAction { AddParticipant }

    public enum ConversationProperty
    {
        Id, Subject, Importance, TransferredBy, Replaced, ConferencingUri, RepresentedBy, ConferenceInviterRepresentationInfo,
        FollowUp, ConferenceAcceptingParticipant, AcceptanceState, IsUsbConversation, AutoTerminateOnIdle,
        ConferenceEscalationProgress, ConferenceEscalationResult, ConferencingInvitedModes, Inviter, ConferencingLocked,
        ConferencingFirstInstantMessage, ConferenceAccessInformation, ConferencingAccessType, CallParkOrbit,
        ConferenceDisclaimer, ConferenceDisclaimerAccepted, ConferenceTerminateOnLeave
    }

    public enum ParticipantProperty
    {
        DisplayName, ParkedCall, IsAnonymous, IsAuthenticated, IsCallParkService, IsInLobby, IsLeader, IsRecording,
        ReferredByUri, RepresentedBy, SoftMuteChangeInitiator
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        public Conversation Conversation { get; private set; }
        internal ConversationManagerEventArgs(Conversation conversation) { Conversation = conversation; }
    }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        public Participant Participant { get; private set; }
        internal ParticipantCollectionChangedEventArgs(Participant participant) { Participant = participant; }
    }

    public class ConversationStateChangedEventArgs : EventArgs
    {
        public ConversationState OldState { get; private set; }
        public ConversationState NewState { get; private set; }
        /// <summary>
        /// Always 0 in this stub, whereas the Lync SDK reports the status code that came with the
        /// state change.
        /// </summary>
        public int StatusCode { get { return 0; } }
        internal ConversationStateChangedEventArgs(ConversationState oldState, ConversationState newState) { OldState = oldState; NewState = newState; }
    }

    /// <summary>
    /// The client's conversations. RingIncomingCall is the remote caller's side.
    /// </summary>
    public class ConversationManager
    {
        private readonly ContactManager contactManager;
        private readonly Contact self;
        private readonly List<Conversation> conversations = new List<Conversation>();

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        internal ConversationManager(ContactManager contactManager, Contact self)
        {
            this.contactManager = contactManager;
            this.self = self;
        }

        /// <summary>
        /// A new inactive conversation with only the self participant and its AV modality
        /// disconnected.
        /// </summary>
        public Conversation AddConversation()
        {
            Conversation conversation = new Conversation(this, self, ConversationState.Inactive);
            Add(conversation);
            return conversation;
        }

        /// <summary>
        /// An incoming call from uri: an active conversation with that remote participant, then
        /// its AV modality notified.
        /// </summary>
        public Conversation RingIncomingCall(string uri)
        {
            Conversation conversation = new Conversation(this, self, ConversationState.Active);
            conversation.AddParticipant(contactManager.GetContactByUri(uri));
            Add(conversation);
            conversation.Modalities[ModalityTypes.AudioVideo].SetState(ModalityState.Notified);
            return conversation;
        }

        private void Add(Conversation conversation)
        {
            lock (conversations) { conversations.Add(conversation); }
            Console.WriteLine("S4B stand-in: conversation " + conversation.Properties[ConversationProperty.Id] + " added, " + conversation.State);
            ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(conversation));
        }

        internal void Remove(Conversation conversation)
        {
            lock (conversations) { conversations.Remove(conversation); }
            Console.WriteLine("S4B stand-in: conversation " + conversation.Properties[ConversationProperty.Id] + " removed");
            ConversationRemoved?.Invoke(this, new ConversationManagerEventArgs(conversation));
        }
    }

    public class Conversation
    {
        private static int lastId;
        private readonly ConversationManager manager;
        private readonly List<Participant> participants = new List<Participant>();

        public ConversationState State { get; private set; }
        public IDictionary<ConversationProperty, object> Properties { get; private set; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
        public Participant SelfParticipant { get; private set; }
        public IList<Participant> Participants { get { return participants; } }

        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;
        public event EventHandler<ConversationStateChangedEventArgs> StateChanged;

        internal Conversation(ConversationManager manager, Contact self, ConversationState state)
        {
            this.manager = manager;
            State = state;
            Properties = new Dictionary<ConversationProperty, object>
            {
                { ConversationProperty.Id, System.Threading.Interlocked.Increment(ref lastId).ToString() },
                { ConversationProperty.Subject, null }
            };
            Modalities = new Dictionary<ModalityTypes, Modality> { { ModalityTypes.AudioVideo, new AudioVideo.AVModality(this) } };
            SelfParticipant = new Participant(this, self, true);
            participants.Add(SelfParticipant);
        }

        public bool CanInvoke(ConversationAction action)
        {
            // This stub ignores the action and allows anything until the conversation is
            // terminated, whereas the Lync SDK answers for the given action.
            return State != ConversationState.Terminated;
        }

        public Participant AddParticipant(Contact contact)
        {
            Participant participant = new Participant(this, contact, false);
            participants.Add(participant);
            Console.WriteLine("S4B stand-in: conversation " + Properties[ConversationProperty.Id] + " participant " + contact.Uri + " added");
            ParticipantAdded?.Invoke(this, new ParticipantCollectionChangedEventArgs(participant));
            return participant;
        }

        internal void SetState(ConversationState newState)
        {
            ConversationState oldState = State;
            State = newState;
            Console.WriteLine("S4B stand-in: conversation " + Properties[ConversationProperty.Id] + " " + newState);
            StateChanged?.Invoke(this, new ConversationStateChangedEventArgs(oldState, newState));
        }

        /// <summary>
        /// The call has left this client: the conversation ends and is removed.
        /// </summary>
        internal void End()
        {
            SetState(ConversationState.Terminated);
            manager.Remove(this);
        }
    }

    public class Participant
    {
        private readonly Conversation conversation;

        public bool IsSelf { get; private set; }
        /// <summary>
        /// Always false here, whereas the Lync SDK reports whether the participant is muted.
        /// </summary>
        public bool IsMuted { get { return false; } }
        public Contact Contact { get; private set; }
        public IDictionary<ParticipantProperty, object> Properties { get; private set; }
        /// <summary>
        /// Here every participant shares the conversation's modality objects, whereas in the Lync
        /// SDK each participant has its own modalities.
        /// </summary>
        public IDictionary<ModalityTypes, Modality> Modalities { get { return conversation.Modalities; } }

        internal Participant(Conversation conversation, Contact contact, bool isSelf)
        {
            this.conversation = conversation;
            Contact = contact;
            IsSelf = isSelf;
            Properties = new Dictionary<ParticipantProperty, object> { { ParticipantProperty.DisplayName, contact.Uri } };
        }
    }
}
