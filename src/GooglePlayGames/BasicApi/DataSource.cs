namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Data source for loading items.
    /// </summary>
    public enum DataSource
    {
        ///<summary>
        ///* ReadCacheOrNetwork* - Load from the local cache and return. If no cached data is
        ///    found, retrieve from the network.If no local data is found and
        ///no network is available, return an error.
        /// </summary>
        ReadCacheOrNetwork = 0,

        ///<summary>  < * ReadNetworkOnly* - Load from the network only.An error will be returned if the network is not available.
        ///          </summary>
        ReadNetworkOnly = 1,
    }
}
