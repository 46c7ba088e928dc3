namespace Core.Utils
{
    /// <summary>
    /// Paging list of pets; its PetOrder values are sent to the server as the order of a pet list.
    /// </summary>
    public class TSC_PagingUI
    {
        public static class PetOrder
        {
            /// <summary>
            /// Newest pets first.
            /// </summary>
            public const int NEW_ONE = 0;
        }
    }
}
