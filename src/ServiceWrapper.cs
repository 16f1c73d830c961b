using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel to the application server's service T at net.tcp://host:port/T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            // No security, so that the binding keeps the transport session that
            // SessionMode.Required needs.
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name)));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
