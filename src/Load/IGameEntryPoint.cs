/*
 * Startup contract: a coroutine reporting a float and message, then StartGame.
 */
using System.Collections;

namespace Load
{
    public interface IGameEntryPoint
    {
        IEnumerator Initialize(System.Action<float, string> onProgress);
        void StartGame();
    }
}
