/*
 * Callback for objects notified when the game starts.
 */
namespace Load
{
    public interface IGameStartListener
    {
        void OnGameStarted();
    }
}
