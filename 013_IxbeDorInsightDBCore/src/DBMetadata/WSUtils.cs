/*
 * Static type helpers for web-service client code: they classify a type as a leaf value or a
 * collection, find a collection's element type, and compile client source into assembly bytes.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Microsoft.CSharp;
using System.Collections.Generic;
namespace IxbeDor.Insight.DBCore.DBMetadata
{
    public class WSUtils
    {
        /// <summary>
        /// Treats string, DateTime, decimal, every enum and XmlNode as leaf values alongside CLR
        /// primitives such as int and bool; XmlNode matches only exactly, not its subclasses.
        /// </summary>
        public static bool IsPrimitive(Type type)
        {
            if (type.Equals(typeof(string)))
                return true;
            if (type.Equals(typeof(DateTime)))
                return true;
            if (type.Equals(typeof(decimal)))
                return true;
            if (type.IsEnum)
                return true;
            if (type.Equals(typeof(XmlNode)))
                return true;
            return type.IsPrimitive;
        }
        public static Type GetListType(Type type, Assembly assembly)
        {
            // Array case: the element name is the full name with "[]" removed, so "Ns.Order[]"
            // looks up "Ns.Order" in the given assembly.
            if (type.FullName.IndexOf("[]") > 0)
            {
                string name = type.FullName.Replace("[]", "");
                Type ret = assembly.GetType(name);
                if (ret == null)
                {
                    // Falls back to the core library that defines string, so an element such as
                    // System.String is still found; null comes back if neither lookup succeeds.
                    Type temp = Assembly.GetAssembly("".GetType()).GetType(name);
                    if (temp != null) return temp;
                }
                return ret;
            }
            // A class deriving from List<Order> yields Order, the first generic argument of its
            // base type; any other type is returned unchanged.
            if (type.BaseType != null && type.BaseType.IsGenericType)
            {
                Type[] types = type.BaseType.GetGenericArguments();
                if (types.Length > 0) return types[0];
            }
            return type;
        }
        /// <summary>
        /// Compiles generated client code in memory. It throws with every compiler message,
        /// warnings included, when any error occurs; warnings alone do not throw.
        /// </summary>
        public static byte[] CompileSource(params string[] sourceFile)
        {
            var codeProvider = new CSharpCodeProvider();
            var cp = new CompilerParameters();
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Web.Services.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");
            cp.ReferencedAssemblies.Add("System.Data.dll");
            cp.ReferencedAssemblies.Add("System.Runtime.Serialization.dll");
            cp.ReferencedAssemblies.Add("System.IdentityModel.dll");
            cp.ReferencedAssemblies.Add("System.ServiceModel.dll");

            CompilerResults cr = codeProvider.CompileAssemblyFromSource(cp, sourceFile);
            var sb = new StringBuilder();
            if (cr.Errors.HasErrors)
            {
                foreach (CompilerError ce in cr.Errors)
                {
                    sb.AppendLine(ce.ErrorText);
                }
                throw new ApplicationException("Can`t compile code from wsdl." + sb);
            }
            else
            {
                // The compiled assembly is read from its temporary file and the file is then
                // deleted, so the caller receives only the bytes.
                var assemply = File.ReadAllBytes(cr.PathToAssembly);
                File.Delete(cr.PathToAssembly);
                return assemply;
            }


        }

        /// <summary>
        /// True for arrays and for types whose direct base type's full name starts with
        /// System.Collections.Generic.List; List&lt;T&gt; itself has object as base type and gives
        /// false.
        /// </summary>
        public static bool isArray(Type parameterType)
        {
            if (parameterType.IsArray) return true;
            if ((parameterType.BaseType != null) && parameterType.BaseType.FullName.StartsWith("System.Collections.Generic.List"))
                return true;
            return false;
        }
    }

}
