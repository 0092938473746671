// Stand-in for Unity's ML-Agents package, which no registry serves: side channels. A message is one
// string; queued ones go out with the Academy's next exchange.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.MLAgents.SideChannels
{
    public abstract class SideChannel
    {
        internal readonly List<string> messageQueue = new List<string>();

        public Guid ChannelId { get; protected set; }

        protected abstract void OnMessageReceived(IncomingMessage msg);

        protected void QueueMessageToSend(OutgoingMessage msg)
        {
            messageQueue.Add(msg.text);
        }

        internal void Receive(string message)
        {
            OnMessageReceived(new IncomingMessage(message));
        }
    }

    public static class SideChannelManager
    {
        private static readonly Dictionary<Guid, SideChannel> channels = new Dictionary<Guid, SideChannel>();

        public static void RegisterSideChannel(SideChannel sideChannel)
        {
            if (channels.ContainsKey(sideChannel.ChannelId))
                throw new ArgumentException($"A side channel with id {sideChannel.ChannelId} is already registered.");
            channels.Add(sideChannel.ChannelId, sideChannel);
        }

        internal static void UnregisterAll()
        {
            channels.Clear();
        }

        internal static List<ChannelMessage> TakeQueuedMessages()
        {
            var messages = channels.Values.SelectMany(channel =>
                channel.messageQueue.Select(text => new ChannelMessage {ChannelId = channel.ChannelId, Message = text})).ToList();
            foreach (var channel in channels.Values) channel.messageQueue.Clear();
            return messages;
        }

        /// <summary>
        /// Hands the message to its channel; a channel that throws is logged and skipped.
        /// </summary>
        internal static void Deliver(ChannelMessage message)
        {
            try
            {
                channels[message.ChannelId].Receive(message.Message);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        internal class ChannelMessage
        {
            public Guid ChannelId;
            public string Message;
        }
    }

    public class IncomingMessage
    {
        private readonly string message;

        public IncomingMessage(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// Returns the whole message on every call, where ML-Agents reads the next string from the
        /// buffer.
        /// </summary>
        public string ReadString() => message;
    }

    public class OutgoingMessage : IDisposable
    {
        internal string text = "";

        public void WriteString(string str)
        {
            // Appends raw text, so successive strings run together; ML-Agents writes each with a
            // length prefix.
            text += str;
        }

        public void Dispose()
        {
        }
    }
}
