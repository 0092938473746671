/*
 * Side channel, identified by a GUID taken from Constants, that sends string messages to the
 * outside process.
 */
using System;
using DefaultNamespace;
using Unity.MLAgents.SideChannels;
using UnityEngine;

namespace Common.SideChannels
{
    /// <summary>
    /// Define sidechannel to share info with interceptor.
    /// </summary>
    public class EnvSideChannel : SideChannel
    {
        public EnvSideChannel()
        {
            ChannelId = new Guid(Constants.ENV_SIDE_CHANNEL_ID);
        }

        /// <summary>
        /// Incoming messages on this channel are ignored.
        /// </summary>
        protected override void OnMessageReceived(IncomingMessage msg)
        {
        }

        public void SendEnv(string message)
        {
            using (var msgOut = new OutgoingMessage())
            {
                msgOut.WriteString(message);
                QueueMessageToSend(msgOut);
            }
        }
    }
}
