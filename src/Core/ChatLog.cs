using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;

namespace Core
{
    /// <summary>
    /// An alliance chat history as the server sends it (clanChatLog), oldest message first.
    /// </summary>
    [Serializable]
    public class ChatLog
    {
        public List<Item> items;

        public class Item
        {
            public string Who;      // display name of the sender
            public string Message;  // plain text or a ChatCanvas.ChatMessageEx in JSON
            public long When;       // server time in milliseconds

            public Item()
            {
            }

            /// <summary>
            /// A message pushed live: it was sent now.
            /// </summary>
            public Item(TeamChatMessage message)
            {
                Who = message.Who;
                Message = message.Message;
                When = App.getTime().Now();
            }

            public Item(Item item)
            {
                Who = item.Who;
                Message = item.Message;
                When = item.When;
            }
        }
    }
}
