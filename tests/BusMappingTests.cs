/*
 * Runs bus-mapping jobs for CIP read and write against the in-memory CipDevice. The Drive helper
 * builds one object (class 0x64, instance 1) with two structure attributes and maps online
 * parameters onto them, whole or by bit range. Its Run loop plays the frame: it passes each batch
 * of requests to the device and feeds the responses back until the job needs no more. The tests
 * check which service codes were sent, what values end up in the parameters and the device, and
 * how failed replies set IsInsecure and ErrorInfo.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fdt.Cip;
using Fdt.Communication;
using Fdt.Communication.Cip;
using MmSoftware.DtmManager.Globalization;
using Stubs;
using Xunit;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipOnlineParameter;
using Zallanex.CIPLibrary.Communication.Cip.EipBusMapping;
using Zallanex.CIPLibrary.Communication.Cip.ParameterMapping;
using Zallanex.CIPLibrary.Communication.Cip.Util;
using static Fdt.Communication.Cip.CipTransactionRequest.ServiceCodes;

namespace Zallanex.CIPLibrary.Tests
{
    public class BusMappingTests
    {
        /// <summary>
        /// Adds nothing: the test only needs a concrete model to hold its CIP structure parameters.
        /// </summary>
        private class DriveParameters : CipOnlineParameterModel
        {
        }

        /// <summary>
        /// Holds the mappings it is given and adds them to ParameterMappings only when
        /// SetupBusMapping runs, so Run must call that before it creates a job.
        /// </summary>
        private class DriveBusMapping : EipBusMappingModel
        {
            private readonly IEnumerable<CipParameterMappingBase> _mappings;

            public DriveBusMapping(IEnumerable<CipParameterMappingBase> mappings)
            {
                _mappings = mappings;
            }

            public override void SetupBusMapping()
            {
                ParameterMappings.AddRange(_mappings);
            }
        }

        /// <summary>
        /// Object 0x64 instance 1: attribute 2 a structure {UINT, UDINT}, attribute 3 a structure {UDINT}; the
        /// device holds both; parameters are mapped onto them with the given services.
        /// </summary>
        private class Drive
        {
            /// <summary>
            /// Model of object class 0x64; its attribute templates and service lists tell the job
            /// how to address and encode each attribute.
            /// </summary>
            public readonly CipObject Object = new CipObject(0x64);
            public readonly DriveParameters Parameters = new DriveParameters();
            /// <summary>
            /// Not readonly, so a test can swap in a device that holds different attributes after
            /// mapping.
            /// </summary>
            public CipDevice Device = new CipDevice(0x64, 1);
            /// <summary>
            /// Every request the job created, in order; the tests compare their service codes and
            /// data.
            /// </summary>
            public readonly List<CipTransactionRequest> Sent = new List<CipTransactionRequest>();
            /// <summary>
            /// Attribute is left unset, so this addresses the instance; each CipAttributeMapping
            /// gets its attribute id separately.
            /// </summary>
            private readonly ObjectAddress _address = new ObjectAddress { OId = new OId { Class = 0x64, Instance = 1 } };
            private readonly List<CipParameterMappingBase> _mappings = new List<CipParameterMappingBase>();
            private readonly CipTransactionRequest.ServiceCodes[] _getServices;
            private readonly CipTransactionRequest.ServiceCodes[] _setServices;

            public Drive(CipTransactionRequest.ServiceCodes getService, CipTransactionRequest.ServiceCodes setService)
            {
                _getServices = new[] { getService };
                _setServices = new[] { setService };
                // Attribute 2 is {UINT, UDINT}, 6 bytes; attribute 3 is {UDINT}, 4 bytes. These
                // sizes must match what the device holds below.
                Object.InstanceAttributes.Add(new CipStructureAttribute(2, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet,
                    new CipAttribute[] { new CipUIntAttribute(), new CipUDIntAttribute() }));
                Object.InstanceAttributes.Add(new CipStructureAttribute(3, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet,
                    new CipAttribute[] { new CipUDIntAttribute() }));
                // The *_All layouts list attributes 2 then 3, the same order in which the device
                // is given them below. Attributes added later by a test are not in these lists.
                Object.StructureOfInstanceGetAttributesAll.AddRange(Object.InstanceAttributes);
                Object.StructureOfInstanceSetAttributesAll.AddRange(Object.InstanceAttributes);
                // Only one get service and one set service are allowed, so each test decides the
                // service the job must use.
                Object.SetInstanceGetServices(_getServices);
                Object.SetInstanceSetServices(_setServices);
                // Device values, low byte first: attribute 2 holds UINT 0x1234 and UDINT
                // 0x12345678, and attribute 3 holds UDINT 0x44332211.
                Device.SetAttribute(2, 0x34, 0x12, 0x78, 0x56, 0x34, 0x12);
                Device.SetAttribute(3, 0x11, 0x22, 0x33, 0x44);
            }

            /// <summary>
            /// With the default bit length of -1 the parameter covers the whole attribute;
            /// bitPosition and bitLength let a parameter cover part of it. insecure sets the
            /// parameter's starting IsInsecure.
            /// </summary>
            public CipStructureOnlineParameter Map(string id, ushort attributeId, int bitPosition = 0, int bitLength = -1, bool insecure = false)
            {
                // Cloning the template keeps the object's attribute and each parameter's value
                // separate.
                var value = (CipStructureAttribute)Object.InstanceAttributes.First(item => item.Id == attributeId).Clone();
                CipStructureOnlineParameter parameter = Parameters.AddCipStructureParameter(id, new ResourceToken(), value, new ResourceToken(),
                    true, true, true, insecure, false);
                // A second clone is assigned to Value, so the parameter's value is not the object
                // passed to AddCipStructureParameter.
                parameter.Value = (CipStructureAttribute)value.Clone();

                // The mapping's converters move parameter values to and from bytes on the bus.
                var mapping = new CipParameterMapping<CipStructureAttribute>(id, CipBusMappingConverter.ConvertToCipStructureAttribute,
                    CipBusMappingConverter.ConvertFromCipStructureAttribute);
                mapping.AttributeMappings.Add(new CipAttributeMapping(attributeId, Object, CipAttributeType.InstanceAttribute, _address,
                    _getServices, _setServices, bitPosition, bitLength));
                _mappings.Add(mapping);
                return parameter;
            }

            /// <summary>
            /// Plays the frame's part: hands the job's requests to the device and its responses back, until the job is done.
            /// </summary>
            public void Run(string[] reads, string[] writes)
            {
                // A fresh model and job are built on every call, from every mapping made so far.
                var model = new DriveBusMapping(_mappings);
                model.SetupBusMapping();
                // The read and write requests name parameters only by id; the job looks them up in
                // Parameters.
                BusMappingJobBase job = model.CreateBusMappingJob(
                    new ReadOnlyCollection<ParameterReadRequest>(reads.Select(id => new ParameterReadRequest { ParameterId = id }).ToList()),
                    new ReadOnlyCollection<ParameterWriteRequest>(writes.Select(id => new ParameterWriteRequest { ParameterId = id }).ToList()),
                    Parameters);

                while (job.NeedMoreTransactions)
                {
                    Fdt.FdtList<TransactionRequest> requests = job.CreateTransactionRequests();
                    Sent.AddRange(requests.Cast<CipTransactionRequest>());
                    // The requests are passed along with the responses; the stub device answers in
                    // order and copies each request's Id into its response.
                    job.MapTransactionResponses(Device.Answer(requests), requests);
                }
            }
        }

        /// <summary>
        /// Only UINT and UDINT members are handled; any other member type fails the cast.
        /// </summary>
        private static uint Member(CipStructureAttribute structure, int index)
        {
            CipAttribute member = structure.Members.ElementAt(index);
            return member is CipUIntAttribute ? ((CipUIntAttribute)member).Value : ((CipUDIntAttribute)member).Value;
        }

        [Theory]
        [InlineData(GetAttributesAll, new byte[] { 0x01 })]
        [InlineData(GetAttributeList, new byte[] { 0x03 })]
        [InlineData(GetAttributeSingle, new byte[] { 0x0E, 0x0E })]
        public void ReadPutsTheDeviceValuesIntoTheParameters(CipTransactionRequest.ServiceCodes getService, byte[] expectedServices)
        {
            // The set service does not matter here because nothing is written.
            var drive = new Drive(getService, SetAttributeSingle);
            CipStructureOnlineParameter limits = drive.Map("limits", 2);
            CipStructureOnlineParameter word = drive.Map("word", 3, insecure: true);

            drive.Run(new[] { "limits", "word" }, new string[0]);

            // One Get_Attributes_All or one Get_Attribute_List covers both attributes, while
            // Get_Attribute_Single needs one request for each.
            Assert.Equal(expectedServices, drive.Sent.Select(request => request.ServiceCode));
            Assert.Equal(0x1234u, Member(limits.Value, 0));
            Assert.Equal(0x12345678u, Member(limits.Value, 1));
            // This is the device's 11 22 33 44 read low byte first.
            Assert.Equal(0x44332211u, Member(word.Value, 0));
            // A successful read must clear the IsInsecure that Map set.
            Assert.False(word.IsInsecure);
        }

        [Fact]
        public void ANegativeReplyMarksTheParameterInsecureWithItsErrorInfo()
        {
            var drive = new Drive(GetAttributeSingle, SetAttributeSingle);
            // Attribute 4 is added to the object model but the device never holds it, so the
            // device answers with status 0x14.
            drive.Object.InstanceAttributes.Add(new CipStructureAttribute(4, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.Get,
                new CipAttribute[] { new CipUSIntAttribute() }));
            CipStructureOnlineParameter missing = drive.Map("missing", 4);
            CipStructureOnlineParameter word = drive.Map("word", 3);

            drive.Run(new[] { "missing", "word" }, new string[0]);

            Assert.True(missing.IsInsecure);
            // The expected text is the general status written in hex, 0x14 as "14".
            Assert.Equal("Negative response from device, General Status Code: 14.", missing.ErrorInfo);
            // Single gets keep the failure apart: the request for attribute 3 still succeeds.
            Assert.False(word.IsInsecure);
            Assert.Equal(0x44332211u, Member(word.Value, 0));
        }

        [Theory]
        [InlineData(SetAttributeSingle, new byte[] { 0x10, 0x10 })]
        [InlineData(SetAttributeList, new byte[] { 0x04 })]
        [InlineData(SetAttributesAll, new byte[] { 0x0E, 0x0E, 0x02 })]
        public void WriteSendsTheParameterValuesToTheDevice(CipTransactionRequest.ServiceCodes setService, byte[] expectedServices)
        {
            // Reads use single gets so that any read done before the write shows up as 0x0E.
            var drive = new Drive(GetAttributeSingle, setService);
            CipStructureOnlineParameter limits = drive.Map("limits", 2);
            CipStructureOnlineParameter word = drive.Map("word", 3);
            // New values, low byte first: attribute 2 becomes UINT 0x0102 and UDINT 0x01020304,
            // and attribute 3 becomes 0xAABBCCDD.
            limits.Value.DecodeAttributeValue(new byte[] { 0x02, 0x01, 0x04, 0x03, 0x02, 0x01 });
            word.Value.DecodeAttributeValue(new byte[] { 0xDD, 0xCC, 0xBB, 0xAA });

            drive.Run(new string[0], new[] { "limits", "word" });

            // Single sets send one 0x10 per attribute and Set_Attribute_List sends one request.
            // Set_Attributes_All must first get both attributes with single gets and then send one
            // 0x02.
            Assert.Equal(expectedServices, drive.Sent.Select(request => request.ServiceCode));
            Assert.Equal(new byte[] { 0x02, 0x01, 0x04, 0x03, 0x02, 0x01 }, drive.Device.GetAttribute(2));
            Assert.Equal(new byte[] { 0xDD, 0xCC, 0xBB, 0xAA }, drive.Device.GetAttribute(3));
            // After the write the parameter still holds the value that was written.
            Assert.Equal(0xAABBCCDDu, Member(word.Value, 0));
        }

        [Fact]
        public void WriteKeepsTheBitsOfAPartlyWrittenAttributeThatTheDeviceHolds()
        {
            var drive = new Drive(GetAttributeSingle, SetAttributeSingle);
            // C covers bits 0-7 and D covers bits 8-15 of attribute 3. The rest of the attribute
            // belongs to no parameter being written.
            CipStructureOnlineParameter c = drive.Map("C", 3, 0, 8);
            CipStructureOnlineParameter d = drive.Map("D", 3, 8, 8, insecure: true);
            // Only byte 0 counts for C; its other bytes lie outside its bit range.
            c.Value.DecodeAttributeValue(new byte[] { 0xAA, 0, 0, 0 });

            drive.Run(new string[0], new[] { "C" });

            // The set is sent only after two gets, so the bytes C does not cover can be taken from
            // the device.
            Assert.Equal(new byte[] { 0x0E, 0x0E, 0x10 }, drive.Sent.Select(request => request.ServiceCode));
            // Byte 0 comes from C and bytes 1-3 keep the device's 22 33 44.
            Assert.Equal(new byte[] { 0xAA, 0x22, 0x33, 0x44 }, drive.Sent.Last().TransactionData);
            Assert.Equal(new byte[] { 0xAA, 0x22, 0x33, 0x44 }, drive.Device.GetAttribute(3));
            Assert.False(d.IsInsecure);
            // D is refreshed by the read before the write. It ends as 0x22, byte 1 of the device
            // value, held from bit 0 and no longer marked insecure.
            Assert.Equal(0x22u, Member(d.Value, 0));
        }

        [Fact]
        public void WriteOfAnAttributeThatParametersCoverWhollyNeedsNoPreread()
        {
            var drive = new Drive(GetAttributeSingle, SetAttributeSingle);
            // low covers bits 0-15 and high covers bits 16-31, so together they fill attribute 3.
            CipStructureOnlineParameter low = drive.Map("low", 3, 0, 16);
            CipStructureOnlineParameter high = drive.Map("high", 3, 16, 16);
            low.Value.DecodeAttributeValue(new byte[] { 0xAA, 0xBB, 0, 0 });
            high.Value.DecodeAttributeValue(new byte[] { 0xCC, 0xDD, 0, 0 });

            // Only low is asked to be written, yet high's bits still go into the same set.
            drive.Run(new string[0], new[] { "low" });

            // No get is sent because every bit of the attribute comes from a parameter.
            Assert.Equal(new byte[] { 0x10 }, drive.Sent.Select(request => request.ServiceCode));
            // AA BB comes from low. CC DD is high's value, which starts at bit 0, moved up to bits
            // 16-31.
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, drive.Device.GetAttribute(3));
        }

        [Fact]
        public void AParameterWhosePrereadFailedIsNotWrittenAndMarkedInsecure()
        {
            var drive = new Drive(GetAttributeSingle, SetAttributeSingle);
            CipStructureOnlineParameter c = drive.Map("C", 3, 0, 8);
            CipStructureOnlineParameter d = drive.Map("D", 3, 8, 8, insecure: true);
            // The new device holds no attributes, so every get fails with 0x14.
            drive.Device = new CipDevice(0x64, 1);

            drive.Run(new string[0], new[] { "C" });

            // Only gets are sent: after the failed read the job sends no set.
            Assert.All(drive.Sent, request => Assert.Equal(0x0E, request.ServiceCode));
            Assert.True(c.IsInsecure);
            Assert.Equal("Negative response from device, General Status Code: 14.", c.ErrorInfo);
            // D was mapped insecure and its read also fails, so it stays insecure.
            Assert.True(d.IsInsecure);
        }
    }
}
