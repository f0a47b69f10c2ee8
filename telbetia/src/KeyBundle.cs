/*
 * Starts a list of packets with the given packet and takes that packet's payload as the key.
 */
using System.Collections.Generic;

namespace telbetia
{
    internal sealed class KeyBundle
    {
        public byte[] Key;
        public List<Packet> Entries;
        public KeyBundle(Packet packet)
        {
            this.Key = packet.Payload;
            this.Entries = new List<Packet>();
            this.Entries.Add(packet);
        }
    }
}
