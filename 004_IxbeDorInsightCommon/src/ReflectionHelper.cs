/*
 * Uses property lambdas to read an attribute from a property and to assign a property's value
 * through reflection.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxbeDor.Insight.Common.Annotations;

namespace IxbeDor.Insight.Common
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Expects a body boxed to object, as x =&gt; x.Prop produces for a value-type property. A
        /// reference-type property has no Convert node, so the cast to UnaryExpression throws.
        /// Returns null when the attribute is absent.
        /// </summary>
        public static AttrType GetAttribute<T, AttrType>(Expression<Func<T, object>> prop) where AttrType: Attribute
        {
            UnaryExpression unaryExpression = (UnaryExpression) prop.Body;
            MemberExpression memberExpression = (MemberExpression) unaryExpression.Operand;
            return (AttrType)memberExpression.Member.GetCustomAttributes(typeof(AttrType), true).FirstOrDefault();
        }
    
        /// <summary>
        /// The body must be a direct property access, or a cast throws.
        /// </summary>
        public static void SetValue<TObj, TValue>([NotNull]this Expression<Func<TObj, TValue>> propertyExpression, TObj obj, TValue value)
        {
            if (propertyExpression == null)
                throw new ArgumentNullException("propertyExpression");

            MemberExpression memberExpression = (MemberExpression)propertyExpression.Body;
            PropertyInfo propertyInfo = (PropertyInfo)memberExpression.Member;

            propertyInfo.SetValue(obj, value, null);
        }
    }
}
