/*
 * Before a parameter is saved, checks that its default value's runtime type matches its declared
 * value type and throws a generic Exception on a mismatch. A null default skips every check, and
 * value types not listed in the switch pass unchecked. The parameter reports no references.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.FileStorage;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class ParameterBuilder : DocumentBuilderBase<Parameter>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(Parameter document, IDocumentStorage storage, StorageContext context)
        {
            return new List<DocumentReferenceInfo>();
        }

        protected override void InternalBeforeSave(Parameter document, IDocumentStorage storage, User user, StorageContext context)
        {
            // With no default value there is nothing to validate, so any ValueType is accepted.
            if (document.DefaultValue == null)
                return;
            switch (document.ValueType)
            {
                case ETypeKind.Float:
                    // Float accepts double or long. Example: a default of 3 held as int throws,
                    // while 3L or 3.0 passes.
                    if (!(document.DefaultValue is double) && !(document.DefaultValue is long))
                        throw new Exception("Wrong type of parameter`s default value ");
                    break;
                case ETypeKind.Int:
                    // Int accepts int or long, so a value boxed as long passes for either numeric
                    // kind.
                    if (!(document.DefaultValue is int) && !(document.DefaultValue is long))
                        throw new Exception("Wrong type of parameter`s default value ");
                    break;
                case ETypeKind.DateTime:
                    if (!(document.DefaultValue is DateTime))
                        throw new Exception("Wrong type of parameter`s default value ");
                    break;
                case ETypeKind.Bool:
                    if (!(document.DefaultValue is bool))
                        throw new Exception("Wrong type of parameter`s default value ");
                    break;
                case ETypeKind.String:
                    if (!(document.DefaultValue is string))
                        throw new Exception("Wrong type of parameter`s default value ");
                    break;
            }
        }
    }
}
