/*
 * Hands out partition keys in rotation and cuts table entities into lists that each share one
 * partition key and fit one batch, both sized by the static MaxBatch and PartitionCount values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using Microsoft.WindowsAzure.Storage.Table;

namespace Ixbedor.Insight.AzureCommon
{
    public static class AzurePartitionHelper
    {
        public static string GetPartition()
        {
            // The post-increment compares the old value: starting from 0, calls return "1" up to
            // "256", then the call that finds 256 resets index and returns "0", so 257 keys cycle.
            if (index++ == PartitionCount)
                index = 0;

            return index.ToString();
        }

        private static readonly Random Rng = new Random();
        private static int index = 0;

        public static int MaxBatch = 100;
        public static int PartitionCount = 256;

        public static IEnumerable<List<ITableEntity>> SplitIntoPartitionedSublists(IEnumerable<ITableEntity> items)
        {
            Dictionary<string, List<ITableEntity>> result = new Dictionary<string, List<ITableEntity>>();

            foreach (var item in items)
            {
                var key = item.PartitionKey;
                if (!result.ContainsKey(key))
                    result[key] = new List<ITableEntity>();

                result[key].Add(item);
            }

            List<List<ITableEntity>> r = new List<List<ITableEntity>>();
            foreach (string key in result.Keys)
            {
                List<ITableEntity> xx = result[key];

                // Each key's list is cut in MaxBatch steps; with 250 entities under one key and
                // MaxBatch 100 this yields lists of 100, 100 and 50.
                for (int i = 0; i < xx.Count; i += MaxBatch)
                {
                    r.Add(xx.Skip(i).Take(MaxBatch).ToList());
                }
            }

            return r;
        }

    }
}
