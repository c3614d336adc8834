/*
 * Stand-in for the Lync 2013 client SDK's conversation types (Microsoft.Lync.Model.Conversation):
 * a conversation collects participants, and connecting a modality, or starting the video channel,
 * prints the request on standard output, as the real client would open its window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes
    {
        InstantMessage,
        AudioVideo
    }

    public class ConversationManager
    {
        public Conversation AddConversation()
        {
            return new Conversation();
        }
    }

    public class Conversation
    {
        internal List<Contact> m_participants = new List<Contact>();
        private Dictionary<ModalityTypes, Modality> m_modalities = new Dictionary<ModalityTypes, Modality>();

        internal Conversation()
        {
            m_modalities[ModalityTypes.InstantMessage] = new Modality(this, ModalityTypes.InstantMessage);
            m_modalities[ModalityTypes.AudioVideo] = new AVModality(this);
        }

        public IDictionary<ModalityTypes, Modality> Modalities
        {
            get { return m_modalities; }
        }

        public void AddParticipant(Contact contact)
        {
            m_participants.Add(contact);
        }

        internal void print(string strWhat)
        {
            Console.WriteLine("S4B conversation: " + strWhat + " with " + string.Join(", ", m_participants.Select(c => c.Uri)));
        }
    }

    public class Modality
    {
        protected readonly Conversation m_conversation;
        private readonly ModalityTypes m_type;

        internal Modality(Conversation conversation, ModalityTypes type)
        {
            m_conversation = conversation;
            m_type = type;
        }

        /// <summary>
        /// Only prints: the callback is never called and null is returned, where the SDK returns an
        /// IAsyncResult and calls the callback when the connect completes.
        /// </summary>
        public IAsyncResult BeginConnect(AsyncCallback callback, object state)
        {
            m_conversation.print(m_type.ToString());
            return null;
        }
    }

    public class AVModality : Modality
    {
        internal AVModality(Conversation conversation) : base(conversation, ModalityTypes.AudioVideo)
        {
            VideoChannel = new VideoChannel(conversation);
        }

        public VideoChannel VideoChannel { get; private set; }
    }

    public class VideoChannel
    {
        private readonly Conversation m_conversation;

        internal VideoChannel(Conversation conversation)
        {
            m_conversation = conversation;
        }

        /// <summary>
        /// Prints and returns null, as BeginConnect does here, where the SDK starts the video and
        /// returns an IAsyncResult.
        /// </summary>
        public IAsyncResult BeginStart(AsyncCallback callback, object state)
        {
            m_conversation.print("Video");
            return null;
        }
    }
}
