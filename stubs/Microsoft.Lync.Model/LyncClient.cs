// Stand-in for the Skype for Business client and its SDK (Microsoft.Lync.Model), a host program
// that cannot run here. It keeps the client's conversations in memory, signed in as this
// machine's user, and prints one line for each change it makes. A line typed on the console of
// the process that uses it rings an incoming call from that URI.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model
{
    public class LyncClient
    {
        private static LyncClient client;

        public ConversationManager ConversationManager { get; private set; }
        public ContactManager ContactManager { get; private set; }
        public SignInConfiguration SignInConfiguration { get; private set; }
        public Self Self { get; private set; }

        private LyncClient()
        {
            ContactManager = new ContactManager();
            SignInConfiguration = new SignInConfiguration { UserName = "sip:" + Environment.UserName + "@" + Environment.MachineName.ToLowerInvariant() };
            Self = new Self();
            ConversationManager = new ConversationManager(ContactManager, ContactManager.GetContactByUri(SignInConfiguration.UserName));
        }

        /// <summary>
        /// One signed-in client per process. The first call starts reading the console: each
        /// line that is not empty rings an incoming call from that URI.
        /// </summary>
        public static LyncClient GetClient()
        {
            lock (typeof(LyncClient))
            {
                if (client == null)
                {
                    client = new LyncClient();
                    Console.WriteLine("S4B stand-in: signed in as " + client.SignInConfiguration.UserName + "; type a caller's URI to ring an incoming call");
                    Thread reader = new Thread(() =>
                    {
                        string line;
                        while ((line = Console.ReadLine()) != null)
                        {
                            if (line.Trim().Length > 0)
                            {
                                client.ConversationManager.RingIncomingCall(line.Trim());
                            }
                        }
                    });
                    reader.IsBackground = true;
                    reader.Start();
                }
                return client;
            }
        }
    }

    public class SignInConfiguration
    {
        public string UserName { get; set; }
    }

    public class Contact
    {
        public string Uri { get; internal set; }
    }

    public class ContactManager
    {
        private readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// One Contact per URI, so two look-ups of the same URI give the same object.
        /// </summary>
        public Contact GetContactByUri(string uri)
        {
            lock (contacts)
            {
                Contact contact;
                if (!contacts.TryGetValue(uri, out contact))
                {
                    contact = new Contact { Uri = uri };
                    contacts.Add(uri, contact);
                }
                return contact;
            }
        }
    }

    public enum PublishableContactInformationType
    {
        Availability
    }

    /// <summary>
    /// The signed-in user; it keeps what was published last.
    /// </summary>
    public class Self
    {
        private readonly Dictionary<PublishableContactInformationType, object> published = new Dictionary<PublishableContactInformationType, object>();

        public IAsyncResult BeginPublishContactInformation(Dictionary<PublishableContactInformationType, object> information, AsyncCallback callback, object state)
        {
            foreach (KeyValuePair<PublishableContactInformationType, object> item in information)
            {
                published[item.Key] = item.Value;
                Console.WriteLine("S4B stand-in: published " + item.Key + " " + item.Value);
            }
            return CompletedResult.Complete(callback, state);
        }

        public void EndPublishContactInformation(IAsyncResult result)
        {
        }
    }

    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message) { }
    }

    /// <summary>
    /// Every operation of the stand-in is done when its Begin method returns.
    /// </summary>
    internal class CompletedResult : IAsyncResult
    {
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        internal static IAsyncResult Complete(AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult { AsyncState = state };
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }
    }
}
