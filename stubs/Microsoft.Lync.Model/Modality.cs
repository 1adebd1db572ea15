// Stand-in for the modalities of the Skype for Business client SDK (Microsoft.Lync.Model), a host
// program that cannot run here. The remote side answers at once, so every operation is done when
// its Begin method returns; each state change raises ModalityStateChanged.
using System;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes { None, InstantMessage, AudioVideo, Invalid }

    public enum ModalityState { Invalid, Disconnected, Connecting, Notified, Joining, ConnectingToCaller, Connected, Suspended, OnHold, Forwarding, Transferring }

    public enum ModalityAction { Connect }

    public enum ModalityDisconnectReason { None }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        public ModalityState OldState { get; private set; }
        public ModalityState NewState { get; private set; }
        public int StatusCode { get { return 0; } }
        internal ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState) { OldState = oldState; NewState = newState; }
    }

    public class Modality
    {
        public Conversation Conversation { get; private set; }
        public ModalityState State { get; private set; }

        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;

        internal Modality(Conversation conversation)
        {
            Conversation = conversation;
            State = ModalityState.Disconnected;
        }

        public bool CanInvoke(ModalityAction action)
        {
            return State == ModalityState.Disconnected;
        }

        /// <summary>
        /// Connecting, then Connected as the remote side answers, and the conversation turns
        /// active.
        /// </summary>
        public IAsyncResult BeginConnect(AsyncCallback callback, object state)
        {
            SetState(ModalityState.Connecting);
            SetState(ModalityState.Connected);
            if (Conversation.State != ConversationState.Active)
            {
                Conversation.SetState(ConversationState.Active);
            }
            return CompletedResult.Complete(callback, state);
        }

        public void Accept()
        {
            SetState(ModalityState.Connected);
        }

        public IAsyncResult BeginHold(AsyncCallback callback, object state)
        {
            SetState(ModalityState.OnHold);
            return CompletedResult.Complete(callback, state);
        }

        public IAsyncResult BeginRetrieve(AsyncCallback callback, object state)
        {
            SetState(ModalityState.Connected);
            return CompletedResult.Complete(callback, state);
        }

        /// <summary>
        /// Disconnected, then the conversation ends and is removed.
        /// </summary>
        public IAsyncResult BeginDisconnect(ModalityDisconnectReason reason, AsyncCallback callback, object state)
        {
            SetState(ModalityState.Disconnected);
            Conversation.End();
            return CompletedResult.Complete(callback, state);
        }

        internal void SetState(ModalityState newState)
        {
            ModalityState oldState = State;
            State = newState;
            Console.WriteLine("S4B stand-in: conversation " + Conversation.Properties[ConversationProperty.Id] + " AV " + newState);
            ModalityStateChanged?.Invoke(this, new ModalityStateChangedEventArgs(oldState, newState));
        }
    }
}
