using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Canal WCF hacia el servicio T del servidor de aplicaciones:
    /// net.tcp://{host}:{puerto}/{nombre de T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        public ServiceWrapper(string host, string puerto)
        {
            // The host's binding must also use no security, or the channel cannot connect.
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, puerto, typeof(T).Name));
            this.channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel
        {
            get { return this.channel; }
        }
    }
}
