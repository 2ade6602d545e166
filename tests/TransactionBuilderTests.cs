/*
 * Drives each attribute transaction builder through its two steps: CreateTransactionRequest builds
 * the request, and MapTransactionResponse decodes a reply into the attributes the builder holds.
 * The tests fake each reply with Reply instead of using a device. They check the service code, the
 * address and the request bytes, and then the values written into the attributes, including
 * per-attribute status in list replies and negative or failed replies. Builders that lack an
 * address or attributes refuse to create a request.
 */
using System;
using Fdt.Cip;
using Fdt.Communication.Cip;
using Xunit;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.Transactions;

namespace Zallanex.CIPLibrary.Tests
{
    public class TransactionBuilderTests
    {
        private static readonly ObjectAddress Address = new ObjectAddress { OId = new OId { Class = 0x64, Instance = 1 } };

        /// <summary>
        /// Instance attribute 1 is a read-only UINT, 2 a UDINT and 3 a SHORT_STRING, so the replies
        /// below mix 2-byte, 4-byte and length-prefixed values.
        /// </summary>
        private static CipObject CreateObject()
        {
            var cipObject = new CipObject(0x64);
            cipObject.InstanceAttributes.Add(new CipUIntAttribute(1, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.Get));
            cipObject.InstanceAttributes.Add(new CipUDIntAttribute(2, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet));
            cipObject.InstanceAttributes.Add(new CipShortStringAttribute(3, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet));
            return cipObject;
        }

        private static CipTransactionResponse Reply(CipTransactionRequest request, params byte[] data)
        {
            // A reply carries the request's Id and its service code with the high bit set; for
            // example, 0x0E becomes 0x8E.
            return new CipTransactionResponse { Id = request.Id, ReplyServiceCode = (byte)(request.ServiceCode | 0x80), TransactionData = data };
        }

        [Fact]
        public void GetAttributeSingleAddsTheAttributeToACopyOfTheAddressAndDecodesTheReply()
        {
            var builder = new GetAttributeSingleTransactionBuilder(Address);
            // The builder picks attribute 2 from the object's instance attributes and later
            // decodes the reply into it.
            builder.SetAttribute(CreateObject(), 2, CipAttributeType.InstanceAttribute);

            CipTransactionRequest request = builder.CreateTransactionRequest();
            builder.MapTransactionResponse(Reply(request, 0x11, 0x22, 0x33, 0x44));

            Assert.Equal(0x0E, request.ServiceCode);
            // The attribute number goes into a copy of the address, and the shared Address keeps
            // no attribute, which lets the other tests reuse it.
            Assert.Equal((byte?)2, request.Address.OId.Attribute);
            Assert.Null(Address.OId.Attribute);
            Assert.Empty(request.TransactionData);
            // The four reply bytes 11 22 33 44 are read little-endian as 0x44332211.
            Assert.Equal(0x44332211u, ((CipUDIntAttribute)builder.Attribute).Value);
        }

        [Fact]
        public void GetAttributeListAsksForEachIdOnceAndDecodesTheSuccessfulOnes()
        {
            var builder = new GetAttributeListTransactionBuilder(Address);
            builder.AddAttribute(CreateObject(), 3, CipAttributeType.InstanceAttribute);
            builder.AddAttribute(CreateObject(), 1, CipAttributeType.InstanceAttribute);
            builder.AddAttribute(CreateObject(), 2, CipAttributeType.InstanceAttribute);
            // This standalone attribute repeats id 1, and the request below still lists each id
            // only once.
            builder.AddAttribute(new CipUIntAttribute(1, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.Get));

            CipTransactionRequest request = builder.CreateTransactionRequest();
            // The reply starts with a two-byte count of 3. Each attribute then has a two-byte id,
            // a two-byte status and, when the status is 0, its value: id 1 with 0x1234, id 2 with
            // status 0x14 and no data, and id 3 with the short string "ok".
            builder.MapTransactionResponse(Reply(request, 3, 0, 1, 0, 0, 0, 0x34, 0x12, 2, 0, 0x14, 0, 3, 0, 0, 0, 2, 0x6F, 0x6B));

            Assert.Equal(0x03, request.ServiceCode);
            // Unlike the single-attribute builders, the list builder sends the very same address
            // object, unchanged.
            Assert.Same(Address, request.Address);
            // The request data is the count followed by the ids in the order they were first
            // added: 3, 1, 2.
            Assert.Equal(new byte[] { 3, 0, 1, 0, 2, 0, 3, 0 }, request.TransactionData);
            // AttributeList keeps the order in which attributes were added, so index 1 is
            // attribute 1 and index 0 is attribute 3.
            Assert.Equal((ushort)0x1234, ((CipUIntAttribute)builder.AttributeList[1]).Value);
            // Attribute 2 had a nonzero status, so its value stays at the default 0, and the entry
            // after it is still read.
            Assert.Equal(0u, ((CipUDIntAttribute)builder.AttributeList[2]).Value);
            Assert.Equal("ok", ((CipShortStringAttribute)builder.AttributeList[0]).Value.Text);
        }

