namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Callback interface to be used when discovering Nearby endpoints.
    /// </summary>
    public interface IDiscoveryListener
    {
        /// <summary>
        /// Called when endpoint is found asynchronously.
        /// </summary>
        /// <param name="discoveredEndpoint">The endpoint that was found.</param>
        void OnEndpointFound(EndpointDetails discoveredEndpoint);

        /// <summary>
        /// Called when endpoint is lost asynchronously.
        /// </summary>
        /// <param name="lostEndpointId">The endpoint id that has been lost.</param>
        void OnEndpointLost(string lostEndpointId);
    }
}
