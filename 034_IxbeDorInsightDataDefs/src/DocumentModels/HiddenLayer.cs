/*
 * Holds the settings of one hidden layer, its neuron kind and neuron count, as a serializable
 * object that raises PropertyChanged whenever either property is set, so a bound editor sees each
 * edit. Two layers are equal when both values match, and the hash combines the same two values.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Runtime.Serialization;

#endregion

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    ///   Defines the hidden layer
    /// </summary>
    [Serializable]
    [DataContract]
    public class HiddenLayer : INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults match the DefaultValue attributes below, so a new layer is a sigmoid
        /// layer of 10 neurons.
        /// </summary>
        private ENeuronLayer _layerKind = ENeuronLayer.Sigmoid;
        private int _neuronsCount = 10;

        /// <summary>
        ///   Raised when property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///   Defines a neuron type
        /// </summary>
        [DataMember]
        [DefaultValue(ENeuronLayer.Sigmoid)]
        [DisplayName("Layer")]
        public ENeuronLayer LayerKind
        {
            get { return _layerKind; }
            set
            {
                // Assigns and notifies with no check for an unchanged value, so setting the same
                // kind again still raises PropertyChanged.
                _layerKind = value;
                OnPropertyChanged("LayerKind");
            }
        }

        /// <summary>
        ///   Number of neurons in this layer
        /// </summary>
        [DataMember]
        [DefaultValue(10)]
        [DisplayName("Neurons count")]
        public int NeuronsCount
        {
            get { return _neuronsCount; }
            set
            {
                _neuronsCount = value;
                OnPropertyChanged("NeuronsCount");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Equals

        public bool Equals(HiddenLayer other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other._layerKind, _layerKind) && other._neuronsCount == _neuronsCount;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so an instance of a derived class is never equal to a
            // HiddenLayer.
            if (obj.GetType() != typeof (HiddenLayer)) return false;
            return Equals((HiddenLayer) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply wrap instead of throwing. Example: a kind hashing to
                // 1 with 10 neurons gives 1*397=397, then 397 XOR 10 = 391.
                return (_layerKind.GetHashCode()*397) ^ _neuronsCount;
            }
        }

        #endregion Equals
    }
}