        [Fact]
        public void GetAttributesAllDecodesTheReplyInTheOrderOfItsStructure()
        {
            CipObject cipObject = CreateObject();
            // The builder is made from the object's instance attribute list, so decoding writes
            // into the object's own attributes in list order.
            var builder = new GetAttributesAllTransactionBuilder(cipObject.InstanceAttributes) { Address = Address };

            CipTransactionRequest request = builder.CreateTransactionRequest();
            // The reply is the values back to back with no ids: 2 bytes for the UINT, 4 for the
            // UDINT, then the short string with its length byte.
            builder.MapTransactionResponse(Reply(request, 0x34, 0x12, 0x11, 0x22, 0x33, 0x44, 1, 0x61));

            Assert.Equal(0x01, request.ServiceCode);
            Assert.Empty(request.TransactionData);
            Assert.Equal((ushort)0x1234, ((CipUIntAttribute)cipObject.InstanceAttributes[0]).Value);
            Assert.Equal(0x44332211u, ((CipUDIntAttribute)cipObject.InstanceAttributes[1]).Value);
            Assert.Equal("a", ((CipShortStringAttribute)cipObject.InstanceAttributes[2]).Value.Text);
        }

        [Fact]
        public void SetBuildersEncodeTheirAttributes()
        {
            var value = new CipUDIntAttribute(2, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet) { Value = 0x44332211 };
            var text = new CipShortStringAttribute(3, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet) { Value = new Communication.Cip.CipModeling.CipStringTypes.CipShortString("ok") };
            var single = new SetAttributeSingleTransactionBuilder(Address);
            single.SetAttribute(value);
            var list = new SetAttributeListTransactionBuilder(Address);
            // The list keeps the order given, text first, and later writes the reply values back
            // into these same attribute objects.
            list.AddAttributeRange(new CipAttribute[] { text, value });
            var all = new SetAttributesAllTransactionBuilder(Address, new CipAttribute[] { value, text });

            CipTransactionRequest singleRequest = single.CreateTransactionRequest();
            CipTransactionRequest listRequest = list.CreateTransactionRequest();
            CipTransactionRequest allRequest = all.CreateTransactionRequest();
            // The reply lists id 2 with value 0x55 and id 3 with the short string "x", both with
            // status 0, and each is decoded into the attribute with the matching id.
            list.MapTransactionResponse(Reply(listRequest, 2, 0, 2, 0, 0, 0, 0x55, 0, 0, 0, 3, 0, 0, 0, 1, 0x78));

            Assert.Equal(0x10, singleRequest.ServiceCode);
            Assert.Equal((byte?)2, singleRequest.Address.OId.Attribute);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, singleRequest.TransactionData);
            Assert.Equal(0x04, listRequest.ServiceCode);
            // Each entry is a two-byte id followed by the encoded value: 2 with 11 22 33 44, then
            // 3 with the length-prefixed "ok".
            Assert.Equal(new byte[] { 2, 0, 2, 0, 0x11, 0x22, 0x33, 0x44, 3, 0, 2, 0x6F, 0x6B }, listRequest.TransactionData);
            Assert.Equal(0x55u, value.Value);
            Assert.Equal("x", text.Value.Text);
            Assert.Equal(0x02, allRequest.ServiceCode);
            // SetAttributesAll joins the values in the given order, with no ids and no count.
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 2, 0x6F, 0x6B }, allRequest.TransactionData);
        }

        [Fact]
        public void FailedOrNegativeRepliesThrow()
        {
            var builder = new GetAttributeSingleTransactionBuilder(Address);
            builder.SetAttribute(CreateObject(), 1, CipAttributeType.InstanceAttribute);
            CipTransactionRequest request = builder.CreateTransactionRequest();

            CipTransactionResponse negative = Reply(request);
            // A nonzero general status makes the reply negative, and the message shows 0x14 as
            // "14".
            negative.GeneralStatus = 0x14;
            CipTransactionResponse failed = Reply(request);
            // A reply with ErrorInformation set is reported as a communication error.
            failed.ErrorInformation = "timeout";

            // Both cases throw the plain Exception type, which Assert.Throws matches exactly.
            Assert.Contains("General Status Code: 14", Assert.Throws<Exception>(() => builder.MapTransactionResponse(negative)).Message);
            Assert.Contains("Communication Error", Assert.Throws<Exception>(() => builder.MapTransactionResponse(failed)).Message);
        }

        [Fact]
        public void BuildersWithoutAddressOrAttributesRefuseToCreateARequest()
        {
            // No address was given.
            Assert.Throws<Exception>(() => new GetAttributeSingleTransactionBuilder().CreateTransactionRequest());
            // An address is present, but no attributes were added.
            Assert.Throws<Exception>(() => new GetAttributeListTransactionBuilder(Address).CreateTransactionRequest());
            // The empty attribute array is accepted by the constructor and refused only when the
            // request is created.
            Assert.Throws<Exception>(() => new SetAttributesAllTransactionBuilder(Address, new CipAttribute[0]).CreateTransactionRequest());
        }
    }
}
