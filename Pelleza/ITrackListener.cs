/*
 * ITrackListener declares a single callback for being told that a track changed.
 */
namespace Pelleza
{
    public interface ITrackListener
    {
        void OnTrackChanged();
    }
}
