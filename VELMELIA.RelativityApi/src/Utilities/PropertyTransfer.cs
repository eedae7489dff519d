/*
 * Copies values from a settings object onto a Relativity job settings object by reflection,
 * matching public properties by name without regard to case. Three marker attributes steer it:
 * Ignore skips a property, Required makes a null value an error, and CopyToPropertyName sends the
 * value to a differently named target. Null values are skipped, so the target keeps its existing
 * value. Enum values are converted by number between the two enum types. A type mismatch or a
 * failing setter is logged and thrown as RelativityApiException.
 */
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Common;
using System;
using System.Linq;
using System.Reflection;

namespace VELMELIA.RelativityApi.Utilities
{
    public static class PropertyTransfer
    {
        public static void CopyProperties(object fromObject, object toObject)
        {
            if (fromObject == null || toObject == null)
            {
                var message = "Neither fromObject nor toObject can be null";
                Log.Error(message);
                throw new RelativityApiException(message);
            }

            // Two source properties that map to one target, such as names differing only in case,
            // both write it in the order GetProperties returns them.
            var fromProperties = fromObject.GetType().GetProperties();
            var toProperties = toObject.GetType().GetProperties();

            foreach (var fromProp in fromProperties)
            {
                if (!Attribute.IsDefined(fromProp, typeof(IgnoreAttribute)))
                {
                    var fromRequired = Attribute.IsDefined(fromProp, typeof(RequiredAttribute));

                    var value = fromProp.GetValue(fromObject);

                    // Only null counts as unset, so Required has an effect only on reference or
                    // Nullable properties; a plain int or bool always passes.
                    if (fromRequired && value == null)
                    {
                        var requiredException = new RelativityApiException($"Required property {fromProp.Name} was not set");
                        Log.Error(requiredException.ToLogMessage());
                        throw requiredException;
                    }

                    var toObjectPropName = fromProp.Name;
                    // Example: WorkspaceArtifactId carries CopyToPropertyName("CaseArtifactId"),
                    // so its value goes to the target's CaseArtifactId property.
                    if (Attribute.IsDefined(fromProp, typeof(CopyToPropertyNameAttribute)))
                    {
                        var copyToPropName = Attribute
                            .GetCustomAttributes(fromProp)
                            .FirstOrDefault(attr => attr.GetType().Equals(typeof(CopyToPropertyNameAttribute)));

                        // IsDefined also matches subclasses of the attribute, but this lookup
                        // wants the exact type, so a subclass falls back to the property's own
                        // name.
                        if (copyToPropName != null)
                        {
                            toObjectPropName = ((CopyToPropertyNameAttribute)copyToPropName).Value;
                        }
                    }

                    var toProp = toProperties.FirstOrDefault(rp => rp.Name.Equals(toObjectPropName, StringComparison.InvariantCultureIgnoreCase));

                    // A missing target only logs a warning. This check runs before the null check,
                    // so the warning appears even for unset optional properties.
                    if (toProp == null)
                    {
                        Log.Warning("Warning: Property " + fromProp.Name + " did not have a corresponding named property in the Relativity job settings. Set the CopyToPropertyName attribute on the fromObject property if its name isn't the same as the toObject property");
                        continue;
                    }

                    if (value == null)
                    {
                        continue;
                    }

                    // Unwrapping Nullable lets an int? source feed an int target and the reverse;
                    // a null value never reaches this point.
                    var actualFromPropType = Nullable.GetUnderlyingType(fromProp.PropertyType) ?? fromProp.PropertyType;
                    var targetToPropType = Nullable.GetUnderlyingType(toProp.PropertyType) ?? toProp.PropertyType;

                    // Any two enum types pass this check, even if their members differ.
                    if (!(targetToPropType.IsAssignableFrom(actualFromPropType)) && !(targetToPropType.IsEnum && actualFromPropType.IsEnum))
                    {
                        var message = "Error: Property " + fromProp.Name + " did not have a corresponding property of the correct type in the Relativity job settings.";
                        Log.Error(message);
                        throw new RelativityApiException(message);
                    }

                    try
                    {
                        if (actualFromPropType.IsEnum)
                        {
                            // Enum.ToObject maps by numeric value. A source member with value 2
                            // becomes the target member with value 2, or an unnamed value 2 if the
                            // target has none.
                            toProp.SetValue(toObject, Enum.ToObject(targetToPropType, value));
                        }
                        else
                        {
                            toProp.SetValue(toObject, value);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Setter failures, including conversion errors from SetValue, are wrapped
                        // with the original exception as the inner exception.
                        var message = "Error setting property on copyto object";
                        Log.Error(message + ": " + ex.ToLogMessage());
                        throw new RelativityApiException(message, ex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks a property that CopyProperties refuses to pass on while it is null, throwing instead.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {

    }

    /// <summary>
    /// Marks a property that CopyProperties skips entirely: it is neither read, checked nor copied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {

    }

    /// <summary>
    /// Names the target property to write instead of the source property's own name; the target is
    /// still matched ignoring case.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CopyToPropertyNameAttribute : Attribute
    {
        public CopyToPropertyNameAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
