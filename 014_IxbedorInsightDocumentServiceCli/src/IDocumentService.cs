using System;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using BR = IxbeDor.Insight.Common.RepositoryInterfaces;
using System.ServiceModel;

namespace Ixbedor.Insight.DocumentServiceClient
{
    /// <summary>
    /// Интерфейс сервиса для работы с документами.
    /// </summary>
    [ServiceContract(Namespace = "DataServiceNamespace")]
    public interface IDocumentService : ILoginProvider
    {
        /// <summary>
        /// Получить документ указанной категории с указанными ид. и названием
        /// </summary>
        /// <param name="documentId">Идентификатор документа</param>
        /// <param name="documentName">Имя документа</param>
        /// <param name="documentCategory">Категория искомого документа</param>
        /// <param name="document">Найденный (или не найденный) документ</param>
        /// <returns>true - если документ найден; false - если документ не найден</returns>
        [OperationContract]
        bool TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory, out DocumentBase document);

        /// <summary>
        /// Загружает дескрипторы документов, отвечающих заданной категории
        /// </summary>
        /// <param name="documentCategory">Категория документа</param>
        /// <returns>Дескрипторы документов, отвечающих заданной категории, если таковых нет - то пустой массив</returns>
        [OperationContract]
        BR.DocumentDescriptor[] GetDescriptorsByCategory(ComponentToken token, string documentCategory);

        /// <summary>
        /// Загружает дескрипторы документов
        /// </summary>
        /// <param name="categories">Категории</param>
        /// <returns>Дескрипторы документов</returns>
        [OperationContract]
        BR.DocumentDescriptor[] GetDescriptorsByCategoryies(ComponentToken token, string[] categories);

        /// <summary>
        /// Загружает документы по категории
        /// </summary>
        /// <param name="documentCategory">Категории искомых документов</param>
        /// <returns>Найденные документы</returns>
        [OperationContract]
        DocumentBase[] LoadDocumentsByCategory(ComponentToken token, params string[] documentCategory);


        /// <summary>
        /// сохранить Джоб
        /// </summary>
        [OperationContract]
        long SaveJob(ComponentToken token, JobDS job, long jobId);

        /// <summary>
        /// Установить статус джоба
        /// </summary>
        [OperationContract]
        void SetJobStatus(ComponentToken token, long jobId, ExecutionStatus status);

        /// <summary>
        /// Удаляет джоб
        /// </summary>
        [OperationContract]
        void DeleteJob(ComponentToken token, long jobId, bool isDeleteLoadedData);

        /// <summary>
        /// Загружает или создает документ заданной категории
        /// </summary>
        /// <param name="category">тип/категория документа</param>
        [OperationContract]
        DocumentBase LoadOrCreateDocuments(ComponentToken token, string category);

        /// <summary>
        /// Загружает несколько документов заданной категории, имеющих определенное имя.
        /// Полезно при обеспечении доступа к таким документам по логическому имени, когда имеется несколько таких документов.
        /// </summary>
        /// <param name="category">категория документа</param>
        /// <param name="documentName">название документа</param>
        [OperationContract]
        DocumentBase[] LoadDocumentsByName(ComponentToken token, string category, string documentName);
    }    
}
