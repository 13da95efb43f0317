/*
 * Web and Game draw sprites at two scales; both Realtime types fill colour blocks.
 */
namespace Lanvavia.MapPreviewMaker.Runtime
{
    public enum PreviewType
    {
        Web,
        Game,
        RealtimePerspective,
        RealtimeDiamond
    }
}
