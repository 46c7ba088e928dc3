namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Listener interface for others to use Nearby Connections, not only to receive messages as the name suggests, but to also perform
    /// callbacks for connections and disconnections.
    /// </summary>
    public interface IMessageListener
    {
        /// <summary>
        /// Called when message is received from a remote endpoint.
        /// </summary>
        /// <param name="remoteEndpointId">Id of the remote endpoint sending the data.</param>
        /// <param name="data">The data being sent from remote endpoint.</param>
        /// <param name="isReliableMessage">Whether this is a reliable message or not.</param>
        void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);

        /// <summary>
        /// Called when remote endpoint is disconnected.
        /// </summary>
        /// <param name="remoteEndpointId">The remote endpoint id who was disconnected.</param>
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
