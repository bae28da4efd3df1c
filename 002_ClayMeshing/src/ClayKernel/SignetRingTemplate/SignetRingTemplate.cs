/*
 * Defines the data contract for a named template that holds a list of named integer arrays,
 * written under the element names MeshTemplate and MeshTemplateParameters. Both classes implement
 * IExtensibleDataObject, so elements the contract doesn't know are kept in ExtensionData and
 * written back out on the next serialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ClayKernel.SignetRingTemplate
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Clayoo.Kernel.SubD.Tools", Name = "MeshTemplate")]
    internal class SignetRingTemplate : IExtensibleDataObject
    {
        [DataMember(Name = "Name")]
        public string Name;

        [DataMember(Name = "Parameters")]
        public SignetRingTemplateParameters[] Items;

        /// <summary>
        ///     For internal use only
        /// </summary>
        private ExtensionDataObject extensionData;

        public SignetRingTemplate()
        {
        }

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionData; }

            set { this.extensionData = value; }
        }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Clayoo.Kernel.SubD.Tools", Name = "MeshTemplateParameters")]
    internal class SignetRingTemplateParameters : IExtensibleDataObject
    {
        [DataMember(Name = "Name")]
        public string Name;

        /// <summary>
        /// The serializer matches this element name, not the field name, so changing the string
        /// changes the stored format.
        /// </summary>
        [DataMember(Name = "VerticesIndexs")]
        public int[] Values;

        /// <summary>
        ///     For internal use only
        /// </summary>
        private ExtensionDataObject extensionData;

        /// <summary>
        /// ToArray copies the values, so later changes to the source sequence don't reach Values,
        /// and a null sequence throws.
        /// </summary>
        public SignetRingTemplateParameters(string name, IEnumerable<int> values)
        {
            this.Name = name;
            this.Values = values.ToArray();
        }

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionData; }

            set { this.extensionData = value; }
        }
    }
}
