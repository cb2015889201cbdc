using DmsApi;

namespace PwdiProjectPresentationDms
{
    /// <summary>
    /// Holds the document management provider the presentation works through. Nothing in the
    /// program sets it, so the first use creates one over the root folder its settings name; a
    /// host may set its own.
    /// </summary>
    public static class Dms
    {
        private static DmsProvider _provider;

        public static DmsProvider Provider
        {
            get { return _provider ?? (_provider = new DmsProvider()); }
            set { _provider = value; }
        }
    }
}
