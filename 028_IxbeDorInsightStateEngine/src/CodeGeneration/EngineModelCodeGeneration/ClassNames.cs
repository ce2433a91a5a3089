/*
 * Builds the names used for generated model code. Each name is a fixed prefix followed by a Guid
 * rewritten with underscores in place of hyphens, and the process-step names also append the state
 * number. Because directory, assembly and namespace names all take the same archetype Guid text,
 * one archetype gets matching names for all three. GetFullClassName joins a class name onto that
 * namespace.
 */
using System;

namespace IxbeDor.Insight.StateEngine.CodeGeneration.EngineModelCodeGeneration
{
    internal class ClassNames
    {
        private static readonly string DirectoryPrefix = "Model_";
        private static readonly string AssemblyPrefix = "ModelAssembly_";
        private static readonly string NamespacePrefix = "IxbeDor.Insight.StateEngine.Model_";

        private static readonly string VariablePrefix = "Variable_";
        private static readonly string ArchetypeVariablesClassPrefix = "ArchetypeVariables_";
        private static readonly string NodeVariablesClassPrefix = "NodeVariables_";
        private static readonly string ProcessVariablesClassPrefix = "ProcessVariables_";

        private static readonly string EventTemplateClassPrefix = "EventTempalte_";

        private static readonly string StateMappingClassPrefix = "StateMapping_";

        /// <summary>
        /// Guid.ToString() gives the 36-character hyphenated form, for example
        /// 3f2a9c10-7b4e-4d21-9a6b-12c4e5f6a7b8 becomes 3f2a9c10_7b4e_4d21_9a6b_12c4e5f6a7b8. The
        /// result holds only letters, digits and underscores, and each prefix keeps a name from
        /// starting with a digit.
        /// </summary>
        public static string GuidAsString(Guid id)
        {
            return id.ToString().Replace('-', '_');
        }
        /// <summary>
        /// Example: process Guid text G and state 3 give StateMapping_G_StateNumber_3. The event
        /// template name uses the same suffix with its own prefix, so the two names for one step
        /// never clash.
        /// </summary>
        public static string CreateStateMappingClassName(Guid processId, int stateNumber)
        {
            return ClassNames.StateMappingClassPrefix + GuidAsString(processId) + "_StateNumber_" + stateNumber.ToString();
        }

        public static string CreateEventTemplateClassName(Guid processId, int stateNumber)
        {
            return EventTemplateClassPrefix + GuidAsString(processId) + "_StateNumber_" + stateNumber.ToString();
        }

        public static string GetAssemblyName(Guid archetypeId)
        {
            // Only the assembly name carries the .dll extension. GetDirectory and GetNamespace use
            // the same Guid text without it.
            return AssemblyPrefix + GuidAsString(archetypeId) + ".dll";
        }

        public static string GetDirectory(Guid archetypeId)
        {
            return DirectoryPrefix + GuidAsString(archetypeId);
        }

        public static string GetFullClassName(Guid archetypeId, string className)
        {
            return GetNamespace(archetypeId) + "." + className;
        }
        public static string GetNamespace(Guid archetypeId)
        {
            return NamespacePrefix + GuidAsString(archetypeId);
        }

        public static string GetArchetypeVariablesClassName(Guid id)
        {
            return ArchetypeVariablesClassPrefix + GuidAsString(id);
        }

        public static string GetNodeVariablesClassName(Guid id)
        {
            return NodeVariablesClassPrefix + GuidAsString(id);
        }

        public static string GetProcessVariablesClassName(Guid id)
        {
            return ProcessVariablesClassPrefix + GuidAsString(id);
        }

        public static string GetVariableName(Guid id)
        {
            return VariablePrefix + GuidAsString(id);
        }
    }
}
