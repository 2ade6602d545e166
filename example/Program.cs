// The caller's part, as a DTM plays it: model a CIP object, its parameters and their bus mapping, then read
// and write the parameters through the CIP device stand-in of stubs/.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fdt;
using Fdt.Cip;
using Fdt.Communication;
using MmSoftware.DtmManager.Globalization;
using Stubs;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipOnlineParameter;
using Zallanex.CIPLibrary.Communication.Cip.EipBusMapping;
using Zallanex.CIPLibrary.Communication.Cip.ParameterMapping;
using Zallanex.CIPLibrary.Communication.Cip.Util;
using static Fdt.Communication.Cip.CipTransactionRequest.ServiceCodes;

internal static class Program
{
    /// <summary>
    /// Every attribute mapping addresses class 0x64, instance 1. The device in Main holds that same
    /// instance, so it serves these requests instead of answering status 0x14.
    /// </summary>
    private static readonly ObjectAddress Address = new ObjectAddress { OId = new OId { Class = 0x64, Instance = 1 } };

    /// <summary>
    /// Reads both parameters, writes new values, resets the local values to their defaults and
    /// reads again. The second printout therefore shows only what the device kept from the write.
    /// </summary>
    private static void Main()
    {
        // A motion object: a revision, the speed limits {max speed, max acceleration} and the homing {method, offset}.
        var motion = new CipObject(0x64);
        // Attribute 1 gets no parameter. It is modeled so that the Get_Attributes_All layout has
        // its two bytes ahead of attributes 2 and 3, as the device's reply does.
        motion.InstanceAttributes.Add(new CipUIntAttribute(1, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.Get));
        // Two REALs, eight bytes, matching the eight bytes the device holds for attribute 2.
        motion.InstanceAttributes.Add(new CipStructureAttribute(2, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet,
            new CipAttribute[] { new CipRealAttribute(), new CipRealAttribute() }));
        // A USINT then a DINT, five bytes, matching the device's attribute 3.
        motion.InstanceAttributes.Add(new CipStructureAttribute(3, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet,
            new CipAttribute[] { new CipUSIntAttribute(), new CipDIntAttribute() }));
        // Keeps the attribute order 1, 2, 3, which is also the order the device was first given
        // them.
        motion.StructureOfInstanceGetAttributesAll.AddRange(motion.InstanceAttributes);
        motion.SetInstanceGetServices(new[] { GetAttributesAll, GetAttributeSingle });
        motion.SetInstanceSetServices(new[] { SetAttributeSingle });

        var parameters = new MotionParameters(motion);
        var busMapping = new MotionBusMapping(motion);
        // Fills ParameterMappings, so it must run before any job is created.
        busMapping.SetupBusMapping();

        var device = new CipDevice(0x64, 1);
        device.SetAttribute(1, 0x02, 0x01);
        device.SetAttribute(2, BitConverter.GetBytes(1500f).Concat(BitConverter.GetBytes(250f)).ToArray());
        // The device sizes later Set_Attributes_All and Set_Attribute_List data by these lengths,
        // so each must match its modeled structure.
        device.SetAttribute(3, new byte[] { 1 }.Concat(BitConverter.GetBytes(-200)).ToArray());

        Run(busMapping, parameters, device, MotionParameters.Ids, new string[0]);
        Print("read", parameters);

        parameters.Limits.SetValue(new CipStructureAttribute(new CipAttribute[] { new CipRealAttribute { Value = 1200f }, new CipRealAttribute { Value = 300f } }));
        parameters.Homing.SetValue(new CipStructureAttribute(new CipAttribute[] { new CipUSIntAttribute { Value = 2 }, new CipDIntAttribute { Value = 0 } }));
        // A write-only job, since the read list is empty.
        Run(busMapping, parameters, device, new string[0], MotionParameters.Ids);
        // Resetting locally means the next read shows 1200, 300, 2 and 0 only if the write reached
        // the device.
        parameters.Limits.SetValue(parameters.Limits.DefaultValue);
        parameters.Homing.SetValue(parameters.Homing.DefaultValue);

        Run(busMapping, parameters, device, MotionParameters.Ids, new string[0]);
        Print("read back", parameters);
    }

