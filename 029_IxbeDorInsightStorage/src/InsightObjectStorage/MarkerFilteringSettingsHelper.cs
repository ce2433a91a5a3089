/*
 * Stores each role's marker filtering settings as one MARKERFILTERINGSETTINGS row keyed by role
 * id. ReadAll builds a role-id-to-settings dictionary. It reads the role id column itself, then
 * hands the reader, now on the next column, to Create for the remaining five values. Save writes
 * one role with update-or-insert, and DeleteForRole removes that role's row. Enum values are
 * written as integers and turned back into enums with Enum.ToObject. Every method runs on the
 * connection and transaction the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using log4net;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    static class MarkerFilteringSettingsHelper
    {
        private const string MARKER_FILTERING_SETTINGS_TABLE = "MARKERFILTERINGSETTINGS";
        /// <summary>
        /// Create reads columns by position in this order, and Save's insert adds values in the
        /// same order. Index 0 is the role key.
        /// </summary>
        private static readonly string[] MARKER_FILTERING_SETTINGS_TABLE_COLUMNS = { "ROLEID", "IMPORTANCE", "USETOPLEVELMARKERS", "MARKERSTYPE", "VISIBITILY", "CANCREATE"};        

        internal static Dictionary<Guid, MarkerFilteringSettings> ReadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            Dictionary<Guid, MarkerFilteringSettings> markerFilteringSettings = new Dictionary<Guid, MarkerFilteringSettings>();

            Select select = new Select(MARKER_FILTERING_SETTINGS_TABLE, MARKER_FILTERING_SETTINGS_TABLE_COLUMNS);
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, select, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    Guid roleID = Guid.Empty;
                    reader.GetNextColumnValue(ref roleID);

                    // Create must run after the role id is read, because it continues from the
                    // reader's column cursor. Dictionary.Add throws ArgumentException on a
                    // duplicate role id, which ends the whole read.
                    markerFilteringSettings.Add(roleID, Create(reader));
                }
            }

            return markerFilteringSettings;
        }

        /// <summary>
        /// Updates the five setting columns for role.Id. If no row matched, it inserts the full
        /// row. role.MarkerFilteringSettings is dereferenced for each column, so it must not be
        /// null.
        /// </summary>
        internal static void Save(ConnectionInformation connectionInfo, Role role, IDbTransaction transaction)
        {
            Update update = new Update(MARKER_FILTERING_SETTINGS_TABLE);
            update.AddColumn(MARKER_FILTERING_SETTINGS_TABLE_COLUMNS[1], new SQLConstant((int)role.MarkerFilteringSettings.Importance));
            update.AddColumn(MARKER_FILTERING_SETTINGS_TABLE_COLUMNS[2], new SQLConstant(role.MarkerFilteringSettings.UseTopLevelMarkers)); // Boolean
            update.AddColumn(MARKER_FILTERING_SETTINGS_TABLE_COLUMNS[3], new SQLConstant((int)role.MarkerFilteringSettings.MarkersType));
            update.AddColumn(MARKER_FILTERING_SETTINGS_TABLE_COLUMNS[4], new SQLConstant((int)role.MarkerFilteringSettings.Visibility));
            update.AddColumn(MARKER_FILTERING_SETTINGS_TABLE_COLUMNS[5], new SQLConstant(role.MarkerFilteringSettings.CanCreate));
            update.Where = new SQLMathExpression(new SQLColumn(update.Table, MARKER_FILTERING_SETTINGS_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(role.Id));
            // If no row was updated, insert a new one.
            if (SQLQueryExecutor.ExecuteNonQuery(connectionInfo, update, transaction) == 0)
            {
                // Values follow the column array: the role id first, then the same five settings
                // the update writes, with enums cast to int.
                Insert insert = new Insert(MARKER_FILTERING_SETTINGS_TABLE, MARKER_FILTERING_SETTINGS_TABLE_COLUMNS);
                insert.Values.Add(new SQLConstant(role.Id));
                insert.Values.Add(new SQLConstant((int)role.MarkerFilteringSettings.Importance));
                insert.Values.Add(new SQLConstant(role.MarkerFilteringSettings.UseTopLevelMarkers)); // Boolean
                insert.Values.Add(new SQLConstant((int)role.MarkerFilteringSettings.MarkersType));
                insert.Values.Add(new SQLConstant((int)role.MarkerFilteringSettings.Visibility));
                insert.Values.Add(new SQLConstant(role.MarkerFilteringSettings.CanCreate)); // Boolean
                SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
            }
        }

        /// <summary>
        /// Removes the row whose ROLEID matches. The affected count is not checked, so a role with
        /// no row is not an error.
        /// </summary>
        internal static void DeleteForRole(ConnectionInformation connectionInfo, IDbTransaction transaction, Guid roleId)
        {
            Delete delete = new Delete(MARKER_FILTERING_SETTINGS_TABLE);
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, MARKER_FILTERING_SETTINGS_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(roleId));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
        }

        /// <summary>
        /// Reads the five settings columns after ROLEID, in column order, and builds the settings
        /// object.
        /// </summary>
        private static MarkerFilteringSettings Create(ReaderWrapper rdr)
        {
            // Enum columns are read into object because they are stored as integers of a
            // provider-chosen type. The starting values stay only if the reader leaves the ref
            // unchanged.
            object em_importance = EMarkerImportance.Low;
            rdr.GetNextColumnValue(ref em_importance);

            bool useTopLevelMarkers = false;
            rdr.GetNextColumnValue(ref useTopLevelMarkers);

            object em_markersType = EMarkerType.Info;
            rdr.GetNextColumnValue(ref em_markersType);

            object em_markerVisibility = EInsightObjectVisibility.Personal;
            rdr.GetNextColumnValue(ref em_markerVisibility);

            bool canCreate = true;
            rdr.GetNextColumnValue(ref canCreate);

            // Convert.ToInt32 accepts any numeric type the provider returns. Enum.ToObject does
            // not validate, so an integer with no matching member becomes an undefined enum value
            // instead of throwing.
            MarkerFilteringSettings markerFilteringSettings = new MarkerFilteringSettings(
                (EMarkerImportance)Enum.ToObject(typeof(EMarkerImportance), Convert.ToInt32(em_importance)),
                useTopLevelMarkers,
                (EMarkerType)Enum.ToObject(typeof(EMarkerType), Convert.ToInt32(em_markersType)),
                (EInsightObjectVisibility)Enum.ToObject(typeof(EInsightObjectVisibility), Convert.ToInt32(em_markerVisibility)),
                canCreate);

            return markerFilteringSettings;
        }
    }
}
