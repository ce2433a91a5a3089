/*
 * Turns the admin data that was chosen for import or export into XML bytes and back, and reads
 * chosen data sources from XML bytes. Every method wraps any failure in an Exception with a fixed
 * message, with the cause as its inner exception. The readers find nodes by position and by
 * element name, so their input must follow the layout these methods write or expect.
 */
using System;
using System.IO;
using System.Xml;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    public static class ImportExportCustomSerializer
	{
		/// <summary>
		/// Layout: SelectedAdminData &gt; SelectedCategories &gt; SelectedAdminCategory (AllDocs,
		/// Category, Overwrite, SelectedDocuments &gt; SelectedAdminDocument (Id, Name,
		/// Overwrite)). Child order matches what DeserializeSelectedAdminData looks up by name.
		/// </summary>
		public static byte[] SerializeSelectedAdminData(SelectedAdminData selectedAdminData)
		{
			try
			{
				using (var memstream = new MemoryStream())
				{
					var xmlDocument = new XmlDocument();

					var root = xmlDocument.CreateElement("SelectedAdminData");
					var selectedCategoriesElement = xmlDocument.CreateElement("SelectedCategories");

					foreach (var selectedCategory in selectedAdminData.SelectedCategories)
					{
						var selectedAdminCategoryElement = xmlDocument.CreateElement("SelectedAdminCategory");

						var selectedCategoryAllDocsElement = xmlDocument.CreateElement("AllDocs");
						// bool.ToString gives "True" or "False", which Boolean.Parse reads back.
						selectedCategoryAllDocsElement.InnerText = selectedCategory.AllDocs.ToString();

						selectedAdminCategoryElement.AppendChild(selectedCategoryAllDocsElement);

						var selectedCategoryCategoryElement = xmlDocument.CreateElement("Category");
						selectedCategoryCategoryElement.InnerText = selectedCategory.Category;

						selectedAdminCategoryElement.AppendChild(selectedCategoryCategoryElement);

						var selectedCategoryOverwriteElement = xmlDocument.CreateElement("Overwrite");
						selectedCategoryOverwriteElement.InnerText = selectedCategory.Overwrite.ToString();
						selectedAdminCategoryElement.AppendChild(selectedCategoryOverwriteElement);


						var selectedCategorySelectedDocumentsElement = xmlDocument.CreateElement("SelectedDocuments");

						foreach (var selectedDocument in selectedCategory.SelectedDocuments)
						{
							var selectedAdminDocumentElement = xmlDocument.CreateElement("SelectedAdminDocument");

							var selectedDocumentIdElement = xmlDocument.CreateElement("Id");
							// Guid.ToString uses the hyphenated form, which Guid.Parse accepts.
							selectedDocumentIdElement.InnerText = selectedDocument.Id.ToString();
							selectedAdminDocumentElement.AppendChild(selectedDocumentIdElement);

							var selectedDocumentNameElement = xmlDocument.CreateElement("Name");
							selectedDocumentNameElement.InnerText = selectedDocument.Name;
							selectedAdminDocumentElement.AppendChild(selectedDocumentNameElement);

							var selectedDocumentOverwriteElement = xmlDocument.CreateElement("Overwrite");
							selectedDocumentOverwriteElement.InnerText = selectedDocument.Overwrite.ToString();
							selectedAdminDocumentElement.AppendChild(selectedDocumentOverwriteElement);

							selectedCategorySelectedDocumentsElement.AppendChild(selectedAdminDocumentElement);	
						}

						selectedAdminCategoryElement.AppendChild(selectedCategorySelectedDocumentsElement);

						selectedCategoriesElement.AppendChild(selectedAdminCategoryElement);


					}

					root.AppendChild(selectedCategoriesElement);
					xmlDocument.AppendChild(root);
					// The whole document is saved before ToArray, so the bytes hold the complete
					// XML.
					xmlDocument.Save(memstream);
					return memstream.ToArray();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not serialize selected admin data", ex);
			}
		}

        /// <summary>
        /// Reverses SerializeSelectedAdminData. A missing element gives a null node, so the next
        /// InnerText access throws. A bad bool or Guid text throws from Parse. Both end up wrapped
        /// in the exception below.
        /// </summary>
        public static SelectedAdminData DeserializeSelectedAdminData(byte[] adminData)
        {
            try
            {
                var selectedAdminData = new SelectedAdminData();

                using (var memstream = new MemoryStream(adminData))
                {
                    XmlDocument xmlDocument = XmlHelper.Load(memstream);

                    var root = xmlDocument.DocumentElement;

                    // The first child of the root is taken as the categories container, so any
                    // node before it, such as a comment, would make the loop read the wrong node.
                    var selectedCategoriesElement = root.FirstChild;

                    // The children are not checked by name; each one is read as a category.
                    foreach (XmlNode categoryElement in selectedCategoriesElement.ChildNodes)
                    {
                        var allDocsElement = categoryElement["AllDocs"];
                        var allDocs = Boolean.Parse(allDocsElement.InnerText);

                        var categoryElt = categoryElement["Category"];

                        var overwriteElement = categoryElement["Overwrite"];
                        var overwrite = Boolean.Parse(overwriteElement.InnerText);

                        var selectedCategory = new SelectedAdminCategory(allDocs, categoryElt.InnerText)
                        {
                            Overwrite = overwrite
                        };

                        var selectedDocuments = categoryElement["SelectedDocuments"];

                        foreach (XmlNode selectedDocument in selectedDocuments.ChildNodes)
                        {
                            var idElt = selectedDocument["Id"];
                            var id = Guid.Parse(idElt.InnerText);

                            var name = selectedDocument["Name"];

                            var overwriteElt = selectedDocument["Overwrite"];
                            var overwriteProp = Boolean.Parse(overwriteElt.InnerText);

                            var selDoc = new SelectedAdminDocument(id, name.InnerText)
                            {
                                Overwrite = overwriteProp
                            };

                            // Documents are added in file order, so their order is kept.
                            selectedCategory.SelectedDocuments.Add(selDoc);

                        }

                        selectedAdminData.SelectedCategories.Add(selectedCategory);

                    }
                }
                return selectedAdminData;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not deserialize selected admin data", ex);
            }
        }

        /// <summary>
        /// Expected layout: root &gt; container &gt; one element per data source, holding
        /// DatasourceId and ConnectionInfos; each entry under ConnectionInfos holds
        /// ConnectionString, DatabaseTypeName and ProviderName. The error handling follows
        /// DeserializeSelectedAdminData.
        /// </summary>
        public static SelectedDatasourcesData DeserializeSelectedDatasourcesData(byte[] dsData)
        {
            try
            {
                var selectedDatasourcesData = new SelectedDatasourcesData();

                using (var memstream = new MemoryStream(dsData))
                {
                    XmlDocument xmlDocument = XmlHelper.Load(memstream);

                    var root = xmlDocument.DocumentElement;

                    // As above, the first child of the root must be the container of data sources.
                    var selectedDatasourcesElt = root.FirstChild;

                    foreach (XmlNode datasourceElt in selectedDatasourcesElt.ChildNodes)
                    {
                        var datasourceIdElt = datasourceElt["DatasourceId"];

                        var selectedDatasource = new SelectedDatasource {DatasourceId = Guid.Parse(datasourceIdElt.InnerText)};


                        var connectionInfos = datasourceElt["ConnectionInfos"];

                        foreach (XmlNode connectionInfo in connectionInfos.ChildNodes)
                        {
                            var connStringElt = connectionInfo["ConnectionString"];
                            var dbTypeNameElt = connectionInfo["DatabaseTypeName"];
                            var provNameElt = connectionInfo["ProviderName"];


                            var connInfo = new ConnectionInfo
                            {
                                ConnectionString = connStringElt.InnerText,
                                ProviderName = provNameElt.InnerText,
                                DatabaseTypeName = dbTypeNameElt.InnerText
                            };

                            // The list is never null here, because the SelectedDatasource
                            // constructor creates it.
                            selectedDatasource.ConnectionInfos.Add(connInfo);
                        }

                        selectedDatasourcesData.SelectedDatasources.Add(selectedDatasource);
                    }
                }
                return selectedDatasourcesData;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not deserialize selected datasources data", ex);
            }
        }

    }
}