    /// <summary>
    /// The frame's part: hands the job's requests to the device and its responses back to the job until it is done.
    /// </summary>
    private static void Run(EipBusMappingModel busMapping, MotionParameters parameters, CipDevice device, string[] reads, string[] writes)
    {
        // Each call passes one empty list, so a job either reads or writes both parameters.
        BusMappingJobBase job = busMapping.CreateBusMappingJob(
            new ReadOnlyCollection<ParameterReadRequest>(reads.Select(id => new ParameterReadRequest { ParameterId = id }).ToList()),
            new ReadOnlyCollection<ParameterWriteRequest>(writes.Select(id => new ParameterWriteRequest { ParameterId = id }).ToList()),
            parameters);
        // The job alone decides when it is done. Each round it builds requests, and the device
        // answers them in order, echoing each request's Id.
        while (job.NeedMoreTransactions)
        {
            FdtList<TransactionRequest> requests = job.CreateTransactionRequests();
            // The requests go back with their responses, so the job can match each response to
            // what it asked.
            job.MapTransactionResponses(device.Answer(requests), requests);
        }
    }

    private static void Print(string what, MotionParameters parameters)
    {
        foreach (CipStructureOnlineParameter parameter in new[] { parameters.Limits, parameters.Homing })
        {
            // The members are different attribute types, each with its own Value property, so
            // dynamic resolves Value at run time.
            IEnumerable<object> values = parameter.Value.Members.Select(member => (object)((dynamic)member).Value);
            Console.WriteLine("{0,-10} {1,-7} = {2}{3}", what, parameter.Id, string.Join(", ", values),
                parameter.IsInsecure ? " (insecure: " + parameter.ErrorInfo + ")" : string.Empty);
        }
    }

    private class MotionParameters : CipOnlineParameterModel
    {
        /// <summary>
        /// The index ties each id to an attribute: id i maps to attribute i + 2, so limits is
        /// attribute 2 and homing is attribute 3.
        /// </summary>
        public static readonly string[] Ids = { "limits", "homing" };

        public MotionParameters(CipObject motion)
        {
            // InstanceAttributes[1] is attribute 2, because Main added the attributes in id order.
            Limits = Add(Ids[0], (CipStructureAttribute)motion.InstanceAttributes[1]);
            Homing = Add(Ids[1], (CipStructureAttribute)motion.InstanceAttributes[2]);
        }

        public CipStructureOnlineParameter Limits { get; private set; }

        public CipStructureOnlineParameter Homing { get; private set; }

        private CipStructureOnlineParameter Add(string id, CipStructureAttribute attribute)
        {
            // The parameter gets its own clone of the modeled attribute, used both as its default
            // and as its starting value.
            var defaultValue = (CipStructureAttribute)attribute.Clone();
            CipStructureOnlineParameter parameter = AddCipStructureParameter(id, new ResourceToken(), defaultValue, new ResourceToken(),
                true, true, true, true, false);
            parameter.Value = defaultValue;
            return parameter;
        }
    }

    private class MotionBusMapping : EipBusMappingModel
    {
        private readonly CipObject _motion;

        public MotionBusMapping(CipObject motion)
        {
            _motion = motion;
        }

        public override void SetupBusMapping()
        {
            for (int i = 0; i < MotionParameters.Ids.Length; i++)
            {
                var mapping = new CipParameterMapping<CipStructureAttribute>(MotionParameters.Ids[i],
                    CipBusMappingConverter.ConvertToCipStructureAttribute, CipBusMappingConverter.ConvertFromCipStructureAttribute);
                // Casting i + 2 gives attribute 2 for limits and attribute 3 for homing, the same
                // pairing MotionParameters uses.
                mapping.AttributeMappings.Add(new CipAttributeMapping((ushort)(i + 2), _motion, CipAttributeType.InstanceAttribute, Address,
                    _motion.InstanceGetServices, _motion.InstanceSetServices, 0, -1));
                ParameterMappings.Add(mapping);
            }
        }
    }
}
