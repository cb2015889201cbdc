namespace PwdiProjectPresentationDocument
{
    /// <summary>
    /// Provides feature tracking module
    /// </summary>
    public interface IFeatureTrackingProvider
    {
        /// <summary>
        /// Records one use of feature together with the given odmaid.
        /// </summary>
        void TrackFeatureUsage(string feature, string odmaid);
    }
}
