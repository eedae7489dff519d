using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Ems.Activation
{
    /// <summary>
    /// Represents a <see cref="BulkActivationRequest"/> object.
    /// </summary>
    internal sealed record BulkActivationRequest
    {
        private BulkActivation bulkActivation;

        /// <summary>
        /// Gets or sets the bulk activation of the request.
        /// </summary>
        public BulkActivation BulkActivation
        {
            get =>this.bulkActivation;
            set => this.bulkActivation = value;
        }

        /// <summary>
        /// Creates an instance of <see cref="BulkActivationRequest"/> with the specified pkIds and machineId and a quantity of one.
        /// </summary>
        /// <param name="pkIds">The product key ids to activate.</param>        
        /// <param name="machineId">The machine id to lock the activation to.</param>
        /// <returns>The created <see cref="BulkActivationRequest"/>.</returns>
        public static BulkActivationRequest Create(IEnumerable<string> pkIds, string machineId)
        {
            // A quantity of 1 matches the default GroupActivationBuilder uses.
            return Create(pkIds, machineId, 1);
        }

        /// <summary>
        /// Creates a <see cref="BulkActivationRequest"/> with the specified pkIds and machineId.
        /// </summary>
        /// <param name="pkIds">The product key ids to activate.</param>
        /// <param name="machineId">The machine id to lock the activation to.</param>
        /// <param name="quantity">The quantity to activate for each product key.</param>
        /// <returns>The created <see cref="BulkActivationRequest"/>.</returns>
        public static BulkActivationRequest Create(IEnumerable<string> pkIds, string machineId, int quantity)
        {
            var bulkActivation = new BulkActivation();
            var associatedAttribute = new AssociatedAttribute()
            {
                Name = "PRIMARY_1_INFO",
                Value = machineId,
                Mandatory = true
            };
            // The machine id is always locked with criterion "1004" under PRIMARY_1, and the
            // associated info is marked mandatory.
            bulkActivation.ActivationAttributes.ActivationAttribute.Add(new ActivationAttribute()
            {
                Name = "PRIMARY_1_CRITERIA",
                Value = "1004",
                AssociatedAttribute = associatedAttribute
            });
            // Every product key gets the same quantity. Duplicate ids are added twice, and an
            // empty list yields a request with no product keys.
            foreach (var n in pkIds)
            {
                bulkActivation.ActivationProductKeys.ActivationProductKey.Add(new ActivationProductKey()
                {
                    ActivationQuantity = quantity,
                    PkId = n
                });
            }

            return new BulkActivationRequest
            {
                BulkActivation = bulkActivation,
            };
        }

        /// <summary>
        /// Returns the string representation of this <see cref="BulkActivationRequest"/>.
        /// </summary>
        /// <returns>The string represenation of this <see cref="BulkActivationRequest"/>.</returns>
        public override string ToString()
        {        
            // The body relies on BulkActivation.ToString producing the XML, and it is placed
            // directly after the declaration. A null BulkActivation leaves only the declaration.
            var retVal =
                $@"<?xml version=""1.0"" encoding=""UTF-8""?>{BulkActivation}";

            return retVal;
        }
    }
}
