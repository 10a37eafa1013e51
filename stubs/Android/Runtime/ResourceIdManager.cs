// Stand-in for the Android runtime's Android.Runtime.ResourceIdManager, which no registry serves here.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// The runtime renumbers library resource ids here. The head has no library resources,
        /// so there is nothing to renumber.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
