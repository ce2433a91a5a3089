/*
 * Builds metadata for a web service rather than a SQL database: GetMetaData generates client stub
 * source for the connection, compiles and loads it, and turns each proxy method into a table.
 * FindStructure picks proxy classes by base type and walks each method's parameters and return
 * type, while InsertField and AddPrimitiveType recurse through nested properties, fields and
 * arrays to produce leaf columns. The generated source and proxy type name are stored in the
 * connection's AdditionObject. The SQL-style table listing and field lookup calls throw
 * NotSupportedException.
 */
namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using System.ServiceModel;
    using System.Web.Services.Protocols;
    using System.Xml;

    using log4net;

    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.DBMetadata;

    public class WSSchema : IDataBaseSchema, INotSQLSchema
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(WSSchema));

        public string[] GetDataBaseTableNames(ConnectionInformation connectionInfo, List<string> schemas, bool getViews, IDbTransaction transatcion)
        {
            throw new NotSupportedException();
        }

        public string[] GetDataBaseTableNames(string tableMask, ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            throw new NotSupportedException();
        }

        public string[] GetDataBaseSchemas(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return new[] { "WS" };
        }

        public DBTable GetTableFields(ConnectionInformation connectionInfo, string tableName, IDbTransaction transaction, string owner = null)
        {
            throw new NotSupportedException();
        }

        public List<DBTable> GetTables(ConnectionInformation connectionInfo, string[] schemas, IDbTransaction transaction, bool useView = true)
        {
            throw new NotSupportedException();
        }

        public List<DBTable> GetMetaData(ConnectionInformation connectionInfo)
        {
            // The stub source depends on the connection and its authorization object; the same
            // source text is kept in AdditionObject below.
            string templateUrlCode = WSStubGenerator.GenerateCode(connectionInfo, connectionInfo.AutorizationAdditionObject);
            byte[] bytes = WSUtils.CompileSource(new string[] { templateUrlCode });
            string typeName;
            // typeName comes back empty and the list empty if no proxy type is found in the
            // compiled assembly.
            var tables = FindStructure(Assembly.Load(bytes), out typeName);
            // A certificate is appended as a third element only when the authorization object
            // exists and carries a non-empty one; otherwise the array has two elements.
            if (connectionInfo.AutorizationAdditionObject != null && !string.IsNullOrEmpty(connectionInfo.AutorizationAdditionObject.Certificate))
            {
                connectionInfo.AdditionObject = new[] { templateUrlCode, typeName, connectionInfo.AutorizationAdditionObject.Certificate };
            }
            else
            {
                connectionInfo.AdditionObject = new[] { templateUrlCode, typeName };
            }
            return tables;
        }

        private List<DBTable> FindStructure(Assembly assembly, out string typeName)
        {
            var res = new List<DBTable>();
            typeName = "";
            foreach (Type type in assembly.GetTypes())
            {
                // A proxy class is one deriving directly from SoapHttpClientProtocol or from a
                // ClientBase generic; indirect subclasses are not matched. When several match,
                // typeName ends as the last one's full name.
                if (type != null && type.BaseType != null && (type.BaseType.Equals(typeof(SoapHttpClientProtocol)) || type.BaseType.FullName.StartsWith("System.ServiceModel.ClientBase")))
                {
                    typeName = type.FullName;
                    foreach (MethodInfo methodInfo in type.GetMethods())
                    {
                        try
                        {
                            // Only methods declared on the proxy itself with a non-void return
                            // become tables, which drops inherited base-class members and void
                            // methods.
                            if (methodInfo.DeclaringType.Equals(type) && !methodInfo.ReturnType.Equals(typeof(void)))
                            {
                                WSDBTable table = new WSDBTable(methodInfo.Name);
                                _log.Debug("Method name=" + methodInfo.Name);
                                // The table itself stands for the output side; each parameter gets
                                // its own input item numbered by position from 0.
                                table.ParameterType = EWSParameterType.Out;
                                int position = 0;
                                foreach (var paramenterInfo in methodInfo.GetParameters())
                                {
                                    Type parameterType = paramenterInfo.ParameterType;
                                    string name = paramenterInfo.Name;
                                    WSDBItem element = new WSDBItem(EWSParameterType.In, position++);
                                    // A new set per parameter keeps types recorded while
                                    // flattening one parameter from cutting off fields of another.
                                    HashSet<Type> set = new HashSet<Type>();
                                    InsertField(parameterType, name, table, element, assembly, parameterType, "In", parameterType.Name + "." + name, 0, set);
                                }
                                table.Type = methodInfo.ReturnType;
                                HashSet<Type> set2 = new HashSet<Type>();
                                // The return value is flattened with the table as both target and
                                // type-path holder and with no prefix, so its columns carry no
                                // "(In)" suffix.
                                InsertField(methodInfo.ReturnType, table.Name, table, table, assembly, methodInfo.ReturnType, null, methodInfo.ReturnType.Name, 0, set2);
                                res.Add(table);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A method that fails to flatten is logged and skipped; the remaining
                            // methods still become tables.
                            _log.Warn("Can`t collect information about method " + methodInfo.Name, ex);
                        }
                    }
                }
            }
            return res;
        }

        private void InsertField(Type parameterType, string name, DBItemsList record, IWSItem element, Assembly assembly, Type type, string prefix, string s, int level, HashSet<Type> set)
        {
            // DataSet parameters and members are dropped entirely and produce no column.
            if (this.SkipType(parameterType))
            {
                return;
            }
            // Returns when parameterType is already in the set; the set is then given the type
            // argument, which for nested members is their declaring type.
            if (set.Contains(parameterType))
            {
                return;
            }
            set.Add(type);
            DBItemsList dbItemsList = record;
            if (WSUtils.isArray(parameterType))
            {
                // Arrays become a nested list named from the containing type, member name and
                // prefix, e.g. type Request, name Items, prefix "In" gives "Request.Items(In)".
                string listName = type.Name + "." + name + (string.IsNullOrEmpty(prefix) ? "" : ("(" + prefix + ")"));
                dbItemsList = new WSDBItemsList(listName, listName);
                ((IWSItem)dbItemsList).ParameterType = element.ParameterType;
                ((IWSItem)dbItemsList).Type = parameterType;
                ((IWSItem)dbItemsList).TypePath.AddRange(element.TypePath);
                record.Columns.Add(dbItemsList);
                // The element type replaces parameterType, so the rest of the method describes one
                // element and adds its columns under the new list; a null element type leaves only
                // the empty list.
                parameterType = WSUtils.GetListType(parameterType, assembly);
                if (parameterType == null)
                {
                    return;
                }
                if (set.Contains(parameterType))
                {
                    return;
                }
                set.Add(type);
            }
            // Primitive types end the recursion as leaf columns named from the dotted path plus
            // prefix, e.g. "Request.req.Id(In)" for member Id of parameter req of type Request,
            // with XmlNode reported as string.
            if (WSUtils.IsPrimitive(parameterType))
            {
                WSDBItem wsdbitem = new WSDBItem(element.ParameterType, 0);
                wsdbitem.Name = s + (string.IsNullOrEmpty(prefix) ? "" : ("(" + prefix + ")"));
                wsdbitem.Type = this.ConvertType(parameterType);
                wsdbitem.TypePath = element.TypePath;
                dbItemsList.Columns.Add(wsdbitem);
                return;
            }
            // A class already on this item's type path is not expanded again, which stops
            // self-referencing types from recursing without end.
            if (element.TypePath.Contains(new StructureType(parameterType.FullName, EStructureType.Class)))
            {
                return;
            }
            element.AddtoTypePath(parameterType.FullName, EStructureType.Class);
            this.AddPrimitiveType(dbItemsList, parameterType, element, assembly, prefix, s, ++level, set);
        }

        private bool SkipType(Type type)
        {
            return type.Equals(typeof(DataSet));
        }

        private Type ConvertType(Type type)
        {
            if (type.Equals(typeof(XmlNode)))
            {
                return typeof(string);
            }
            return type;
        }

        private void AddPrimitiveType(DBItemsList child, Type parameterType, IWSItem element, Assembly assembly, string sufix, string s, int i, HashSet<Type> set)
        {
            // Only members declared on this type are walked, so inherited properties and fields
            // are skipped; each member works on a clone of the item extended with its own name and
            // member kind.
            foreach (PropertyInfo propertyInfo in parameterType.GetProperties())
            {
                if (propertyInfo.DeclaringType.Equals(parameterType))
                {
                    IWSItem wsitem = element.Clone();
                    wsitem.AddtoTypePath(propertyInfo.Name, EStructureType.Property);
                    _log.Debug(propertyInfo.PropertyType);
                    // The member name extends the dotted path s, and parameterType is passed on as
                    // the containing type used for list naming and the set.
                    this.InsertField(propertyInfo.PropertyType, propertyInfo.Name, child, wsitem, assembly, parameterType, sufix, s + "." + propertyInfo.Name, i, set);
                }
            }
            foreach (FieldInfo fieldInfo in parameterType.GetFields())
            {
                if (fieldInfo.DeclaringType.Equals(parameterType))
                {
                    IWSItem wsitem2 = element.Clone();
                    wsitem2.AddtoTypePath(fieldInfo.Name, EStructureType.Field);
                    this.InsertField(fieldInfo.FieldType, fieldInfo.Name, child, wsitem2, assembly, parameterType, sufix, s + "." + fieldInfo.Name, i, set);
                }
            }
        }
    }
}
