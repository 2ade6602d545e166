/*
 * Checks how CipObject keeps its class and instance services, and how CipAttributeMapping ties one
 * attribute of such an object to an address and a bit range. Each test builds a fresh object with
 * CreateObject, because the mapping constructor checks the requested services against the services
 * and attribute lists set up there. A bit length of -1 in a mapping means the whole attribute,
 * sized from the attribute's data type.
 */
using Fdt;
using Fdt.Cip;
using Xunit;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.ParameterMapping;
using static Fdt.Communication.Cip.CipTransactionRequest.ServiceCodes;

namespace Zallanex.CIPLibrary.Tests
{
    public class ObjectModelTests
    {
        private static readonly ObjectAddress Address = new ObjectAddress { OId = new OId { Class = 0x64, Instance = 1 } };

        /// <summary>
        /// Class 0x64 gets a 16-bit UINT class attribute 1 and a 32-bit UDINT instance attribute 1.
        /// The class GetAttributesAll structure lists the class attributes, and no class set
        /// services are configured.
        /// </summary>
        private static CipObject CreateObject()
        {
            var cipObject = new CipObject(0x64);
            cipObject.ClassAttributes.Add(new CipUIntAttribute(1, CipAttributeType.ClassAttribute, CipAttributeAccessRule.Get));
            cipObject.InstanceAttributes.Add(new CipUDIntAttribute(1, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet));
            cipObject.StructureOfClassGetAttributesAll.AddRange(cipObject.ClassAttributes);
            cipObject.SetClassGetServices(new[] { GetAttributesAll });
            cipObject.SetInstanceGetServices(new[] { GetAttributeSingle, GetAttributeList });
            cipObject.SetInstanceSetServices(new[] { SetAttributeSingle });
            return cipObject;
        }

        [Fact]
        public void AttributeMappingTakesTheWholeAttributeOfItsTypeForMinusOne()
        {
            CipObject cipObject = CreateObject();

            // The last two arguments are the start bit and the bit length. Here -1 asks for the
            // full attribute, so this UDINT mapping spans 32 bits, or 4 bytes.
            var instanceMapping = new CipAttributeMapping(1, cipObject, CipAttributeType.InstanceAttribute, Address,
                new[] { GetAttributeSingle }, new[] { SetAttributeSingle }, 0, -1);
            // A class mapping may pass an empty set-service list, and its -1 length resolves to
            // the 16 bits of the class UINT.
            var classMapping = new CipAttributeMapping(1, cipObject, CipAttributeType.ClassAttribute, Address,
                new[] { GetAttributesAll }, new Fdt.Communication.Cip.CipTransactionRequest.ServiceCodes[0], 0, -1);

            Assert.Equal(32, instanceMapping.BitLength);
            Assert.Equal(4, instanceMapping.GetByteLength());
            Assert.Equal(16, classMapping.BitLength);
            // Both getters return the object's own collections rather than copies, so the mapping
            // and the object share them.
            Assert.Same(cipObject.StructureOfClassGetAttributesAll, classMapping.GetStructureOfGetAttributesAll());
            Assert.Same(cipObject.InstanceAttributes, instanceMapping.GetCipObjectAttributes());
        }

        [Fact]
        public void ObjectServicesRefuseServicesOfTheOtherKind()
        {
            CipObject cipObject = CreateObject();

            // Each setter checks the kind of service. A set service in a get list, or a get
            // service in a set list, is refused with FdtInvalidValueException.
            Assert.Throws<FdtInvalidValueException>(() => cipObject.SetInstanceGetServices(new[] { SetAttributeSingle }));
            Assert.Throws<FdtInvalidValueException>(() => cipObject.SetClassSetServices(new[] { GetAttributesAll }));
            // The refused call leaves the instance get services from CreateObject in place.
            Assert.Equal(new[] { GetAttributeSingle, GetAttributeList }, cipObject.InstanceGetServices);
        }

        [Fact]
        public void AttributeMappingRefusesServicesTheObjectDoesNotOffer()
        {
            CipObject cipObject = CreateObject();

            // The instance mapping asks for GetAttributesAll, which the instance get services do
            // not include.
            Assert.Throws<FdtInvalidValueException>(() => new CipAttributeMapping(1, cipObject, CipAttributeType.InstanceAttribute, Address,
                new[] { GetAttributesAll }, new[] { SetAttributeSingle }, 0, -1));
            // GetAttributesAll is offered at class level, but no class set services were
            // configured, so the requested SetAttributeSingle has no match.
            Assert.Throws<FdtInvalidValueException>(() => new CipAttributeMapping(1, cipObject, CipAttributeType.ClassAttribute, Address,
                new[] { GetAttributesAll }, new[] { SetAttributeSingle }, 0, -1));
        }

        [Fact]
        public void AttributeMappingsAreEqualByAttributeAddressAndBits()
        {
            CipObject cipObject = CreateObject();
            var other = new ObjectAddress { OId = new OId { Class = 0x64, Instance = 2 } };

            var mapping = new CipAttributeMapping(1, cipObject, CipAttributeType.InstanceAttribute, Address, new[] { GetAttributeSingle }, new[] { SetAttributeSingle }, 8, 8);

            // Equality ignores the service lists. It compares the attribute, the address by value
            // (a clone counts as equal) and the bit range.
            Assert.True(mapping.Equals(new CipAttributeMapping(1, cipObject, CipAttributeType.InstanceAttribute, Address.Clone(), new[] { GetAttributeList }, new[] { SetAttributeSingle }, 8, 8)));
            Assert.False(mapping.Equals(new CipAttributeMapping(1, cipObject, CipAttributeType.InstanceAttribute, other, new[] { GetAttributeSingle }, new[] { SetAttributeSingle }, 8, 8)));
            // Only the start bit differs here, 0 against 8, and that alone makes the mappings
            // unequal.
            Assert.False(mapping.Equals(new CipAttributeMapping(1, cipObject, CipAttributeType.InstanceAttribute, Address, new[] { GetAttributeSingle }, new[] { SetAttributeSingle }, 0, 8)));
        }
    }
}
