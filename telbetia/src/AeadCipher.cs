using System;

using System.Text;

namespace telbetia
{
    /// <summary>
    /// ChaCha20-Poly1305 implementation in C#
    /// </summary>
    internal sealed class AeadCipher
    {
        /// <summary>
        /// Encrypt the plaintext and append the message authentication code (MAC) generated with the given key
        /// </summary>
        /// <param name="key">256-bit cryptographic key</param>
        /// <param name="additionalData">Additional data (e.g. header, other metadata, etc.)</param>
        /// <param name="plaintext">Data to encrypt</param>
        /// <param name="nonce">96-bit number used once, no repeats</param>
        /// <returns>Authenticated ciphertext</returns>
        public static byte[] Seal(byte[] key, byte[] additionalData, byte[] plaintext, byte[] nonce)
        {
            byte[] AAD;
            uint[] constants = { 0x61707865, 0x3320646e, 0x79622d32, 0x6b206574 };
            uint initialCounter = 1;

            byte[] padding0 = new byte[] { 0, 0, 0, 0 };

            // If we don't have additional data, just put an empty array in its place
            if (additionalData == null)
            {
                additionalData = new byte[0];
                AAD = new byte[0];
            }
            else
            {
                // Padd out additional data if it needs it
                AAD = PadToBlock(additionalData);
            }

            uint[] state = ChaCha20Core.CreateState(key, nonce, constants);
            byte[] poly1305Key = ChaChaBlock(state);
            byte[] encrypted = ChaCha20Core.Encrypt(state, initialCounter, plaintext, plaintext.Length);
            AAD = ByteArrayHelper.Concat(AAD, PadToBlock(encrypted));
            byte[] AADlenLSB = ByteArrayHelper.Concat(BitConverter.GetBytes(additionalData.Length), padding0);
            byte[] ctlenLSB = ByteArrayHelper.Concat(BitConverter.GetBytes(encrypted.Length), padding0);
            AAD = ByteArrayHelper.Concat(AAD, AADlenLSB);
            AAD = ByteArrayHelper.Concat(AAD, ctlenLSB);

            byte[] mac = Poly1305Tag(AAD, poly1305Key);

            return ByteArrayHelper.Concat(encrypted, mac);
        }

        /// <summary>
        /// Check the message authentication code (MAC) with the given key and decrypt
        /// </summary>
        /// <param name="key">256-bit cryptographic key</param>
        /// <param name="additionalData">Additional data (e.g. header, other metadata, etc.)</param>
        /// <param name="ciphertext">Authenticated ciphertext</param>
        /// <param name="nonce">96-bit number used once, no repeats</param>
        /// <returns>Decrypted data</returns>
        public static byte[] Open(byte[] key, byte[] additionalData, byte[] ciphertext, byte[] nonce)
        {
            // Crude MAC validation
            uint[] constants = { 0x61707865, 0x3320646e, 0x79622d32, 0x6b206574 };

            byte[] AAD;
            byte[] padding0 = new byte[] { 0, 0, 0, 0 };

            if (additionalData == null)
            {
                additionalData = new byte[0];
                AAD = new byte[0];
            }
            else
            {
                AAD = PadToBlock(additionalData);
            }

            byte[] encrypted = ByteArrayHelper.Slice(ciphertext, 0, ciphertext.Length - 16);
            byte[] MAC = ByteArrayHelper.Slice(ciphertext, ciphertext.Length - 16, 16);
            uint[] state = ChaCha20Core.CreateState(key, nonce, constants);
            byte[] poly1305Key = ChaChaBlock(state);
            AAD = ByteArrayHelper.Concat(AAD, PadToBlock(encrypted));
            byte[] AADlenLSB = ByteArrayHelper.Concat(BitConverter.GetBytes(additionalData.Length), padding0);
            byte[] ctlenLSB = ByteArrayHelper.Concat(BitConverter.GetBytes(encrypted.Length), padding0);
            AAD = ByteArrayHelper.Concat(AAD, AADlenLSB);
            AAD = ByteArrayHelper.Concat(AAD, ctlenLSB);
            byte[] calculatedMAC = Poly1305Tag(AAD, poly1305Key);

            // MAC is bad if the bytes don't match
            int difference = 0;
            for (int i = 0; i < MAC.Length; i++)
            {
                difference |= MAC[i] ^ calculatedMAC[i];
            }
            if (difference != 0)
                throw new ArgumentException("The Poly1305 MAC is incorrect");

            return ChaCha20Core.Encrypt(state, 1, encrypted, encrypted.Length);
        }

        /// <summary>
        /// If we have an array that's not a multiple of 16 bytes, we must pad it out
        /// </summary>
        public static byte[] PadToBlock(byte[] input)
        {
            byte[] output = null;
            if (input.Length == 0)
            {
                return new byte[0];
            }
            else if (input.Length % 16 != 0)
            {
                int length = (int)(Math.Ceiling((double)input.Length / 16) * 16);
                output = new byte[length];
                input.CopyTo(output, 0);
                return output;
            }
            else
            {
                return input;
            }
        }

