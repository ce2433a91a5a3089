// Stands in for what .NET's DataContract formatter does with an operation's known types (a contract's [ServiceKnownType]):
// it serializes every operation with them. Mono 6.8's formatter (BaseMessagesFormatter) takes them only for asynchronous
// (Begin/End) operations, so a derived type in a synchronous operation (e.g. a RecordDocument sent as DocumentBase) is
// refused ("... is not expected"). 012's Web.config adds it to DataService's endpoints, 014's ProxyFactory to its channels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace WcfDataService
{
    /// <summary>
    /// The configuration element of <see cref="KnownTypesBehavior"/>.
    /// </summary>
    public sealed class KnownTypesBehaviorExtension : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(KnownTypesBehavior);

        protected override object CreateBehavior() => new KnownTypesBehavior();
    }

    /// <summary>
    /// Serializes each operation of the endpoint's contract with the operation's known types.
    /// </summary>
    public sealed class KnownTypesBehavior : IEndpointBehavior
    {
        /// <summary>
        /// Runs before the operations' formatters are made; each takes its operation's serializer behaviour then (Mono
        /// gives an operation none: its formatter then makes plain DataContractSerializers).
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                var behavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (behavior is KnownTypesSerializerBehavior)
                    continue;
                operation.Behaviors.Remove(behavior);
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation, behavior ?? new DataContractSerializerOperationBehavior(operation)));
            }
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }

        /// <summary>
        /// Makes the operation's serializers with its known types.
        /// </summary>
        private sealed class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription _operation;

            public KnownTypesSerializerBehavior(OperationDescription operation, DataContractSerializerOperationBehavior behavior)
                : base(operation, behavior.DataContractFormatAttribute)
            {
                _operation = operation;
                MaxItemsInObjectGraph = behavior.MaxItemsInObjectGraph;
                IgnoreExtensionDataObject = behavior.IgnoreExtensionDataObject;
                DataContractSurrogate = behavior.DataContractSurrogate;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes) =>
                base.CreateSerializer(type, name, ns, (knownTypes ?? new Type[0]).Union(_operation.KnownTypes).ToList());

            public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes) =>
                base.CreateSerializer(type, name, ns, (knownTypes ?? new Type[0]).Union(_operation.KnownTypes).ToList());
        }
    }
}
