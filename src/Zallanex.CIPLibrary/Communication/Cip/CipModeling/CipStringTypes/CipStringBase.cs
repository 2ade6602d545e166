/*
 * Common shape of the CIP string types: bytes per character, character count, raw content bytes
 * and decoded text, which only subclasses can set, plus encoding and cloning.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes
{
    public abstract class CipStringBase : ICloneable
    {
        public ushort CharSize { get; protected set; }

        public ushort CharCount { get; protected set; }

        public byte[] StringContentBytes { get; protected set; }

        public string Text { get; protected set; }

        public abstract byte[] EncodeString();

        public abstract object Clone();
    }
}
