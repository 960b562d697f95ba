// Stands in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt); written from the callers in src/.
namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>TLS protocol used when the client connects with secure = true.</summary>
    public enum MqttSslProtocols
    {
        /// <summary>No explicit choice: the operating system default is used.</summary>
        None,
        SSLv3,
        TLSv1_0,
        TLSv1_1,
        TLSv1_2
    }
}
