using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace KactusDiscovery {
    /// <summary>
    /// Builds the client channel of contract T to the service at net.tcp://host:port/.
    /// </summary>
    public class ServiceWrapper<T> {
        ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port) {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                op.Behaviors.Add(new KnownTypesFormatter(op));
        }

        public T Channel {
            get { return factory.CreateChannel(); }
        }
    }

    /// <summary>
    /// Writes and reads each part of an operation's messages with a DataContractSerializer that is given
    /// the operation's known types, which Mono's own formatter leaves out, so that an object[] can travel in
    /// an object slot. The wire format is the one .NET Framework writes. Used by the client and the service.
    /// </summary>
    public class KnownTypesFormatter : IOperationBehavior, IClientMessageFormatter, IDispatchMessageFormatter {
        OperationDescription operation;
        ParameterInfo[] arguments;
        bool returns;

        public KnownTypesFormatter(OperationDescription operation) {
            this.operation = operation;
            arguments = operation.SyncMethod.GetParameters();
            returns = operation.SyncMethod.ReturnType != typeof(void);
        }

        public void AddBindingParameters(OperationDescription od, BindingParameterCollection parameters) {}
        public void ApplyClientBehavior(OperationDescription od, ClientOperation client) { client.Formatter = this; }
        public void ApplyDispatchBehavior(OperationDescription od, DispatchOperation dispatch) { dispatch.Formatter = this; }
        public void Validate(OperationDescription od) {}

        // On the client, Mono hands over the whole argument array: each part is found by its parameter's position.
        public Message SerializeRequest(MessageVersion version, object[] parameters) {
            MessageDescription request = operation.Messages[0];
            return Write(version, request, request.Body.Parts.Select(p => parameters[Position(p)]).ToArray());
        }

        public object DeserializeReply(Message message, object[] parameters) {
            MessageDescription reply = operation.Messages[1];
            object[] values = Read(message, reply);
            int first = returns ? 1 : 0;
            for (int i = 0; i < reply.Body.Parts.Count; i++)
                parameters[Position(reply.Body.Parts[i])] = values[first + i];
            return returns ? values[0] : null;
        }

        // On the service, the inputs alone come in and the outputs alone go out, each in order.
        public void DeserializeRequest(Message message, object[] parameters) {
            Read(message, operation.Messages[0]).CopyTo(parameters, 0);
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result) {
            return Write(version, operation.Messages[1], returns ? new[] { result }.Concat(parameters).ToArray() : parameters);
        }

        int Position(MessagePartDescription part) {
            return arguments.First(a => a.Name == part.Name).Position;
        }

        // The return value, when the operation has one, then the body's parts.
        static IEnumerable<MessagePartDescription> Parts(MessageDescription message) {
            MessagePartDescription result = message.Body.ReturnValue;
            return (result != null && result.Type != typeof(void) ? new[] { result } : new MessagePartDescription[0]).Concat(message.Body.Parts);
        }

        DataContractSerializer Serializer(MessagePartDescription part) {
            return new DataContractSerializer(part.Type, part.Name, part.Namespace, operation.KnownTypes);
        }

        Message Write(MessageVersion version, MessageDescription message, object[] values) {
            MessagePartDescription[] parts = Parts(message).ToArray();
            return Message.CreateMessage(version, message.Action, new Body(writer => {
                writer.WriteStartElement(message.Body.WrapperName, message.Body.WrapperNamespace);
                for (int i = 0; i < parts.Length; i++)
                    Serializer(parts[i]).WriteObject(writer, values[i]);
                writer.WriteEndElement();
            }));
        }

        object[] Read(Message message, MessageDescription description) {
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement(description.Body.WrapperName, description.Body.WrapperNamespace);
            return Parts(description).Select(p => Serializer(p).ReadObject(reader)).ToArray();
        }

        class Body : BodyWriter {
            Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true) { this.write = write; }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer) { write(writer); }
        }
    }
}
