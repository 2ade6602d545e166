// A plain stand-in for a CIP device, not a real device: it holds the bytes of each attribute of one object
// instance, and the order of the attributes for the *_All services, and answers CIP attribute service
// requests from what it holds. It learns each attribute's length from the bytes it holds.
using System.Collections.Generic;
using System.Linq;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Cip;
using static Fdt.Communication.Cip.CipTransactionRequest.ServiceCodes;

namespace Stubs
{
    public class CipDevice
    {
        private const byte ServiceNotSupported = 0x08;
        private const byte AttributeNotSupported = 0x14;

        private readonly uint _classId;
        private readonly uint _instance;
        private readonly Dictionary<ushort, byte[]> _attributes = new Dictionary<ushort, byte[]>();
        private readonly List<ushort> _orderOfAttributesAll = new List<ushort>();

        public CipDevice(uint classId, uint instance)
        {
            _classId = classId;
            _instance = instance;
        }

        /// <summary>
        /// Holds the bytes of an attribute; attributes come in the *_All services in the order they were first set.
        /// </summary>
        public void SetAttribute(ushort attributeId, params byte[] value)
        {
            if (!_attributes.ContainsKey(attributeId))
            {
                _orderOfAttributesAll.Add(attributeId);
            }

            _attributes[attributeId] = value;
        }

        public byte[] GetAttribute(ushort attributeId)
        {
            return _attributes[attributeId];
        }

        /// <summary>
        /// Answers each request, in order, as the frame would hand the responses back to a bus-mapping job.
        /// </summary>
        public FdtList<TransactionResponse> Answer(IEnumerable<TransactionRequest> requests)
        {
            var responses = new FdtList<TransactionResponse>();
            responses.AddRange(requests.Select(request => Answer((CipTransactionRequest)request)));
            return responses;
        }

        public CipTransactionResponse Answer(CipTransactionRequest request)
        {
            var reply = new List<byte>();
            byte status = IsHeldInstance(request) ? Serve(request, reply) : AttributeNotSupported;

            return new CipTransactionResponse
            {
                Id = request.Id,
                ReplyServiceCode = (byte)(request.ServiceCode | 0x80),
                GeneralStatus = status,
                TransactionData = status == 0 ? reply.ToArray() : new byte[0]
            };
        }

        private bool IsHeldInstance(CipTransactionRequest request)
        {
            return request.Address.OId.Class == _classId && request.Address.OId.Instance == _instance;
        }

        private byte Serve(CipTransactionRequest request, List<byte> reply)
        {
            byte[] data = request.TransactionData ?? new byte[0];
            ushort attributeId = request.Address.OId.Attribute.GetValueOrDefault();

            switch ((CipTransactionRequest.ServiceCodes)request.ServiceCode)
            {
                case GetAttributeSingle:
                    if (!_attributes.ContainsKey(attributeId))
                    {
                        return AttributeNotSupported;
                    }

                    reply.AddRange(_attributes[attributeId]);
                    return 0;
                case SetAttributeSingle:
                    if (!_attributes.ContainsKey(attributeId))
                    {
                        return AttributeNotSupported;
                    }

                    _attributes[attributeId] = data;
                    return 0;
                case GetAttributesAll:
                    foreach (ushort id in _orderOfAttributesAll)
                    {
                        reply.AddRange(_attributes[id]);
                    }

                    return 0;
                case SetAttributesAll:
                    int position = 0;
                    foreach (ushort id in _orderOfAttributesAll)
                    {
                        _attributes[id] = data.Skip(position).Take(_attributes[id].Length).ToArray();
                        position += _attributes[id].Length;
                    }

                    return 0;
                case GetAttributeList:
                    return ServeList(data, reply, false);
                case SetAttributeList:
                    return ServeList(data, reply, true);
                default:
                    return ServiceNotSupported;
            }
        }

        /// <summary>
        /// Get_ and Set_Attribute_List: count, then per attribute its id, its status and, when the status is 0, its bytes.
        /// </summary>
        private byte ServeList(byte[] data, List<byte> reply, bool set)
        {
            int count = ToUInt16(data, 0);
            int position = 2;
            reply.AddRange(data.Take(2));

            for (int i = 0; i < count; i++)
            {
                ushort id = ToUInt16(data, position);
                position += 2;
                reply.AddRange(new[] { (byte)id, (byte)(id >> 8) });

                if (!_attributes.ContainsKey(id))
                {
                    if (set)
                    {
                        return AttributeNotSupported;
                    }

                    reply.AddRange(new byte[] { AttributeNotSupported, 0 });
                    continue;
                }

                if (set)
                {
                    _attributes[id] = data.Skip(position).Take(_attributes[id].Length).ToArray();
                    position += _attributes[id].Length;
                }

                reply.AddRange(new byte[] { 0, 0 });
                reply.AddRange(_attributes[id]);
            }

            return 0;
        }

        private static ushort ToUInt16(byte[] data, int position)
        {
            return (ushort)(data[position] | (data[position + 1] << 8));
        }
    }
}
