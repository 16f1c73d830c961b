using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel to the application server's service T at net.tcp://valueA:valueB/T, where
    /// valueA is the server's host and valueB its port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            // No security, so that the binding keeps the transport session that
            // SessionMode.Required needs.
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name)));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
