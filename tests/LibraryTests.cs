using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using telbetia;
using Xunit;

namespace CompanionLink.Tests
{
	/// <summary>The codecs and ciphers the link rests on.</summary>
	public class LibraryTests
	{
		[Fact]
		public void OpackRoundTripsALargeDictAndReadsPointers()
		{
			var message = new Dictionary<string, object>();
			for (int i = 0; i < 12; i++)
				message["key" + i] = i * 1000;
			message["text"] = new string('x', 40);
			message["data"] = new byte[] { 1, 2, 3 };
			message["flag"] = true;
			message["_c"] = new Dictionary<string, object> { { "_hidC", 7 } };

			var decoded = (Dictionary<string, object>)OpackSerializer.Decode(OpackSerializer.Encode(message));
			Assert.Equal(16, decoded.Count);
			Assert.Equal(11000, decoded["key11"]);
			Assert.Equal(message["text"], decoded["text"]);
			Assert.Equal(message["data"], decoded["data"]);
			Assert.Equal(true, decoded["flag"]);
			Assert.Equal(7, ((Dictionary<string, object>)decoded["_c"])["_hidC"]);

			// {"a": "hello", "b": pointer 1}: "a" is object 0, "hello" object 1.
			byte[] pointed = { 0xE2, 0x41, (byte)'a', 0x45, (byte)'h', (byte)'e', (byte)'l', (byte)'l', (byte)'o', 0x41, (byte)'b', 0xA1 };
			Assert.Equal("hello", ((Dictionary<string, object>)OpackSerializer.Decode(pointed))["b"]);
			Assert.Throws<OpackException>(() => OpackSerializer.Decode(new byte[] { 0x46, (byte)'s' }));
		}

		[Fact]
		public void KeyedArchiveWrittenByBinaryPlistReadsBack()
		{
			byte[] uuid = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
			var archive = new KeyedArchive();
			var document = new PlistDictionary();
			document["contextBeforeInput"] = archive.Add(new PlistValue<string>("Grüße, a longer text"));
			var top = new PlistDictionary();
			top["sessionUUID"] = archive.Add(new PlistData(uuid, 0, uuid.Length));
			top["documentState"] = archive.Add(document, "RTIDocumentState");
			top["count"] = new PlistValue<int>(70000);

			PropertyList read = BinaryPlist.ReadPlist(archive.Write("NSKeyedArchiver", top));
			Assert.Equal("NSKeyedArchiver", ((PlistValue<string>)read["$archiver"]).GetValue());
			Assert.Equal(100000, ((PlistValue<int>)read["$version"]).GetValue());
			Assert.Equal(uuid, ((PlistData)KeyedArchive.Follow(read, "sessionUUID")).GetBytes());
			Assert.Equal("Grüße, a longer text", ((PlistValue<string>)KeyedArchive.Follow(read, "documentState", "contextBeforeInput")).GetValue());
			Assert.Equal(70000, ((PlistValue<int>)KeyedArchive.Follow(read, "count")).GetValue());
			var classes = (PlistArray)KeyedArchive.Follow(read, "documentState", "$class", "$classes");
			Assert.Equal(new[] { "RTIDocumentState", "NSObject" }, classes.Select(node => ((PlistValue<string>)node).GetValue()));
			Assert.IsType<PlistUid>(((PlistDictionary)KeyedArchive.Follow(read, "documentState"))["$class"]);
			Assert.Null(KeyedArchive.Follow(read, "documentState", "markedText"));
		}

		[Fact]
		public void FrameCodecJoinsSplitFramesAndSeparatesJoinedOnes()
		{
			byte[] first = FrameCodec.Encode(FrameCodec.FrameType.PV_Start, new byte[] { 1, 2, 3 });
			byte[] second = FrameCodec.Encode(FrameCodec.FrameType.E_OPACK, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
			byte[] both = first.Concat(second).ToArray();
			var frames = new List<byte[]>();
			var codec = new FrameCodec();
			codec.SetFrameHandler(frames.Add);

			codec.Feed(both, both.Length);
			for (int i = 0; i < both.Length; i++)
				codec.Feed(new[] { both[i] }, 1);

			Assert.Equal(new[] { first, second, first, second }, frames);
			Assert.Equal(300, FrameCodec.GetPayload(frames[3]).Length);
		}

		[Fact]
		public void AeadCipherMatchesRfc8439AndRefusesAChangedTag()
		{
			byte[] key = Enumerable.Range(0x80, 32).Select(i => (byte)i).ToArray();
			byte[] nonce = Convert.FromHexString("070000004041424344454647");
			byte[] aad = Convert.FromHexString("50515253C0C1C2C3C4C5C6C7");
			byte[] plaintext = Encoding.ASCII.GetBytes("Ladies and Gentlemen of the class of '99: If I could offer you only one tip for the future, sunscreen would be it.");
			byte[] expected = Convert.FromHexString(
				"D31A8D34648E60DB7B86AFBC53EF7EC2A4ADED51296E08FEA9E2B5A736EE62D63DBEA45E8CA9671282FAFB69DA92728B1A71DE0A9E060B2905D6A5B67ECD3B3692DDBD7F2D778B8C9803AEE328091B58FAB324E4FAD675945585808B4831D7BC3FF4DEF08E4B7A9DE576D26586CEC64B6116"
				+ "1AE10B594F09E26A7E902ECBD0600691");

			byte[] sealedText = AeadCipher.Seal(key, aad, plaintext, nonce);
			Assert.Equal(expected, sealedText);
			Assert.Equal(plaintext, AeadCipher.Open(key, aad, sealedText, nonce));

			sealedText[sealedText.Length - 1] ^= 1;
			Assert.Throws<ArgumentException>(() => AeadCipher.Open(key, aad, sealedText, nonce));

			// Empty text and empty additional data add no padding block.
			byte[] tag = new byte[16];
			using (var standard = new System.Security.Cryptography.ChaCha20Poly1305(key))
				standard.Encrypt(nonce, new byte[0], new byte[0], tag, new byte[0]);
			Assert.Equal(tag, AeadCipher.Seal(key, new byte[0], new byte[0], nonce));
			Assert.Empty(AeadCipher.Open(key, new byte[0], tag, nonce));
		}

		[Fact]
		public void CurveKeysMatchRfc8032()
		{
			byte[] seed = Convert.FromHexString("4CCD089B28FF96DA9DB6C346EC114E0F5B8A319F35ABA624DA8CF6ED4FB8A6FB");
			byte[] publicKey = CurveKeys.ComputePublicKey(seed);
			Assert.Equal(Convert.FromHexString("3D4017C3E843895A92B70AA74D1B7EBC9C982CCF2EC4968CC0CD55F12AF4660C"), publicKey);
			Assert.Equal(Convert.FromHexString(
				"92A009A9F0D4CAB8720E820B5F642540A2B27B5416503F8FB3762223EBDB69DA085AC1E43E15996E458F3613D0F11D8C387B2EAEB4302AEEB00D291612BB0C00"),
				CurveKeys.Sign(new byte[] { 0x72 }, seed.Concat(publicKey).ToArray()));
		}
	}
}
