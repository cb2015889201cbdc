/*
 * Defines thumbnail request options as bit flags; each option has its own bit, so options combine
 * with bitwise OR.
 */
namespace PwdiProjectPresentation.Utils
{
    using System;

    [Flags]
    public enum ThumbnailOptions
    {
        /// <summary>
        /// Because None is zero, HasFlag(None) is true for every value.
        /// </summary>
        None = 0x00,
        BiggerSizeOk = 0x01,
        InMemoryOnly = 0x02,
        IconOnly = 0x04,
        ThumbnailOnly = 0x08,
        InCacheOnly = 0x10,
    }
}
