// Stand-in for the AV modality of the Skype for Business client SDK (Microsoft.Lync.Model), a
// host program that cannot run here.
using System;

namespace Microsoft.Lync.Model.Conversation.AudioVideo
{
    public class AVModality : Modality
    {
        internal AVModality(Conversation conversation) : base(conversation) { }

        /// <summary>
        /// The call leaves this client for the contact: Transferring, then Disconnected, and the
        /// conversation ends and is removed.
        /// </summary>
        public IAsyncResult BeginTransfer(Contact contact, AsyncCallback callback, object state)
        {
            Console.WriteLine("S4B stand-in: conversation " + Conversation.Properties[ConversationProperty.Id] + " transferred to " + contact.Uri);
            SetState(ModalityState.Transferring);
            return BeginDisconnect(ModalityDisconnectReason.None, callback, state);
        }

        public void EndConnect(IAsyncResult result) { }
        public void EndHold(IAsyncResult result) { }
        public void EndRetrieve(IAsyncResult result) { }
        public void EndDisconnect(IAsyncResult result) { }
        public void EndForward(IAsyncResult result) { }
        public void EndTransfer(IAsyncResult result) { }
    }
}
