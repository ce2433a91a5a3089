/*
 * Neuron layer kinds: linear, sigmoid or logarithmic, with Linear as the 0 default.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    [Serializable]
    public enum ENeuronLayer
    {
        [EnumMember]
        Linear,
        [EnumMember]
        Sigmoid,
        [EnumMember]
        Logarithmic,
    }
}
