internal static partial class NetworkHelper
{
    sealed partial class AdapterHolder
    {
        /// <summary>
        /// True for the adapter with the same id as the held one, so the old snapshot's entry of the
        /// same adapter is found.
        /// </summary>
        internal bool MatchesAdapter(System.Net.NetworkInformation.NetworkInterface other)
        {
            return other.Id == Adapter.Id;
        }
    }
}
