/*
 * Serializes administration objects into an AdminExportData package and loads such packages back
 * into the authentication store. Each public method first validates the session through the
 * InsightServiceProvider, then works against that session's service cache, and logs and rethrows
 * any failure. References between objects travel as ids paired with names in IdsToName.
 * ImportAdminData deserializes a package, optionally renames project references, and passes it to
 * ImportData; GetAdminImportData only decodes a package for preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using log4net;

namespace WcfDataService.Code.InsightService {
    /// <summary>
    /// Provide import/export administration objects.
    /// </summary>
    internal class AdminDbImportExportProvider {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AdminDbImportExportProvider));
        /// <summary>
        /// Supplies the sessions and service caches used by every operation.
        /// </summary>
        private readonly InsightServiceProvider _serviceProvider;

        internal AdminDbImportExportProvider(InsightServiceProvider serviceProvider) {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// A non-null descriptor list exports only those objects; a null list exports all
        /// administration objects.
        /// </summary>
        public AdminExportData ExportAdminData(Guid sessionId, List<DocumentDescriptor> documents) {
            try {
                _logger.DebugFormat("Exporting data...");
                var session = _serviceProvider.GetSession(sessionId, true);
                var cache = _serviceProvider.GetServiceCache(session);
                // The package is stamped with the current local time and the user's name, falling
                // back to the user ID when the name is empty.
                var adminExportData = new AdminExportData {
                    Version = "5.1.110464", 
                    Date = DateTime.Now, 
                    User = string.IsNullOrEmpty(session.User.Name) ? session.User.ID : session.User.Name
                };

                if (documents != null) {
                    foreach (DocumentDescriptor desriptor in documents) {
                        // Each helper looks up the object by id and records the names of
                        // referenced objects into IdsToName; descriptors that resolve to nothing
                        // are skipped.
                        var obj = InsightObjectFactory.GetHelper(desriptor.Category).GetExportObject(session, cache, desriptor.Id, adminExportData.IdsToName);
                        if (obj != null) {
                            adminExportData.Objects.Add(obj);
                        }
                    }
                } else {
                    adminExportData.Objects = InsightAuthenticationDataHelper.GetExportObjects(session, cache);
                    foreach (InsightObject obj in adminExportData.Objects) {
                        // In the export-all branch, references are filled in a second pass over
                        // the fetched objects.
                        InsightObjectFactory.GetHelper(obj.GetObjectType()).FillReferences(session, cache, obj, adminExportData.IdsToName);
                    }
                }
                // Guid.Empty is removed from the name map before returning, so an empty reference
                // is never exported as a named entry.
                adminExportData.IdsToName.Remove(Guid.Empty);
                return adminExportData;
            } catch (Exception e) {
                _logger.Error("Couldn't get objects.", e);
                throw;
            }
        }

        public void ImportAdminData(Guid sessionId, byte[] data, bool overwrite, ProjectDefinition projectDefinition = null) {
            try {
                _logger.DebugFormat("Importing data...");
                _serviceProvider.CheckSession(sessionId, true);
                // Unlike GetAdminImportData, a malformed package here surfaces as the raw
                // deserialization error, logged as "Couldn't import data.".
                var adminExportData = TypeConversion.DeserializeDataContract<AdminExportData>(data);
                var importData = new AdminImportData { Objects = adminExportData.Objects, IdsToName = adminExportData.IdsToName };
                if (projectDefinition != null) {
                    ReplaceProjectReferences(importData, projectDefinition);
                }
                ImportData(sessionId, importData, overwrite);
            } catch (Exception e) {
                _logger.Error("Couldn't import data.", e);
                throw;
            }
        }

        /// <summary>
        /// For each role access right whose key parses as a Guid already present in IdsToName, the
        /// mapped name is replaced with the target project's name. Keys that are not Guids, or are
        /// not in the map, are left unchanged.
        /// </summary>
        private void ReplaceProjectReferences(AdminImportData importData, ProjectDefinition projectDefinition) {
            foreach (Role role in importData.Objects.OfType<Role>()) {
                foreach (var accessRight in role.AccessRights) {
                    Guid id;
                    if (Guid.TryParse(accessRight.Key, out id) && importData.IdsToName.ContainsKey(id)) {
                        importData.IdsToName[id] = projectDefinition.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Decodes a package without saving anything, turning its objects into authentication data
        /// for preview. A deserialization failure becomes an InsightException of type
        /// WrongImportFile, which the outer handler logs a second time and rethrows.
        /// </summary>
        public AdminImportData GetAdminImportData(Guid sessionId, byte[] data) {
            try {
                _logger.DebugFormat("Getting import data...");
                _serviceProvider.CheckSession(sessionId, true);
                AdminExportData adminExportData;
                try {
                    adminExportData = TypeConversion.DeserializeDataContract<AdminExportData>(data);
                } catch (Exception e) {
                    _logger.Error("Couldn't read admin import file.", e);
                    throw new InsightException("Admin import file has incorrect format.", InsightExceptionType.WrongImportFile);
                }
                return new AdminImportData {
                    Data = InsightAuthenticationData.CreateAuthenticationData(adminExportData.Objects), 
                    IdsToName = adminExportData.IdsToName
                };
            } catch (Exception e) {
                _logger.Error("Couldn't get import data.", e);
                throw;
            }
        }

        public void ImportData(Guid sessionId, AdminImportData data, bool overwrite) {
            try {
                _logger.DebugFormat("Importing data...");
                var session = _serviceProvider.GetSession(sessionId, true);
                var cache = _serviceProvider.GetServiceCache(session);

                List<InsightObject> objectsToImport = new List<InsightObject>();
                // Overwrite imports every object in the package. For users that already exist, the
                // stored password is copied onto the imported user object, so existing passwords
                // are kept.
                if (overwrite) {
                    objectsToImport = data.Objects;
                    var usersForUpdate = objectsToImport.Where(o => o is InsightUser && InsightObjectFactory.HasObject(session, cache, o)).ToList();
                    foreach (InsightObject user in usersForUpdate) {
                        var objectType = user.GetObjectType();
                        var insightObjectHelper = InsightObjectFactory.GetHelper(objectType);
                        var objectFromDB = insightObjectHelper.GetById(session, cache, user.Id);
                        if (objectFromDB != null) {
                            ((InsightUser)user).Password = ((InsightUser)objectFromDB).Password;
                        }
                    }
                } else {
                    // Without overwrite, objects that already exist are skipped and the stored
                    // versions stay untouched.
                    objectsToImport = data.Objects.Where(o => !InsightObjectFactory.HasObject(session, cache, o)).ToList();
                }

                // The set of incoming ids is passed to UpdateReferences, so each object's
                // references can be checked against the objects arriving in the same batch.
                HashSet<Guid> idsToImport = new HashSet<Guid>(objectsToImport.Select(o => o.Id));
                foreach (InsightObject obj in objectsToImport) {
                    // References are updated just before each save, one object at a time in
                    // package order. A failure stops the loop and leaves the earlier objects
                    // already saved.
                    InsightObjectFactory.GetHelper(obj.GetObjectType()).UpdateReferences(session, cache, obj, data.IdsToName, idsToImport);
                    InsightObjectFactory.Save(session, cache, obj);
                }
            } catch (Exception e) {
                _logger.Error("Couldn't import data.", e);
                throw;
            }
        }
    }
}
