/*
 * Recursively bisects the cluster objects into a binary tree of boxes, one histogram-backed
 * analyzed dimension per axis, then reads clusters out of that tree. Each node computes volume as
 * the product of its dimensions' bin counts, density as objects per volume, and power as its share
 * of all objects. Engine calls Split on the root, which builds the whole tree at once, then
 * FillClusterCandidatesList to collect the topmost dense nodes, then GetClusters on each
 * candidate, and finally PrepareCluster on the chosen nodes. Thresholds come from the shared
 * EngineEnvironment, so each must be set before the call that reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.Common.ClusterAnalysis.Ranges;
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;
using ScatterClusterAnalysis.Engine.Stuff;

namespace ScatterClusterAnalysis.Engine
{
    // Здесь представлено описание сущности: раздел
    // part = [lo_0, hi_0] \ge [lo_1, h_1) \ge ... \ge [lo_{d-1}, hi_{d-1}]
    public class Partition
    {
        #region Fields

        private readonly ClusterObject[] _objects;

        private AnalyzedDimension[] _dimensions;

        private EngineEnvironment _environment;

        private PartitionStatus _status;

        private Partition _leftChild;
        private Partition _rightChild;
        private Partition _parent;

        private double _volume;

        private double _density;

        private AnalyzedDimension _splitDimension;

        private int _splitIndex;

       
        /// <summary>
        /// Created with the node; Power is set in CalculatePartitionProperties, while ranges and
        /// averages are set only in PrepareCluster.
        /// </summary>
        private readonly Cluster _cluster;

        #endregion Fields

        #region Constructors

        internal Partition(EngineEnvironment aEnv, AnalyzedDimension[] aDimensions)
            : this(aEnv, aDimensions, aEnv.ClusterObjects, null)
        {
        }

        /// <summary>
        /// Children receive the parent's split objects and rebuilt dimensions; the root gets all
        /// objects and the engine's analyzed dimensions.
        /// </summary>
        private Partition(EngineEnvironment aEnv, AnalyzedDimension[] aDimensions, ClusterObject[] aObjects, Partition aParent)
        {
            _cluster = new Cluster
            {
                ObjectsCount = aObjects.Length
            };

            _objects = aObjects;
            _environment = aEnv;
            _dimensions = aDimensions;
            _parent = aParent;

            CalculatePartitionProperties();
        }

        #endregion Constructors

        #region Properties

        public ClusterObject[] Objects
        {
            get
            {
                return _objects;
            }
        }

        internal double Volume
        {
            get
            {
                return _volume;
            }
        }

        private bool IsLeafPartition
        {
            get
            {
                return (_leftChild == null) && (_rightChild == null);
            }
        }

        private bool IsSatisfiesDensity
        {
            get
            {
                return _density >= _environment.MinimalPartitionDensity;
            }
        }

        private bool IsSatisfiesPower
        {
            get
            {
                return _cluster.Power >= _environment.Configuration.Power;
            }
        }

        private int ObjectCount
        {
            get
            {
                return _objects.Length;
            }
        }

        public Cluster Cluster
        {
            get
            {
                return _cluster;
            }
        }

        #endregion Properties

        #region Methods

        private double GetVolume()
        {
            return _dimensions.Aggregate(1.0, (current, dimension) => current * dimension.Histogram.BinsCount);
        }

        /// <summary>
        /// Example: 3 dimensions with 4, 5 and 2 bins give volume 40; 120 objects then give density
        /// 3, and out of 1000 objects in total, power 0.12.
        /// </summary>
        private void CalculatePartitionProperties()
        {
            _volume = GetVolume();
            _density = ObjectCount / _volume;
            _cluster.Power = ObjectCount / (double)_environment.ClusterObjects.Length;
        }

        /// <summary>
        /// Asks every dimension for a split bin and keeps the one whose bin count, scaled by bin
        /// count over object count, is smallest, that is, the least crowded bin compared with an
        /// even spread: 10 objects in a bin of 5 bins over 100 objects scores 0.5. If no dimension
        /// offers a split, the status becomes SplitError when the by-reference binning flag ends up
        /// true, and InaccuracyError otherwise.
        /// </summary>
        private AnalyzedDimension GetSplitDimension(out int aBinIndex)
        {
            AnalyzedDimension dimension = null;

            aBinIndex = -1;

            var isBinningByValue = false;

            var minimalMaxPower = double.MaxValue;

            foreach (var d in _dimensions)
            {
                var tempBinIndex = d.FindSplitIndex(ObjectCount, ref isBinningByValue, _environment);

                if (tempBinIndex != -1)
                {
                    var maxPower = (double)d.Histogram[tempBinIndex] * d.Histogram.BinsCount / ObjectCount;

                    if (maxPower < minimalMaxPower)
                    {
                        dimension = d;
                        aBinIndex = tempBinIndex;
                        minimalMaxPower = maxPower;
                    }
                }
            }

            if (dimension == null)
            {
                _status = isBinningByValue ? PartitionStatus.SplitError : PartitionStatus.InaccuracyError;
            }
            else
            {
                _status = PartitionStatus.Active;
            }

            return dimension;
        }

        /// <summary>
        /// The chosen dimension splits at the bin and divides the objects; every other dimension is
        /// rebuilt for the left and right object sets, so each child gets a full dimension array in
        /// the same order.
        /// </summary>
        private void Split(AnalyzedDimension aDimension, int aBinIndex)
        {
            var splittedDimension = aDimension.Split(aBinIndex, _objects);
            var leftDimension = new AnalyzedDimension[_dimensions.Length];
            var rightDimension = new AnalyzedDimension[_dimensions.Length];

            for (var i = 0; i < _dimensions.Length; i++)
            {
                if (_dimensions[i] == aDimension)
                {
                    leftDimension[i] = splittedDimension.Left;
                    rightDimension[i] = splittedDimension.Right;
                }
                else
                {
                    AnalyzedDimension leftdim;
                    AnalyzedDimension rightdim;
                    _dimensions[i].Split(splittedDimension.LeftObjects, splittedDimension.RightObjects, out leftdim, out rightdim);
                    leftDimension[i] = leftdim;
                    rightDimension[i] = rightdim;
                }

            }

            _leftChild = CreateChildPartition(leftDimension, splittedDimension.LeftObjects);
            _rightChild = CreateChildPartition(rightDimension, splittedDimension.RightObjects);
        }

        /// <summary>
        /// Each child splits at once, so the whole tree is built depth first during the root's
        /// Split call.
        /// </summary>
        private Partition CreateChildPartition(AnalyzedDimension[] aDimensions, ClusterObject[] aObjects)
        {
            var partition = new Partition(_environment, aDimensions, aObjects, this);
            partition.Split();
            return partition;
        }

        /// <summary>
        /// A leaf qualifies when it meets the configured power and is not the root. An inner node
        /// denser than its parent, or the candidate itself, prefers clusters found among its
        /// children and falls back to itself. An inner node no denser than its parent passes the
        /// search to its children only if it meets the power; otherwise its subtree is dropped.
        /// </summary>
        private void GetClusters(Partition aParentPartition, List<Partition> aClusters)
        {
            if (IsLeafPartition)
            {
                if (IsSatisfiesPower && (_parent != null))
                {
                    aClusters.Add(this);
                }
            }
            else if ((aParentPartition == null) || (_density > aParentPartition._density))
            {
                var helpList = new List<Partition>();

                GetChildClusters(helpList);

                if ((helpList.Count == 0) && IsSatisfiesPower && (_parent != null))
                {
                    aClusters.Add(this);
                }
                else
                {
                    aClusters.AddRange(helpList);
                }
            }
            else if (IsSatisfiesPower)
            {
                GetChildClusters(aClusters);
            }
        }

        private void GetChildClusters(List<Partition> aClusters)
        {
            _leftChild.GetClusters(this, aClusters);
            _rightChild.GetClusters(this, aClusters);
        }

        // залезаем в родителей и смотрим соответствуют ли они условиям,
        // если да, то в список не добавляем, иначе добавляем
        // в списке оставляем только кандидатов, не пересекающихся друг с другом
        // (т.е. избавляемся от "дубликатов")
        // По сути в списке останутся кандидаты, которые не удовлетворяют
        // либо условию плотности, либо условию объема
        private void CheckAndAddCandidate(Partition aPartition)
        {
            // Only the top node of a dense chain qualifies: it must meet the density while its
            // parent, if any, does not.
            if (aPartition.IsSatisfiesDensity && ((aPartition._parent == null) || !aPartition._parent.IsSatisfiesDensity))
            {
                if (aPartition.IsSatisfiesPower)
                {
                    if (_environment.ClusterCandidates.Any(aPartition.IsChildOf))
                    {
                        // нет смысла добавлять этот раздел в список кандидатов,
                        // так как есть уже кандидат, являющийся родителем aPartition
                        return;
                    }

                    var partitions = GetListOfInheritorsInCandidateList(aPartition);
                    if (partitions.Count != 0)
                    {
                        // в списке есть разделы, для которых текущий - родитель
                        // удаляем их, так как для них найдется более лучший кандидат - родитель
                        foreach (var p in partitions)
                        {
                            _environment.ClusterCandidates.Remove(p);
                        }
                    }

                    _environment.ClusterCandidates.Add(aPartition);
                }
            }
        }

        // из списка кандидатов выберает те разделы, для которых текущий - родитель
        private List<Partition> GetListOfInheritorsInCandidateList(Partition aPartition)
        {
            return _environment.ClusterCandidates.Where(candidate => candidate.IsChildOf(aPartition)).ToList();
        }

        // является ли текущий раздел наследником для одного из элементов в кластерном списке
        private bool IsChildOf(Partition aParentCandidate)
        {
            var parent = this;
            while ((parent != null) && (parent != aParentCandidate))
            {
                parent = parent._parent;
            }

            return parent == aParentCandidate;
        }

        #endregion Methods

        #region Internal API

        // запускает деление на дочерние разделы
        internal void Split()
        {
            // Nodes with at most MinimalPartitionSize objects stay leaves, as do nodes with no
            // usable split dimension, whose status GetSplitDimension sets.
            if (ObjectCount > _environment.MinimalPartitionSize)
            {
                _splitDimension = GetSplitDimension(out _splitIndex);

                if (_splitDimension != null)
                {
                    Split(_splitDimension, _splitIndex);
                    return;
                }
            }
        }

        // возвращает максимальную плотность среди всех дочерних потомков (для листов - плотность текущего раздела)
        internal double GetMaxDensity()
        {
            if (IsLeafPartition)
            {
                return _density;
            }

            return Math.Max(_density, Math.Max(_leftChild.GetMaxDensity(), _rightChild.GetMaxDensity()));
        }

        // заполняет множество кластерных кандидатов
        internal void FillClusterCandidatesList()
        {
            // Each leaf climbs to the highest ancestor in an unbroken chain of dense nodes; a leaf
            // that is not dense is passed on unchanged and then rejected by CheckAndAddCandidate.
            if (IsLeafPartition)
            {
                var candidate = this;
                // идем к корню, выискиваем самый элеменый раздел,
                // удовлетворящий одновременно двум условиям: (плотности и объема)
                while (candidate.IsSatisfiesDensity && (candidate._parent != null) && candidate._parent.IsSatisfiesDensity)
                {
                    candidate = candidate._parent;
                }

                CheckAndAddCandidate(candidate);
            }
            else
            {
                _leftChild.FillClusterCandidatesList();
                _rightChild.FillClusterCandidatesList();
            }
        }

        // возвращает корректные кластерные разделы из которых образуются кластеры
        internal IEnumerable<Partition> GetClusters()
        {
            // A null parent sends the candidate itself into the denser-than-parent branch.
            var clusters = new List<Partition>();

            GetClusters(null, clusters);

            return clusters;
        }


        // Здесь формируется кластер, его диапазоны. Здесь находится обучающее множество.
        internal void PrepareCluster()
        {
            // These arrays follow the node's dimension order, which matches the engine's, so
            // cluster range i lines up with overall range i.
            _cluster.Ranges = new VisibleRange[_dimensions.Length];
            _cluster.AvarageValues = new object[_dimensions.Length];

            // уточняем разделители и расчитываем характеристики кластера
            for (var i = 0; i < _dimensions.Length; i++)
            {
                // Borders are recalculated on this node's dimensions before the range and average
                // are read from them.
                _dimensions[i].RecalculateBorders(_objects);
                _cluster.Ranges[i] = _dimensions[i].GetRange(_objects);
                _cluster.AvarageValues[i] = _dimensions[i].GetAverageValue(_objects);
            }

            // формирование обучающего множества
            foreach (var clusterObject in _objects)
            {
                // Overwrites any cluster previously assigned to the object.
                clusterObject.Cluster = _cluster;
            }
        }

        #endregion Internal API
    }
}
