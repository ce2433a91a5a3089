/*
 * Caches R model files per project and model, keeping one ModelContainer for each pair of project
 * source id and model id in a concurrent dictionary, created on first request. A container hands
 * out its current file while the serializer's generation date is not newer than it. Otherwise it
 * loads the data under a lock and replaces the file, and each file handed out is rented through
 * TryRent. UpdateModel saves a freshly built model through the serializer and offers the file to
 * the container, which keeps it only if it is newer. Disposing the dispatcher disposes every
 * container and, through it, its current file.
 */
using IxbeDor.Insight.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class RModelFileDispatcher : IDisposable
    {
        public RModelFileDispatcher(string modelDirectory, IRModelDataSerializer modelDataSerializer)
        {
            if (string.IsNullOrEmpty(modelDirectory))
            {
                throw new ArgumentNullException(nameof(modelDirectory));
            }

            if (modelDataSerializer == null)
            {
                throw new ArgumentNullException(nameof(modelDataSerializer));
            }

            ModelDirectory = modelDirectory;
            ModelDataSerializer = modelDataSerializer;
            Models = new ConcurrentDictionary<ObjectSource, ModelContainer>();
        }

        public string ModelDirectory { get; }

        private IRModelDataSerializer ModelDataSerializer { get; }

        /// <summary>
        /// The key combines project source id and model id, so the same model id in two projects
        /// gets separate containers.
        /// </summary>
        private ConcurrentDictionary<ObjectSource, ModelContainer> Models { get; }

        public RModelFile GetModelFile(Project project, ObjectId modelId, LogWriter log = null)
        {
            var container = GetModelContainer(project, modelId);

            // A null project is rejected inside GetModelContainer before any container is created.
            return container.GetModelFile(project, log);
        }

        public RModelFileReadOnlyKeyedCollection GetModelFiles(Project project,
            ISet<ObjectId> modelIds, LogWriter log = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (modelIds == null)
            {
                throw new ArgumentNullException(nameof(modelIds));
            }

            // With integrated R support, no model files are prepared, and callers receive null
            // rather than an empty collection.
            if (project.DeployConnection.UseIntegratedRSupport)
            {
                return null;
            }

            var collection = new RModelFileKeyedCollection();

            // If any model fails to load, the files already collected are disposed before the
            // exception is rethrown, so no partial collection is left behind.
            try
            {
                foreach (var modelId in modelIds)
                {
                    var modelFile = GetModelFile(project, modelId, log);

                    // The collection is keyed by ModelId, and modelIds is a set, so the input
                    // itself produces no duplicate keys.
                    collection.Add(modelFile);
                }
            }
            catch
            {
                collection.DisposeAll();

                throw;
            }

            // The read-only wrapper takes over the files, and disposing it disposes each of them.
            return new RModelFileReadOnlyKeyedCollection(collection);
        }

        public void UpdateModel(Project project, RModelFile modelFile, DateTimeRange dateTimeRange,
            DateTime generationTime, string userName, LogWriter log = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (modelFile == null)
            {
                throw new ArgumentNullException(nameof(modelFile));
            }

            var model = modelFile.GetModel();

            // The model is saved first. The file is then closed to changes and only afterwards
            // offered to the container, so a failed save leaves the cached file untouched.
            ModelDataSerializer.SaveModel(project, modelFile.ModelId, model, dateTimeRange, generationTime, userName, log);

            modelFile.DisableFileChanges();

            var container = GetModelContainer(project, modelFile.ModelId);

            container.UpdateModelFile(modelFile);
        }

        private ModelContainer GetModelContainer(Project project, ObjectId modelId)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            var projectId = project.SourceId;
            var key = new ObjectSource(projectId, modelId);

            // The factory ignores k and uses the captured modelId. Under contention GetOrAdd can
            // run the factory more than once, but only one container is stored per key.
            return Models.GetOrAdd(key, k => new ModelContainer(modelId, ModelDirectory, ModelDataSerializer));
        }

        public void Dispose()
        {
            Models.Values.DisposeAll();
        }

        private sealed class RModelFileKeyedCollection : KeyedItemCollection<ObjectId, RModelFile>
        {
            protected override ObjectId GetKeyForItem(RModelFile item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                return item.ModelId;
            }
        }

        /// <summary>
        /// Read-only view over the collected files whose Dispose disposes every contained file;
        /// callers of GetModelFiles own it.
        /// </summary>
        internal sealed class RModelFileReadOnlyKeyedCollection : ReadOnlyKeyedItemCollection<ObjectId, RModelFile>, IDisposable
        {
            public RModelFileReadOnlyKeyedCollection(KeyedItemCollection<ObjectId, RModelFile> items) :
                base(items)
            {
            }

            public void Dispose()
            {
                Items.DisposeAll();
            }
        }

        private class ModelContainer : IDisposable
        {
            /// <summary>
            /// Serializes loading, replacement and updates of File. The lock-free fast path reads
            /// File into a local before checking it.
            /// </summary>
            private object SyncRoot { get; } = new object();

            public ModelContainer(ObjectId modelId, string modelDirectory, IRModelDataSerializer modelDataSerializer)
            {
                if (modelDataSerializer == null)
                {
                    throw new ArgumentNullException(nameof(modelDataSerializer));
                }

                ModelId = modelId;
                ModelDirectory = modelDirectory;
                ModelDataSerializer = modelDataSerializer;
            }

            public ObjectId ModelId { get; }

            public string ModelDirectory { get; }

            public IRModelDataSerializer ModelDataSerializer { get; }

            private RModelFile File { get; set; }

            public RModelFile GetModelFile(Project project, LogWriter log = null)
            {
                // The stored generation date is queried on every call, before any lock, so a newer
                // stored model invalidates the cached file even when one exists.
                var actualDate = ModelDataSerializer.GetModelGenerationDate(project, ModelId, log);
                var actualFile = GetActualModel();

                if (actualFile != null)
                {
                    return actualFile;
                }

                lock (SyncRoot)
                {
                    // Checked again inside the lock, so callers that all missed the fast path load
                    // the data only once; later ones pick up the file the first one stored.
                    actualFile = GetActualModel();

                    if (actualFile == null)
                    {
                        var data = ModelDataSerializer.LoadModel(project, ModelId, log);
                        // Both stored data and a generation date are required. Empty data or a
                        // missing date is reported as a model that has not been generated.
                        if (data.Length == 0 || !actualDate.HasValue)
                        {
                            throw new DataProcessingException(
                                $"Data for R model {ModelId} not found. Please generate model.", true);
                        }

                        actualFile = RModelFile.Create(ModelId, ModelDirectory, actualDate.Value, data, log);
                        // The new file is rented for this caller before it is published as File.
                        // The previous file is then disposed.
                        actualFile.TryRent();

                        File?.Dispose();
                        File = actualFile;
                    }

                }

                return actualFile;

                RModelFile GetActualModel()
                {
                    var file = File;
                    // With a cached generation time T1 and a stored date T2 later than T1, the
                    // cached file is rejected and reloaded. A null actualDate makes the lifted
                    // comparison false, so the cached file is kept. A failed TryRent also forces a
                    // reload.
                    if (file == null || actualDate > file.GenerationTime || !file.TryRent())
                    {
                        return null;
                    }

                    return file;
                }
            }

            public void UpdateModelFile(RModelFile file)
            {
                if (file == null)
                {
                    throw new ArgumentNullException(nameof(file));
                }
                lock (SyncRoot)
                {
                    var oldFile = File;
                    // Files with an older or equal generation time are ignored, so an out-of-order
                    // update cannot replace a newer file. If TryRent fails, File stays as it was.
                    if (oldFile == null || file.GenerationTime > oldFile.GenerationTime)
                    {
                        if (file.TryRent())
                        {
                            File = file;

                            // The old file is disposed only after the new one is in place.
                            oldFile?.Dispose();
                        }
                    }
                }
            }

            public void Dispose()
            {
                File?.Dispose();
            }
        }
    }
}
