using System;
using System.Runtime.Serialization;

namespace NezBomber.Library
{
    // Lets BinaryFormatter make only the messages of this library, whatever other type a stream names
    public class MessageBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type message = typeof(MessageBinder).Assembly.GetType(typeName);
            if (message == null)
                throw new SerializationException("Not a message: " + typeName);
            return message;
        }
    }
}
