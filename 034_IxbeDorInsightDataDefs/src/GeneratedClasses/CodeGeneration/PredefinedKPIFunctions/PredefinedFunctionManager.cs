/*
 * Builds a name-to-method lookup over the public static methods of PredefinedFunctions by
 * reflection and answers questions about those functions from their parameters and attributes. One
 * shared instance is created on first use of Instance, and every query, whether static, instance
 * or through IPredefinedFunctionManager, reads the same map. Unknown names give an empty list from
 * GetArgumentNames but an ArgumentException from the type-kind, description and browsable lookups.
 */
namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.PredefinedKPIFunctions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.Annotations;

    /// <summary>
    /// Manager for predefined functions
    /// </summary>
    [Serializable]
    public class PredefinedFunctionManager : IPredefinedFunctionManager
    {
        /// <summary>
        /// Static instance
        /// </summary>
        private static PredefinedFunctionManager _instance;

        /// <summary>
        /// Methods map
        /// </summary>
        private readonly Dictionary<string, MethodInfo> _methodsMap;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static PredefinedFunctionManager Instance
        {
            get
            {
                // The instance is created lazily on first access and reused afterwards, so the
                // reflection scan normally runs only once.
                if (_instance == null)
                {
                    _instance = new PredefinedFunctionManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="PredefinedFunctionManager"/> class from being created.
        /// </summary>
        private PredefinedFunctionManager()
        {
            // Only public static members are taken, but this can include fields, properties and
            // nested types, so the array length is just an upper bound for the dictionary
            // capacity.
            MemberInfo[] members = typeof(PredefinedFunctions).GetMembers(BindingFlags.Static | BindingFlags.Public);
            this._methodsMap = new Dictionary<string, MethodInfo>(members.Length);

            foreach (MemberInfo member in members)
            {
                // Non-method members are skipped so that only callable functions become map
                // entries.
                if (member.MemberType != MemberTypes.Method)
                {
                    continue;
                }
                MethodInfo methodInfo = (MethodInfo)member;
                // The indexer is used instead of Add, so overloads sharing a name do not throw; a
                // later overload replaces an earlier one, leaving exactly one MethodInfo per name.
                this._methodsMap[methodInfo.Name] = methodInfo;
            }
        }

        /// <summary>
        /// Gets available methods
        /// </summary>
        /// <returns></returns>
        public static List<string> GetMethods()
        {
            // A new list is returned, so callers can change it without touching the map.
            return new List<string>(Instance._methodsMap.Keys);
        }

        /// <summary>
        /// The explicit interface members forward to the static methods, so interface callers and
        /// static callers see the same results.
        /// </summary>
        List<string> IPredefinedFunctionManager.GetArgumentNames(string functionName, out bool isArray, out string arrayItemName)
        {
            return PredefinedFunctionManager.GetArgumentNames(functionName, out isArray, out arrayItemName);
        }

        List<string> IPredefinedFunctionManager.GetMethods()
        {
            return PredefinedFunctionManager.GetMethods();
        }

        /// <summary>
        /// Gets argument names
        /// </summary>
        /// <param name="functionName">Function name</param>
        /// <param name="isArray">Flag indicating if a parameter of the function is an array</param>
        /// <param name="arrayItemName">Name of the array item</param>
        /// <returns>Argument names</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public static List<string> GetArgumentNames(string functionName, out bool isArray, out string arrayItemName)
        {
            // The outputs are preset so that an unknown function name returns an empty list with
            // isArray false and arrayItemName empty, instead of throwing.
            List<string> methodList = new List<string>();
            arrayItemName = string.Empty;
            isArray = false;
            // Dictionary.ContainsKey throws ArgumentNullException for a null name, so null is not
            // treated as unknown here.
            if (Instance._methodsMap.ContainsKey(functionName))
            {
                MethodInfo methodInfo = Instance._methodsMap[functionName];
                ParameterInfo[] parameters = methodInfo.GetParameters();
                arrayItemName = string.Empty;
                foreach (ParameterInfo parameterInfo in parameters)
                {
                    // An array parameter is shown as "..." in the list. For example, (string unit,
                    // double[] values) gives ["unit", "..."], isArray true and arrayItemName
                    // "values"; with several array parameters, arrayItemName holds the last one's
                    // name.
                    if (parameterInfo.ParameterType.IsArray)
                    {
                        isArray = true;
                        arrayItemName = parameterInfo.Name;
                        methodList.Add("...");
                    }
                    else
                    {
                        methodList.Add(parameterInfo.Name);
                    }
                }
            }

            return methodList;
        }

        /// <summary>
        /// Gets function type kind
        /// </summary>
        /// <param name="functionName">Function name</param>
        /// <returns>Function type kind</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public ETypeKind GetFunctionTypeKind([NotNull] string functionName)
        {
            // Unlike GetArgumentNames, these attribute lookups reject null and unknown names with
            // exceptions rather than returning a default.
            if (functionName == null)
            {
                throw new ArgumentNullException("functionName");
            }

            if (!this._methodsMap.ContainsKey(functionName))
            {
                throw new ArgumentException(string.Format("Can not find such predefined method: '{0}'", functionName), "functionName");
            }

            MethodInfo methodInfo = this._methodsMap[functionName];
            // Passing false means only attributes declared directly on the method are read.
            ExpressionTypeKindAttribute[] attributes = (ExpressionTypeKindAttribute[])methodInfo.GetCustomAttributes(typeof(ExpressionTypeKindAttribute), false);
            // If several attributes are present, only the first one returned is used.
            ExpressionTypeKindAttribute defaultValueAttribute = attributes.FirstOrDefault();
            if (defaultValueAttribute != null)
            {
                return defaultValueAttribute.TypeKind;
            }

            // A method without the attribute reports the enum's default value, which is its zero
            // member.
            return default(ETypeKind);
        }

        /// <summary>
        /// Return the Description of this field.
        /// </summary>
        /// <param name="functionName">Function name</param>
        /// <returns>
        /// Returns System.String of this field that was applied to this field.
        /// </returns>
        [CanBeNull]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public string GetFunctionDescription([NotNull] string functionName)
        {
            if (functionName == null)
            {
                throw new ArgumentNullException("functionName");
            }

            if (!this._methodsMap.ContainsKey(functionName))
            {
                throw new ArgumentException(string.Format("Can not find such predefined method: '{0}'", functionName), "functionName");
            }

            MethodInfo methodInfo = this._methodsMap[functionName];
            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])methodInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            DescriptionAttribute defaultValueAttribute = attributes.FirstOrDefault();
            // Null means the method has no DescriptionAttribute, which matches the CanBeNull
            // marking on this method.
            return defaultValueAttribute != null ? defaultValueAttribute.Description : null;
        }

        /// <summary>
        /// Method to check an function is browsable or not
        /// </summary>
        /// <param name="functionName">Function name.</param>
        /// <returns>boolean indicates function is browsable or not</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public bool IsFuctionBrowsable([NotNull] string functionName)
        {
            if (functionName == null)
            {
                throw new ArgumentNullException("functionName");
            }

            if (!this._methodsMap.ContainsKey(functionName))
            {
                throw new ArgumentException(string.Format("Can not find such predefined method: '{0}'", functionName), "functionName");
            }

            MethodInfo methodInfo = this._methodsMap[functionName];
            BrowsableAttribute[] attributes =
                (BrowsableAttribute[])methodInfo.GetCustomAttributes(typeof(BrowsableAttribute), false);
            BrowsableAttribute defaultValueAttribute = attributes.FirstOrDefault();
            // A function counts as browsable unless it explicitly carries [Browsable(false)], so
            // methods with no attribute are listed.
            return defaultValueAttribute == null || defaultValueAttribute.Browsable;
        }
    }
}
