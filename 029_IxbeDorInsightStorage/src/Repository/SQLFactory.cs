/*
 * Builds parameterised query objects for document storage: selects, inserts, updates and deletes
 * against TBLDOCUMENT, TBLDOCUMENTATTRIBUTES and TBLDOCUMENTREFERENCES, or against a table the
 * caller names. Each query method creates a fresh Select, Insert, Update or Delete, adds columns,
 * joins and a Where expression, and returns it without running it, so executing the statement and
 * reading its rows is left to the caller. The document selects share one column set from
 * InsertDocumentColumn. Several of them left-join the attribute table, which yields one row per
 * attribute, so a document's fields repeat on every one of its attribute rows. The reference
 * queries join TBLDOCUMENTREFERENCES to TBLDOCUMENT to find out whether the document on one side
 * of a reference still exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.Storage.Repository
{
    /// <summary>
    /// Holds no fields, so every call builds an independent query object and the methods can be
    /// called in any order.
    /// </summary>
    internal class SQLFactory
    {
       public static ISQLQuery SqlSelectDocument(Guid? guid, string name, params string[] category)
       {
            var sql = new Select("TBLDOCUMENT");
            // Puts the nine document columns ahead of the three attribute columns added below and
            // turns aliases off for this select.
            InsertDocumentColumn(sql);

            SQLTable from = sql.From;
            SQLTable documentAttr = new SQLTable("TBLDOCUMENTATTRIBUTES");

            sql.AddColumn(new SQLColumn(documentAttr, "ATTRIBUTENAME"));
            sql.AddColumn(new SQLColumn(documentAttr, "ATTRIBUTEVALUE"));
            sql.AddColumn(new SQLColumn(documentAttr, "DOCUMENTPART"));

            // The left join keeps documents that have no attribute rows; an inner join would drop
            // them from the result.
            sql.JoinedTables.Add(new Join(EJoinType.Left, documentAttr, new SQLMathExpression(new ISQLOperand[]
                                                                                                   {
                                                                                                       new SQLColumn(
                                                                                                           from, "DOCUMENTID"),
                                                                                                       SQLOperator.
                                                                                                           Equal,
                                                                                                       new SQLColumn(
                                                                                                           documentAttr, "DOCUMENTID")
                                                                                                   })));
            if (guid != null)
            {
                // Appends to the Where expression the Select already holds instead of assigning a
                // new one.
                sql.Where.AddOperands(new SQLColumn(from, "DOCUMENTID"),
                                      SQLOperator.Equal,
                                      new SQLParameter(System.Data.DbType.Guid, guid));
            }
            else
            {
                sql.AddOrderByColumn("DOCUMENTID");
         }
         return sql;
       }

        public static ISQLQuery SqlSelectDocumentByParentId(Guid parentId, string category = null)
        {
            var sql = new Select("TBLDOCUMENT");
            InsertDocumentColumn(sql);
            SQLTable from = sql.From;
            SQLTable documentAttr = new SQLTable("TBLDOCUMENTATTRIBUTES");
            sql.AddColumn(new SQLColumn(documentAttr, "ATTRIBUTENAME"));
            sql.AddColumn(new SQLColumn(documentAttr, "ATTRIBUTEVALUE"));
            sql.AddColumn(new SQLColumn(documentAttr, "DOCUMENTPART"));
            sql.JoinedTables.Add(new Join(EJoinType.Left, documentAttr, new SQLMathExpression(new ISQLOperand[]
                                                                                                   {
                                                                                                       new SQLColumn(
                                                                                                           from, "DOCUMENTID"),
                                                                                                       SQLOperator.Equal,
                                                                                                       new SQLColumn(
                                                                                                           documentAttr, "DOCUMENTID")
                                                                                                   })));
            // A category replaces the Where with a new expression that holds only the category
            // test, and the parent test below is appended after it.
            if (!string.IsNullOrEmpty(category))
            {
                sql.Where = new SQLMathExpression(new ISQLOperand[]
                                                           {
                                                               new SQLColumn(from, "DOCUMENTCATEGORY"),
                                                               SQLOperator.Equal,
                                                               new SQLParameter(System.Data.DbType.String, category)
                                                           });
            }

            // The same check adds the And that links the category test to the parent test. Without
            // a category no connector is added, because the parent test is the only condition.
            if (!string.IsNullOrEmpty(category))
            {
                sql.Where.AddOperands(SQLOperator.And);
            }

            // Added in both branches, so the parent filter is present whatever the category.
            sql.Where.AddOperands(new SQLColumn(from, "PARENTID"),
                                  SQLOperator.Equal,
                                  new SQLParameter(System.Data.DbType.Guid, parentId));
       
            sql.AddOrderByColumn("DOCUMENTID");

            return sql;
        }

       /// <summary>
       /// Loads documents with their attributes, filtered by a list of categories. includeCategory
       /// true keeps only the listed categories through IN, and false keeps every other category
       /// through NOT IN. Example: (false, "Report", "View") returns documents of any category
       /// except those two, ordered by DOCUMENTID.
       /// </summary>
       internal static ISQLQuery SqlSelectDocument(bool includeCategory, params string[] categories)
       {
            var sql = new Select("TBLDOCUMENT");
            InsertDocumentColumn(sql);
            SQLTable from = sql.From;
            SQLTable documentAttr = new SQLTable("TBLDOCUMENTATTRIBUTES");


            sql.AddColumn(new SQLColumn(documentAttr, "ATTRIBUTENAME"));
            sql.AddColumn(new SQLColumn(documentAttr, "ATTRIBUTEVALUE"));
            sql.AddColumn(new SQLColumn(documentAttr, "DOCUMENTPART"));

            sql.JoinedTables.Add(new Join(EJoinType.Left, documentAttr, new SQLMathExpression(new ISQLOperand[]
                                                                                                   {
                                                                                                       new SQLColumn(
                                                                                                           from, "DOCUMENTID"),
                                                                                                       SQLOperator.Equal,
                                                                                                       new SQLColumn(
                                                                                                           documentAttr, "DOCUMENTID")
                                                                                                   })));

            // An empty array leaves the Where untouched, so no category filter is applied and
            // every document is returned.
            if (categories.Length > 0)
            {
                if (includeCategory)
                {
                    sql.Where = new SQLMathExpression(
                        SQLOperator.GetIn(new SQLColumn(from, "DOCUMENTCATEGORY"), new SQLList(categories.ToList()))
                        );
                }
                else
                {
                    sql.Where = new SQLMathExpression(
                        SQLOperator.GetNotIn(new SQLColumn(from, "DOCUMENTCATEGORY"), new SQLList(categories.ToList()))
                        );
                }
            }

            sql.AddOrderByColumn("DOCUMENTID");

            return sql;
         }


        /// <summary>
        /// Searches a caller-named document table by name or description, binding the same filter
        /// value twice as the LIKE pattern. The filter is used verbatim, so the caller must put any
        /// wildcards in it. Example: "%plan%" matches a name or description containing plan, while
        /// "plan" alone behaves like an equality test. Ordering is by DOCUMENTNAME, so the
        /// attribute rows of one document are only guaranteed to be adjacent when no two documents
        /// share a name.
        /// </summary>
        public static ISQLQuery SqlGetDocumentsByFilterString(string filter, string tableName)
        {
            var sql = new Select(tableName);
            InsertDocumentColumn(sql);

            SQLTable documentAttr = new SQLTable("TBLDOCUMENTATTRIBUTES");
            
            sql.AddColumn(new SQLColumn(documentAttr, "ATTRIBUTENAME"));
            sql.AddColumn(new SQLColumn(documentAttr, "ATTRIBUTEVALUE"));
            sql.AddColumn(new SQLColumn(documentAttr, "DOCUMENTPART"));
            // The attribute table is TBLDOCUMENTATTRIBUTES even when tableName names a different
            // document table.
            sql.JoinedTables.Add(new Join(EJoinType.Left, documentAttr, new SQLMathExpression(new ISQLOperand[]
                                                                                                   {
                                                                                                       new SQLColumn(
                                                                                                            sql.From, "DOCUMENTID"),
                                                                                                       SQLOperator.Equal,
                                                                                                       new SQLColumn(
                                                                                                           documentAttr, "DOCUMENTID")
                                                                                                   })));
            SQLTable from = sql.From;
            // The two tests are joined by Or, so a document appears when either its name or its
            // description matches.
            sql.Where = new SQLMathExpression(new ISQLOperand[]
                                                {
                                                    new SQLColumn(from, "DOCUMENTNAME"),
                                                    SQLOperator.Like,
                                                    new SQLParameter(System.Data.DbType.String, filter),
                                                    SQLOperator.Or,
                                                    new SQLColumn(from, "DOCUMENTDESCRIPTION"),
                                                    SQLOperator.Like,
                                                    new SQLParameter(System.Data.DbType.String, filter)
                                                });
            sql.AddOrderByColumn("DOCUMENTNAME");

            return sql;
        }

        /// <summary>
        /// Adds the nine document columns of sqlTable to sel and switches aliases off. The table is
        /// a parameter so that a query whose From is another table, as in
        /// SQLLoadDocumentsAttributes, can still select document columns from a joined TBLDOCUMENT.
        /// Changing this list or its order changes the shape of every document select in this
        /// class.
        /// </summary>
        public static void InsertDocumentColumn(Select sel, SQLTable sqlTable)
        {
            sel.UseAlias = false;
            sel.AddColumn(new SQLColumn(sqlTable, "DOCUMENTID"));
            sel.AddColumn(new SQLColumn(sqlTable, "DOCUMENTNAME"));
            sel.AddColumn(new SQLColumn(sqlTable, "DOCUMENTCATEGORY"));
            sel.AddColumn(new SQLColumn(sqlTable, "DOCUMENTDATA"));
            sel.AddColumn(new SQLColumn(sqlTable, "LASTCHANGEDTIME"));
            sel.AddColumn(new SQLColumn(sqlTable, "LASTAUTHORID"));
            sel.AddColumn(new SQLColumn(sqlTable, "DOCUMENTDESCRIPTION"));
            sel.AddColumn(new SQLColumn(sqlTable, "PARENTID"));
            sel.AddColumn(new SQLColumn(sqlTable, "OWNERID"));
        }

        /// <summary>
        /// Overload for selects whose From is the document table itself; it passes sel.From as the
        /// table.
        /// </summary>
        private static void InsertDocumentColumn(Select sel)
        {
            sel.UseAlias = false;
            SQLTable sqlTable = sel.From;
            InsertDocumentColumn(sel, sqlTable);
        }

        /// <summary>
        /// Lists the reference rows whose DOCUMENTID is documentId, each with the category, name
        /// and parent of the document named in its USEDINDOCUMENTID. The left join keeps a
        /// reference whose USEDINDOCUMENTID has no document row, and the three document columns
        /// then come back null.
        /// </summary>
        public static ISQLQuery SqlSelectReferences(Guid documentId, string category)
        {
            var sel = new Select("TBLDOCUMENTREFERENCES",
                                 "DOCUMENTID",
                                 "USEDINDOCUMENTID",
                                 "DOCUMENTPART",
                                 "USINGTYPE",
                                 "COMMENT");

            SQLTable tblDocument = new SQLTable("TBLDOCUMENT");
            

            sel.AddColumn(new SQLColumn(tblDocument, "DOCUMENTCATEGORY"));
            sel.AddColumn(new SQLColumn(tblDocument, "DOCUMENTNAME"));
            sel.AddColumn(new SQLColumn(tblDocument, "PARENTID"));

            var op = new SQLMathExpression(new ISQLOperand[]
                                                {
                                                    new SQLColumn(sel.From, "USEDINDOCUMENTID"),
                                                    SQLOperator.Equal,
                                                    new SQLColumn(tblDocument, "DOCUMENTID")
                                                });

            sel.JoinedTables.Add(new Join(EJoinType.Left, tblDocument, op));

            SQLTable from = sel.From;
            sel.Where = new SQLMathExpression(new ISQLOperand[]
                                                  {
                                                      new SQLColumn(from, "DOCUMENTID"),
                                                      SQLOperator.Equal,
                                                      new SQLParameter(System.Data.DbType.Guid, documentId)
                                                  });
            return sel;
        }

        /// <summary>
        /// Deletes only the reference rows whose USEDINDOCUMENTID is id, so rows where id appears
        /// as DOCUMENTID stay. SQLDeleteFromReferences removes both kinds of row.
        /// </summary>
        public static ISQLQuery SqlDeleteReferences(Guid id)
        {
            var sel = new Delete("TBLDOCUMENTREFERENCES");

            sel.Where = new SQLMathExpression(new ISQLOperand[]
                                                  {
                                                      new SQLColumn(sel.From, "USEDINDOCUMENTID"),
                                                      SQLOperator.Equal,
                                                      new SQLParameter(System.Data.DbType.Guid, id)
                                                  });

            return sel;
        }

        /// <summary>
        /// Returns the full document columns of every document named in USEDINDOCUMENTID by a
        /// reference row whose DOCUMENTID is documentId. The inner join drops references whose
        /// target has no document row. A target listed in two reference rows comes back twice,
        /// because no grouping or distinct is added.
        /// </summary>
        public static ISQLQuery SqlSelectDocumentDescriptorReferencedTo(Guid documentId)
        {
            var sel = new Select("TBLDOCUMENT");
            InsertDocumentColumn(sel);
            sel.UseAlias = false;
            SQLTable tblDocument = sel.From;

            #region Joined Tables
            SQLTable tableDocRef = sel.GetTable("TBLDOCUMENTREFERENCES");

            var op = new SQLMathExpression(
                new ISQLOperand[]
                    {
                        new SQLColumn(tblDocument, "DOCUMENTID"),
                        SQLOperator.Equal,
                        new SQLColumn(tableDocRef, "USEDINDOCUMENTID")
                    });

            sel.JoinedTables.Add(new Join(EJoinType.Inner, tableDocRef, op));
            #endregion

            sel.Where = new SQLMathExpression(new ISQLOperand[]
                                                  {
                                                      new SQLColumn(tableDocRef, "DOCUMENTID"),
                                                      SQLOperator.Equal,
                                                      new SQLParameter(System.Data.DbType.Guid, documentId)
                                                  });
            return sel;
        }


        /// <summary>
        /// Loads every row of one attribute name together with the columns of the document it
        /// belongs to, optionally limited to one category. categories is bound as a single string
        /// and compared with =, so "Report,View" matches only a category spelled exactly that way.
        /// The inner join skips attribute rows whose document no longer exists.
        /// </summary>
        public static ISQLQuery SQLLoadDocumentsAttributes(string attributeName, string categories)
        {
            var sel = new Select("TBLDOCUMENTATTRIBUTES", "ATTRIBUTENAME", "ATTRIBUTEVALUE", "DOCUMENTPART");
            SQLTable tblDocument = sel.GetTable("TBLDOCUMENT");
            // Document columns come from the joined TBLDOCUMENT and not from From, which is the
            // attribute table in this query.
            InsertDocumentColumn(sel, tblDocument);
            sel.JoinedTables.Add(new Join(EJoinType.Inner, tblDocument, new SQLMathExpression(new ISQLOperand[]
                                                                                                 {
                                                                                                     new SQLColumn(
                                                                                                         sel.From,
                                                                                                         "DOCUMENTID"),
                                                                                                     SQLOperator.Equal,
                                                                                                     new SQLColumn(
                                                                                                         tblDocument, "DOCUMENTID")
                                                                                                 })));
            var math = new SQLMathExpression(new ISQLOperand[]
                                                 {
                                                     new SQLColumn(sel.From, "ATTRIBUTENAME"),
                                                     SQLOperator.Equal,
                                                     new SQLParameter(System.Data.DbType.String, attributeName)
                                                 });
            // A null or empty categories adds no category test, so rows for this attribute name
            // are returned across all categories.
            if (!string.IsNullOrEmpty ( categories))
            {
                math.AddOperands(SQLOperator.And,
                                 new SQLColumn(tblDocument, "DOCUMENTCATEGORY"),
                                 SQLOperator.Equal,
                                 new SQLParameter(System.Data.DbType.String, categories));
                
            }

            sel.Where = math;

            return sel;
        }

        /// <summary>
        /// Lists the reference rows whose USEDINDOCUMENTID is documentId and left-joins TBLDOCUMENT
        /// on their DOCUMENTID, so the join shows whether that document row exists. options selects
        /// All rows, only Dead ones whose document row is missing, or only Alive ones whose
        /// document row exists. Only the five reference columns are selected; the joined table is
        /// used for filtering alone.
        /// </summary>
        public static Select SQLGetDocumentReferences(Guid documentId, ELoadReferenceOptions options)
        {
            var sel =new Select ("TBLDOCUMENTREFERENCES");
            sel.Columns.Add(new SQLColumn(sel.From, "DOCUMENTID"));
            sel.Columns.Add(new SQLColumn(sel.From, "USEDINDOCUMENTID"));
            sel.Columns.Add(new SQLColumn(sel.From, "DOCUMENTPART"));
            sel.Columns.Add(new SQLColumn(sel.From, "USINGTYPE"));
            sel.Columns.Add(new SQLColumn(sel.From, "COMMENT"));

            SQLTable tblDoc = sel.GetTable("TBLDOCUMENT");

            sel.AddJoin(EJoinType.Left, tblDoc, new SQLMathExpression(new ISQLOperand[]
                                                                           {
                                                                               new SQLColumn(tblDoc, "DOCUMENTID"),
                                                                               SQLOperator.Equal,
                                                                               new SQLColumn(sel.From, "DOCUMENTID")
                                                                           }));

            var sqlMathExpression = new SQLMathExpression(new ISQLOperand[]
                                                              {
                                                                  new SQLColumn(sel.From, "USEDINDOCUMENTID"),
                                                                  SQLOperator.Equal,
                                                                  new SQLParameter(System.Data.DbType.Guid, documentId)
                                                              });
            switch (options)
            {
                // Keeps only references whose referenced document is missing. It falls through to
                // All, which assigns the Where.
                case ELoadReferenceOptions.Dead:
                    sqlMathExpression.AddOperands(
                            SQLOperator.And, new SQLColumn(tblDoc, "DOCUMENTID"), SQLOperator.IsNull);
                    goto case ELoadReferenceOptions.All;
                // A matched left-join row has a non-null DOCUMENTID, so this test keeps only
                // references whose document still exists.
                case ELoadReferenceOptions.Alive:
                    sqlMathExpression.AddOperands(
                            SQLOperator.And, new SQLColumn(tblDoc, "DOCUMENTID"), SQLOperator.IsNotNull);
                    goto case ELoadReferenceOptions.All;
                // Dead and Alive jump here after adding their test, so the Where is assigned in
                // one place for all three options.
                case ELoadReferenceOptions.All:
                    sel.Where = sqlMathExpression;
                    break;
                // Any value outside the three handled options is rejected, not treated as All.
                default:
                    throw new ArgumentOutOfRangeException("options");
            }



            return sel;
        }

        /// <summary>
        /// Returns the DOCUMENTID and USEDINDOCUMENTID pairs of references. It leaves out Related
        /// references and references whose DOCUMENTID document belongs to one of the four listed
        /// categories. When the document row is missing, the left join gives a null category, and
        /// under SQL rules NULL NOT IN (...) is not true, so those references are dropped as well.
        /// </summary>
        public static Select SQLGetAllUniqueDocumentReferences()
        {
            var sel = new Select("TBLDOCUMENTREFERENCES");
            sel.Columns.Add(new SQLColumn(sel.From, "DOCUMENTID"));
            sel.Columns.Add(new SQLColumn(sel.From, "USEDINDOCUMENTID"));

            SQLTable tblDoc = sel.GetTable("TBLDOCUMENT");

            sel.AddJoin(EJoinType.Left, tblDoc, new SQLMathExpression(new ISQLOperand[]
                                                                           {
                                                                               new SQLColumn(tblDoc, "DOCUMENTID"),
                                                                               SQLOperator.Equal,
                                                                               new SQLColumn(sel.From, "DOCUMENTID")
                                                                           }));
            // Category names are matched exactly as they are written here.
            string[] excludedCategories = new[] {"TranslationTable", "View", "Connection", "DataSourceTable"};
            // Appends to the existing Where instead of assigning one. USINGTYPE is compared with
            // the enum member's name as a literal constant, so the stored values must match the
            // spelling of EPartType.Related.ToString().
            sel.Where.AddOperands(new SQLColumn(sel.From, "USINGTYPE"), SQLOperator.NotEqual,
                                  new SQLConstant(EPartType.Related.ToString()), SQLOperator.And,
                                  SQLOperator.MakeNotIn(new SQLColumn(tblDoc, "DOCUMENTCATEGORY"),
                                                        new SQLList(excludedCategories.ToList())));

           
            return sel;
        }

        /// <summary>
        /// Selects the ids from documentsTable that occur in documents, so any id missing from the
        /// result does not exist in that table. The ids are embedded as constants in an IN list
        /// rather than bound as parameters, so the statement grows with the number of ids.
        /// </summary>
        public static Select SQLGetDocumentsExists(IEnumerable<Guid> documents,string documentsTable,ELoadReferenceOptions options)
        {
            var sel = new Select(documentsTable, "DOCUMENTID");
            SQLList sqlList = new SQLList(documents.Select(id=>new SQLConstant(id)));
            sel.Where = new SQLMathExpression(SQLOperator.MakeIn(new SQLColumn(sel.From, "DOCUMENTID"), sqlList));
            return sel;
        }

        /// <summary>
        /// Deletes the row with DOCUMENTID = id from a caller-named table. It touches no attribute
        /// or reference rows; SQLDeleteDocumentAttributes and SQLDeleteFromReferences handle those.
        /// </summary>
        public static ISQLQuery SQLDeleteFromDocument(Guid id,string tableName)
        {
            var sel = new Delete(tableName);
            sel.Where = new SQLMathExpression(new ISQLOperand[]
                                                  {
                                                      new SQLColumn(sel.From, "DOCUMENTID"),
                                                      SQLOperator.Equal,
                                                      new SQLParameter(System.Data.DbType.Guid, id)
                                                  });

            return sel;
        }

        /// <summary>
        /// Removes every reference row that mentions id on either side, both where it is the
        /// DOCUMENTID and where it is the USEDINDOCUMENTID.
        /// </summary>
        public static ISQLQuery SQLDeleteFromReferences(Guid id)
        {
            Delete delete = new Delete("TBLDOCUMENTREFERENCES");
            delete.Where = new SQLMathExpression(new ISQLOperand[]
                                                    {
                                                        new SQLColumn(delete.From, "DOCUMENTID"),
                                                        SQLOperator.Equal,
                                                        new SQLParameter(System.Data.DbType.Guid, id),
                                                        SQLOperator.Or,
                                                        new SQLColumn(delete.From, "USEDINDOCUMENTID"),
                                                        SQLOperator.Equal,
                                                        new SQLParameter(System.Data.DbType.Guid, id)
                                                    });
            return delete;
        }

        /// <summary>
        /// Builds the same DOCUMENTID delete as SQLDeleteFromDocument against a caller-named table,
        /// but returns the concrete Delete type.
        /// </summary>
        public static Delete SQLDeleteDocumentAttributes(Guid documentId, string attributeTable)
        {
            Delete delete = new Delete(attributeTable);
            delete.Where = new SQLMathExpression(new ISQLOperand[]
                                                    {
                                                        new SQLColumn(delete.From, "DOCUMENTID"),
                                                        SQLOperator.Equal,
                                                        new SQLParameter(System.Data.DbType.Guid, documentId)
                                                    });
            return delete;
        }

        /// <summary>
        /// Builds an insert whose columns and values are paired by position. The six fixed columns
        /// are matched by the six Values.Add calls below in the same order, and each optional
        /// column is added together with its value. Changing the order of either list shifts values
        /// into the wrong columns.
        /// </summary>
        public static ISQLQuery InsertDocument(Guid id, string name, string category, string currentUser, bool writeData, object data, Guid parentId, string ownerId, string tableName, string description, ConnectionInformation connectionInformation, DateTime currentTime)
        {
            var ins = new Insert(tableName, "DOCUMENTID", "DOCUMENTNAME", "DOCUMENTCATEGORY", "LASTAUTHORID",
                                 "LASTCHANGEDTIME", "DOCUMENTDESCRIPTION");
            ins.Values.Add(new SQLParameter(System.Data.DbType.Guid, id));
            ins.Values.Add(new SQLParameter(System.Data.DbType.String, name));
            ins.Values.Add(new SQLParameter(System.Data.DbType.String, category));
            ins.Values.Add(new SQLParameter(System.Data.DbType.String, currentUser));
            ins.Values.Add(new SQLParameter(System.Data.DbType.DateTime, currentTime));
            ins.Values.Add(new SQLParameter ( System.Data.DbType.String, description));

            // Guid.Empty means no parent, and PARENTID is then left out of the insert entirely.
            // UpdateDocument, by contrast, always writes parentId, including Guid.Empty.
            if (parentId != Guid.Empty)
            {
                ins.Columns.Add(new SQLColumn(ins.Table, "PARENTID"));
                ins.Values.Add(new SQLParameter(System.Data.DbType.Guid, parentId));
            }

            // OWNERID is written only here. UpdateDocument has no owner column, so an update keeps
            // the owner set at insert.
            ins.Columns.Add(new SQLColumn(ins.Table, "OWNERID"));
            ins.Values.Add(new SQLParameter(System.Data.DbType.String, ownerId));

            // With writeData false, DOCUMENTDATA is left out of the statement, so this insert
            // supplies no value for it.
            if (writeData)
            {
                ins.AddColumn("DOCUMENTDATA");
                ins.AddValue(new SQLParameter(System.Data.DbType.Binary, data));
            }
            return ins;
        }

        /// <summary>
        /// Updates the row whose DOCUMENTID is guid2 and sets DOCUMENTID itself to id, so passing
        /// different values changes the row's key, while equal values leave the key unchanged. The
        /// description is bound as a string here but as Xml in SqlSetDocumentDescription.
        /// </summary>
        public static ISQLQuery UpdateDocument(Guid id, string name, string category, string userId, Guid guid2, bool writeData, object data, Guid parentId, string tableName, string description, ConnectionInformation connectionInformation, DateTime currentTime)
        {
            var upd = new Update(tableName);
            upd.AddColumn("DOCUMENTID", new SQLParameter(System.Data.DbType.Guid, id));
            upd.AddColumn("DOCUMENTNAME", new SQLParameter(System.Data.DbType.String, name));
            upd.AddColumn("DOCUMENTCATEGORY", new SQLParameter(System.Data.DbType.String, category));
            upd.AddColumn("LASTAUTHORID", new SQLParameter(System.Data.DbType.String, userId));
            upd.AddColumn("LASTCHANGEDTIME", new SQLParameter(System.Data.DbType.DateTime, currentTime));
            upd.AddColumn("PARENTID", new SQLParameter(System.Data.DbType.Guid, parentId));
            upd.AddColumn("DOCUMENTDESCRIPTION", new SQLParameter(System.Data.DbType.String, description));
            // With writeData false, the stored DOCUMENTDATA is kept, because the column is not in
            // the SET list.
            if (writeData)
            {
                upd.AddColumn("DOCUMENTDATA", new SQLParameter(System.Data.DbType.Binary, data));
            }
            SQLTable from = upd.Table;
            upd.Where = new SQLMathExpression(new ISQLOperand[]
                                                  {
                                                      new SQLColumn(from, "DOCUMENTID"),
                                                      SQLOperator.Equal,
                                                      new SQLParameter(System.Data.DbType.Guid, guid2)
                                                  });

            return upd;
        }

        /// <summary>
        /// Reads only the description column of one document; no row comes back when the id is
        /// unknown.
        /// </summary>
        public static ISQLQuery SqlGetDocumentDescription(Guid id)
        {
            var sel = new Select("TBLDOCUMENT", "DOCUMENTDESCRIPTION");
            SQLTable from = sel.From;
            sel.Where = new SQLMathExpression(new ISQLOperand[]
                                                  {
                                                      new SQLColumn(from, "DOCUMENTID"),
                                                      SQLOperator.Equal,
                                                      new SQLParameter(System.Data.DbType.Guid, id)
                                                  });
            return sel;
        }

        /// <summary>
        /// Sets or clears the description of one document, binding it with DbType.Xml.
        /// </summary>
        public static ISQLQuery SqlSetDocumentDescription(Guid id, string description)
        {
            var query = new Update("TBLDOCUMENT");
            SQLTable from = query.Table;
            // A null description is sent as DBNull.Value, so the column is set to SQL NULL rather
            // than to an empty value.
            if (description != null)
            {
                query.AddColumn("DOCUMENTDESCRIPTION", new SQLParameter(System.Data.DbType.Xml, description));
            }
            else
            {
                query.AddColumn("DOCUMENTDESCRIPTION", new SQLParameter(System.Data.DbType.Xml, DBNull.Value));
            }
            query.Where = new SQLMathExpression(new ISQLOperand[]
                                                {
                                                    new SQLColumn(from, "DOCUMENTID"),
                                                    SQLOperator.Equal,
                                                    new SQLParameter(System.Data.DbType.Guid, id)
                                                });
            return query;
        }
    }
}
