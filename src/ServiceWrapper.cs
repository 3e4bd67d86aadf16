using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens a session channel to the application server at net.tcp://{host}:{port}/.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel;

		public ServiceWrapper(string host, string port)
		{
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
				new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
			KnownTypesOperationBehavior.Apply(factory.Endpoint.Contract);
			Channel = factory.CreateChannel();
		}
	}

	/// <summary>
	/// Mono's WCF drops an operation's ServiceKnownType types on synchronous operations, so an
	/// object[] inside an object parameter fails to serialize; this hands them to the serializer.
	/// </summary>
	public class KnownTypesOperationBehavior : DataContractSerializerOperationBehavior
	{
		private readonly OperationDescription operation;

		public KnownTypesOperationBehavior(OperationDescription operation) : base(operation)
		{
			this.operation = operation;
		}

		public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			return base.CreateSerializer(type, name, ns, operation.KnownTypes);
		}

		public static void Apply(ContractDescription contract)
		{
			foreach (OperationDescription operation in contract.Operations)
			{
				if (operation.KnownTypes.Count == 0)
					continue;
				operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
				operation.Behaviors.Add(new KnownTypesOperationBehavior(operation));
			}
		}
	}
}
