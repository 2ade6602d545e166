// Stand-in for the outside FDT types (Fdt.*) that Zallanex.CIPLibrary calls: only the members its files use.
// Not the FDT specification's code; written from the library's callers.
using System;
using System.Collections.Generic;

namespace Fdt
{
    public class FdtInvalidValueException : Exception
    {
        public FdtInvalidValueException(string message)
            : base(message)
        {
        }
    }

    public class FdtOperationFailedException : Exception
    {
        public FdtOperationFailedException(string message)
            : base(message)
        {
        }
    }

    public class FdtList<T> : List<T>
    {
    }

    public abstract class FdtDatatype<T>
    {
        /// <summary>
        /// Creates a deep copy.
        /// </summary>
        public abstract T Clone();
    }
}

namespace Fdt.Cip
{
    public class OId
    {
        public uint Class { get; set; }

        public uint Instance { get; set; }

        public byte? Attribute { get; set; }
    }

    public class ObjectAddress : FdtDatatype<ObjectAddress>
    {
        public OId OId { get; set; }

        public string SymbolicAddress { get; set; }

        public byte[] EPath { get; set; }

        public override ObjectAddress Clone()
        {
            return new ObjectAddress
            {
                OId = OId == null ? null : new OId { Class = OId.Class, Instance = OId.Instance, Attribute = OId.Attribute },
                SymbolicAddress = SymbolicAddress,
                EPath = EPath == null ? null : (byte[])EPath.Clone()
            };
        }
    }
}

namespace Fdt.Communication
{
    public abstract class TransactionRequest
    {
        public string Id { get; set; }
    }

    public abstract class TransactionResponse
    {
        public string Id { get; set; }
    }
}

namespace Fdt.Communication.Cip
{
    using Fdt.Cip;

    public class CipTransactionRequest : TransactionRequest
    {
        /// <summary>
        /// The CIP common service codes.
        /// </summary>
        public enum ServiceCodes : byte
        {
            GetAttributesAll = 0x01,
            SetAttributesAll = 0x02,
            GetAttributeList = 0x03,
            SetAttributeList = 0x04,
            GetAttributeSingle = 0x0E,
            SetAttributeSingle = 0x10
        }

        public CipTransactionRequest(string id, ServiceCodes serviceCode, ObjectAddress address)
        {
            Id = id;
            ServiceCode = (byte)serviceCode;
            Address = address;
        }

        public byte ServiceCode { get; set; }

        public ObjectAddress Address { get; set; }

        public byte[] TransactionData { get; set; }
    }

    public class CipTransactionResponse : TransactionResponse
    {
        public byte ReplyServiceCode { get; set; }

        public byte GeneralStatus { get; set; }

        /// <summary>
        /// Null when the communication worked.
        /// </summary>
        public string ErrorInformation { get; set; }

        public byte[] TransactionData { get; set; }
    }
}

namespace Fdt.Frame.AuditTrail
{
    public class ParameterDescription
    {
    }
}
