/*
 * Describes one option by name, description, value type and supporting products, and sets or reads
 * its value on an OptionsCache.
 */
using System;

namespace OutsideIn.Options
{
    public interface Option
    {
        string Name { get; }

        string Description { get; }

        Type DataType { get; }

        OutsideInProducts SupportingProducts { get; }
        
        void Set(OptionsCache exporter, object objValue);

        object Get(OptionsCache exporter);
    }
}
