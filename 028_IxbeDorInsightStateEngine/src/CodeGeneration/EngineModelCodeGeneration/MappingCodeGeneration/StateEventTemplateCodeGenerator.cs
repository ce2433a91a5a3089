/*
 * Produces C# source text for one event template class per process step and returns it as a pair
 * of the class name and that source. CreateEventTemplateClass fills the class template through
 * string.Format with the name from ClassNames, the constructor parameters, the base constructor
 * arguments, the constructor body and a member block. The member block holds fields, an Equals
 * override and an optional GetHashCode override. Doubled braces in the templates are escapes that
 * string.Format turns into single braces. The <NamespaceTag> marker passes through this code
 * unchanged.
 */
using IxbeDor.Insight.DataDefs;
using System;
using System.Text;
using IxbeDor.Insight.DataDefs.Process;
using System.Collections.Generic;

namespace IxbeDor.Insight.StateEngine.CodeGeneration.EngineModelCodeGeneration.MappingCodeGeneration
{
    public class StateEventTemplateCodeGenerator
    {
        private static readonly string CtorParamVariablePrefix = "variable_";

        /// <summary>
        /// Slot 0 is the class and constructor name, and slot 1 is the constructor parameter list.
        /// Slot 2 holds the items of the object array handed to the EventTemplate base constructor
        /// along with false. Slot 3 is the constructor body and slot 4 the member block.
        /// </summary>
        private static readonly string StateEventTemplateClassTemplate = @"
using System;
using IxbeDor.Insight.StateEngine.Mapping.EventKey;

<NamespaceTag>
{{
    public class {0} : EventTemplate
    {{
        public {0}( {1} ) : base(new object[] {{ {2} }}, false )
        {{
            {3}
        }}
        {4}
    }}
}}
";

        private static readonly string GetHashCodeMethodTemplate = @"        
        public override int GetHashCode()
        {{
            return {0};
        }}
";

        /// <summary>
        /// Slot 0 names the type for the as-cast, so the generated Equals returns false for null or
        /// any other type. Slot 1 is the boolean expression returned when the cast succeeds.
        /// </summary>
        private static readonly string EqualsMethodTemplate = @"        
        public override bool Equals(object obj)        
        {{
            {0} template = obj as {0};
            if(template != null)
            {{
                return {1}; 
            }}
            else
            {{
                return false;
            }}
        }}
";

        private static string CreateEqualsMethod(Guid processId, ProcessStep state)
        {
            string className = ClassNames.CreateEventTemplateClassName(processId, state.Number);

            StringBuilder eqaulty = new StringBuilder();
            
            // Stays "true" unless the builder holds text, so the emitted Equals then accepts every
            // instance of the same class.
            string returnStatement = "true";
            if(eqaulty.Length > 0)
            {
                returnStatement = eqaulty.ToString();
            }

            return string.Format(EqualsMethodTemplate, className, returnStatement);
        }

        private static string CreateGetHashCodeMethod(ProcessStep state)
        {
            StringBuilder fieldHashing = new StringBuilder();
            // With nothing to hash, no GetHashCode override is emitted at all, which avoids a
            // return statement with an empty expression that would not compile.
            if(fieldHashing.Length == 0)
            {
                return string.Empty;
            }

            return string.Format(GetHashCodeMethodTemplate, fieldHashing.ToString());
        }

        private static string CreateFields(ProcessStep state)
        {            
            StringBuilder fields = new StringBuilder();
            return fields.ToString();
        }

        /// <summary>
        /// Gives variable_ plus the underscored Guid, lower-case and so distinct from the Variable_
        /// names ClassNames builds.
        /// </summary>
        private static string GetCtorParamVariableName(Guid id)
        {
            return CtorParamVariablePrefix + ClassNames.GuidAsString(id);
        }

        private static string CreateBaseCtorParams(ProcessStep state)
        {
            StringBuilder baseCtorParams = new StringBuilder();            
            return baseCtorParams.ToString();
        }

        private static string CreateCtorParams(ProcessStep state)
        {
            StringBuilder ctorParams = new StringBuilder();            
            return ctorParams.ToString();
        }

        private static string CreateCtorBody(ProcessStep state)
        {
            StringBuilder ctorParams = new StringBuilder();     
            return ctorParams.ToString();
        }

        public static KeyValuePair<string,string> CreateEventTemplateClass(Guid processId, ProcessStep state)
        {
            // This must equal the name CreateEqualsMethod derives from the same processId and
            // state.Number, because the generated Equals casts to it.
            string className = ClassNames.CreateEventTemplateClassName(processId, state.Number);
            string baseCtorParams = CreateBaseCtorParams(state);
            string ctorParameters = CreateCtorParams(state);
            string ctoBody = CreateCtorBody(state);

            // Fields come first, then Equals, then GetHashCode; together they fill slot 4 of the
            // class template.
            StringBuilder fields = new StringBuilder(CreateFields(state));
            fields.Append(CreateEqualsMethod(processId, state));
            fields.Append(CreateGetHashCodeMethod(state));

            // The key is the bare class name without any namespace; GetFullClassName supplies the
            // qualified form.
            return new KeyValuePair<string,string>(className, string.Format(StateEventTemplateClassTemplate, className, ctorParameters, 
                baseCtorParams, ctoBody, fields));
        }
    }
}
