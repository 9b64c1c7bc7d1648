using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at host and port.
    /// The channel can be cast to IClientChannel.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, address);
            this.Channel = factory.CreateChannel();
            // The factory serves this one channel, so it goes when the channel closes or aborts.
            ((ICommunicationObject)this.Channel).Closed += (sender, e) => factory.Abort();
        }
    }
}
