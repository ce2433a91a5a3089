/*
 * Attribute holding one Type, given to its constructor, that the proxy classes use to name the
 * proxy type for a property.
 */
using System;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    public class PropertyGridProxy : Attribute
    {
        #region properties
        public Type Type { get; set; }

        #endregion

        public PropertyGridProxy(Type type)
        {
            Type = type;
        }
    }
}
