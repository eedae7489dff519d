/*
 * Turns a property lambda such as x => x.Name into its PropertyInfo, and rejects lambdas that are
 * not a direct property access on TSource.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace VELMELIA.GenUtils.Util
{
    public class Expressions
    {
        public static PropertyInfo GetPropertyInfoFromExpression<TSource, TProperty>(Expression<Func<TSource, TProperty>> propertyLambda)
        {
            var type = typeof(TSource);

            // The body must be a member access. A method call body such as x => x.GetName() fails
            // here, and so does a body wrapped in a conversion.
            var member = propertyLambda.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException($"Expression '{propertyLambda}' refers to a method, not a property.");
            }

            var propInfo = member.Member as PropertyInfo;
            if (propInfo == null)
            {
                throw new ArgumentException($"Expression '{propertyLambda}' refers to a field, not a property.");
            }

            // Accepts a property reflected from TSource itself or from one of its base classes.
            if (type != propInfo.ReflectedType && !type.IsSubclassOf(propInfo.ReflectedType))
            {
                throw new ArgumentException(
                    $"Expression '{propertyLambda}' refers to a property that is not from type {type}.");
            }

            return propInfo;
        }
    }
}