        /// <summary>
        /// Generate key block via ChaCha20 block function
        /// </summary>
        public static byte[] ChaChaBlock(uint[] state)
        {
            byte[] poly1305Key = new byte[32];
            uint[] initialState = new uint[16];

            // Copy our state into the initial state as the block function runs
            int i = 16;
            while (i-- > 0)
            {
                if (i != 12)
                    initialState[i] = state[i];
            }

            // ChaCha20 runs for 20 total rounds
            // Each iteration of this loop has 2 Rounds
            for (int round = 20; round > 0; round -= 2)
            {
                // This will modify the values in our block based on 4 row and column "quarter" functions
                // Odd rounds
                ChaCha20Core.QuarterRound(initialState, 0, 4, 8, 12);  // column 1
                ChaCha20Core.QuarterRound(initialState, 1, 5, 9, 13);  // column 2
                ChaCha20Core.QuarterRound(initialState, 2, 6, 10, 14); // column 3
                ChaCha20Core.QuarterRound(initialState, 3, 7, 11, 15); // column 4
                                                 // Even rounds
                ChaCha20Core.QuarterRound(initialState, 0, 5, 10, 15); // diagonal 1 (main diagonal)
                ChaCha20Core.QuarterRound(initialState, 1, 6, 11, 12); // diagonal 2
                ChaCha20Core.QuarterRound(initialState, 2, 7, 8, 13);  // diagonal 3
                ChaCha20Core.QuarterRound(initialState, 3, 4, 9, 14);  // diagonal 4
            }

            // Add the original state back and write out the first eight words
            int j = 8;
            while (j-- > 0)
            {
                initialState[j] += state[j];
                ChaCha20Core.WriteUInt32(poly1305Key, initialState[j], 4 * j);
            }

            return poly1305Key;
        }

        /// <summary>
        /// Generate the Poly1305 MAC
        /// </summary>
        /// <param name="data">Raw data to hash, usually your cipher text</param>
        /// <param name="key">256 bit (32 byte) key</param>
        /// <returns>Calculated MAC</returns>
        public static byte[] Poly1305Tag(byte[] data, byte[] key)
        {
            byte[] block = new byte[16];
            Poly1305Number accumulator = (Poly1305Number)0;
            byte[] lowkey = ByteArrayHelper.Slice(key, 0, (key.Length + 1) / 2);
            byte[] highkey = ByteArrayHelper.Slice(key, (key.Length + 1) / 2, key.Length - (key.Length + 1) / 2);

            // The key is "clamped" a specific way via the following masks:
            lowkey[3] &= 0x0f;
            lowkey[7] &= 0x0f;
            lowkey[11] &= 0x0f;
            lowkey[15] &= 0x0f;

            lowkey[4] &= 0xfc;
            lowkey[8] &= 0xfc;
            lowkey[12] &= 0xfc;

            byte[] lkey = ByteArrayHelper.Reverse(lowkey);
            byte[] hkey = ByteArrayHelper.Reverse(highkey);

            Poly1305Number highKeyNumber = new Poly1305Number(hkey);
            Poly1305Number lowKeyNumber = new Poly1305Number(lkey);
            // Reverse a copy of the data so we don't alter it in place
            byte[] thedata = ByteArrayHelper.Reverse(data);
            Poly1305Number hmask = Poly1305Number.Pow((Poly1305Number)2, (Poly1305Number)130) - (Poly1305Number)5;
            int count = (thedata.Length + 15) / 16;
            for (int i = 0; i < count; i++)
            {
                if (thedata.Length >= 16)
                {
                    Array.Copy(thedata, thedata.Length - 16, block, 0, 16);
                    byte[] hiBit = new byte[block.Length + 1];
                    hiBit[0] = 1;
                    Array.Copy(block, 0, hiBit, 1, block.Length);
                    Poly1305Number blockNumber = new Poly1305Number(hiBit);
                    accumulator += blockNumber;
                    accumulator = (accumulator * lowKeyNumber) % hmask;
                }
                else
                {
                    Array.Copy(thedata, 0, block, 0, thedata.Length);
                    Array.Resize(ref block, thedata.Length);
                    byte[] hiBit = new byte[block.Length + 1];
                    hiBit[0] = 1;
                    Array.Copy(block, 0, hiBit, 1, block.Length);
                    Poly1305Number blockNumber = new Poly1305Number(hiBit);
                    accumulator += blockNumber;
                    accumulator = (accumulator * lowKeyNumber) % hmask;
                }
                if (i < count - 1)
                {
                    Array.Resize(ref thedata, thedata.Length - 16);
                }
            }

            accumulator += highKeyNumber;
            return ByteArrayHelper.Reverse(accumulator.ToByteArray(16));
        }
    }
}
