using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Canal WCF hacia el servicio T del servidor de aplicaciones:
    /// net.tcp://{valueA}:{valueB}/{nombre de T}, valueA el host y valueB el puerto.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name));
            this.channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel
        {
            get { return this.channel; }
        }
    }
}
