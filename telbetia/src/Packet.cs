/*
 * Carries one payload with a kind, a sequence number starting at 1 and a 120-second timeout, all
 * in public fields that callers can change.
 */
namespace telbetia
{
	internal class Packet
	{
		public byte[] Payload;

		public PacketKind Kind;

		public ushort Sequence;

		public uint TimeoutSeconds;

		public Packet(byte[] payload)
		{
			this.Payload = payload;
			this.Sequence = 1;
			this.TimeoutSeconds = 120;
		}
	}
}
